/*
 * Shows a single channel byte as a grey brush whose three components all equal it, so 0 is black,
 * 255 white and 128 mid grey. Non-byte values, and any logged exception, give a new black brush.
 */
using LogHandler;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelneTra.Converters
{
    public class WhiteFromDMXConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is byte)
                {
                    return new SolidColorBrush(Color.FromRgb((byte)value, (byte)value, (byte)value));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("WhiteFromDMXConverter" + ex, false);
            }

            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
