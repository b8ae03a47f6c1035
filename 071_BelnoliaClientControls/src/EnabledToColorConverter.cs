/*
 * Multi-value converter that passes a brush through while an enabled flag is true and otherwise
 * returns the brush given at construction.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Belnolia.Client.Controls
{
    public class EnabledToColorConverter : IMultiValueConverter
    {
        private Brush m_DisabledBrush;

        public EnabledToColorConverter(Brush disabledBrush)
        {
            m_DisabledBrush = disabledBrush;
        }
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the brush and values[1] the flag. With fewer than two values, or an
            // unset flag, the flag counts as true. Example: {Black, false} gives the disabled
            // brush, and a first value that is not a Brush gives null.
            if (values.Length < 2 || values[1] == System.Windows.DependencyProperty.UnsetValue || (bool)values[1])
                return values[0] as Brush;
            return m_DisabledBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
