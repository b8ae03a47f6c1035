/*
 * Value converters for one-way WPF bindings: NotNullConverter turns a string into whether it has
 * text, and VisibilityConverter turns a bool into Visible or Collapsed. Every ConvertBack throws
 * NotSupportedException, so none of them can serve a binding that writes back, and DebugConverter
 * throws in both directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TranslateTool
{
    public class DebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-string value, including null, becomes false because the as cast yields null.
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    

    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; Collapsed, unlike Hidden, also gives up the
            // element's layout space.
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    
}
