/*
 * Builds a solid brush from three bytes read as red, green and blue. Unlike ColorFromDMXConverter,
 * its fallback is the shared frozen Brushes.Black rather than a new brush, so callers cannot
 * modify it. Wrong types return that fallback silently; exceptions return it after logging.
 */
using LogHandler;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelneTra.Converters
{
    public class RGBToColorConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value[0] is byte && value[1] is byte && value[2] is byte)
                {
                    return new SolidColorBrush(Color.FromRgb((byte)value[0], (byte)value[1], (byte)value[2]));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("RGBToColorConverter" + ex, false);
            }

            return Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
