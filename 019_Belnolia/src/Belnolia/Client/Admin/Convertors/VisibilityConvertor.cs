/*
 * Converts a bool binding value to a WPF Visibility: true gives Visible and false gives Hidden,
 * which keeps the element's layout space. The conversion is one-way only.
 */
namespace Belnolia.Client.Admin.Convertors
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class VisibilityConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws for null or any non-bool value.
            var b = (bool)value;
            if (b) return Visibility.Visible;
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
