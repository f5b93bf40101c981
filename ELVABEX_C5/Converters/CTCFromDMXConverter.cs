/*
 * Turns a pair of channel bytes into a preview brush. The two values' shares of their sum weight a
 * blend between pure white and the constant triple on the tempWarm terms. ColorCalculator then
 * rescales that tint to the brightness of the stronger channel. Anything other than two bytes, or
 * any exception, yields a new black brush.
 */
using LogHandler;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelneTra.Converters
{
    public class CTCFromDMXConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value[0] is byte && value[1] is byte)
                {
                    // Each share is that byte over the sum of both, so the two always add to 1;
                    // for example 100 and 100 give 0.5 each.
                    double tempCold = (((byte)value[0]) / (double)(((byte)value[0]) + ((byte)value[1])));
                    double tempWarm = (((byte)value[1]) / (double)(((byte)value[0]) + ((byte)value[1])));

                    // With shares of 0.5 and 0.5 this yields (255, 250, 228). All-first gives
                    // white and all-second gives the constant triple itself.
                    double red = (255 * tempCold) + (255 * tempWarm);
                    double green = (255 * tempCold) + (245 * tempWarm);
                    double blue = (255 * tempCold) + (201 * tempWarm);

                    // White is passed as 0, so saturation is not reduced, and the larger byte
                    // becomes the brightness. For 100 and 100 the traced result is about (99, 97,
                    // 89).
                    byte[] rgb = new ColorCalculator().RGBWAToHSBToRGB(
                        (byte)(red),
                        (byte)(green),
                        (byte)(blue), 0,
                        Math.Max((byte)value[0], (byte)value[1])
                        );

                    if (rgb.Length == 3)
                    {
                        return new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("CTCFromDMXConverter" + ex, false);
            }

            return new SolidColorBrush(Colors.Black);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
