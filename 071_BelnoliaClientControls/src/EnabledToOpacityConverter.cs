/*
 * Maps a bool to an opacity: true gives 1.0. false, null or any non-bool value gives 0.5, because
 * a failed cast leaves Result false.
 */
using System;
using System.Windows.Data;

namespace Belnolia.Client.Controls
{
    public class EnabledToOpacityConverter : IValueConverter
    {
        #region IValueConverter Membres

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool Result = false;
            try
            {
                Result = (bool)value;
            }
            catch
            {
            }

            if (Result)
                return 1.0;
            else
                return 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
