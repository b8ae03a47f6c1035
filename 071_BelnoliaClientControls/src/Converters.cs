/*
 * Value converters and reflection helpers for WPF bindings. SorterConverter pushes a sort field
 * and direction into a bound list object through reflection and hands that same object back.
 * Multiplicator computes a scaled difference of three doubles. PositiveConverter maps a number's
 * sign to a visibility. ReflectionHelpers adds extension methods that read, write or call public
 * instance members by name, returning null or doing nothing on a null receiver.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace Belnolia.Client.Controls
{
    public class SorterConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Expects the target object, a sort field name and a boxed ListSortDirection. A
                // missing or non-ListSortDirection third value throws into the catch, which
                // returns the first value unchanged.
                object val = values[0];
                string sortOption = values[1] as string;
                ListSortDirection sortDirection = (ListSortDirection)values[2];
                if (val != null && val != System.Windows.DependencyProperty.UnsetValue)
                {
                    Type t = val.GetType();
                    // Matches on the simple type name only, so any type in any namespace whose
                    // name starts with this prefix gets its SortField and SortDirection setters
                    // invoked. The object is changed in place and returned as itself.
                    if (t.Name.StartsWith("AdminCheckedLinkList"))
                    {
                        t.GetProperty("SortField").GetSetMethod().Invoke(val, new object[] { sortOption });
                        t.GetProperty("SortDirection").GetSetMethod().Invoke(val, new object[] { sortDirection });
                    }
                }
                return val;
            }
            catch { }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class Multiplicator : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Each value must be a boxed double; an int or null fails the unboxing and the
                // result falls back to 0. Example: 2, 10 and 4 give 2 × (10 − 4) = 12.
                double x = (double)values[0];
                double y = (double)values[1];
                double z = (double)values[2];
                return x * (y - z);
            }
            catch { }

            return 0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public static class ReflectionHelpers
    {
        public static object GetProp(this object obj, string propertyName)
        {
            if (obj == null) return null;
            // Binds public instance properties only; if the name is not found, InvokeMember throws
            // and the exception reaches the caller.
            return obj.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
       System.Reflection.BindingFlags.GetProperty, null, obj, new object[] { });
        }
        public static void SetProp(this object obj, string propertyName, object val)
        {
            if (obj == null) return;
            obj.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
       System.Reflection.BindingFlags.SetProperty, null, obj, new[] { val });
        }
        public static object InvokeMethod(this object obj, string propertyName, params object[] val)
        {
            if (obj == null) return null;
            return obj.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.InvokeMethod, null, obj, val);
        }
    }

    public class PositiveConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; 0, negatives and NaN all compare false here and
            // collapse the element.
            if ((double)value > 0)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
