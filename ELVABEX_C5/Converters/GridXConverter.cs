/*
 * Computes the horizontal position of a marker on a hue strip: value[0] is the strip width,
 * value[1] the marker size, and value[2..4] the red, green and blue bytes. The hue is found with
 * the max/min formula, scaled from 0..360 to 0..width, and half the marker size is subtracted so
 * the marker centres on that point. Black and greys give -size/2; wrong types and exceptions give
 * 0.
 */
using LogHandler;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelneTra.Converters
{
    public class GridXConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value[0] is Double && value[1] is Double && value[2] is byte && value[3] is byte && value[4] is byte)
                {
                    double cMax = Math.Max(Math.Max((byte)value[2], (byte)value[3]), (byte)value[4]);
                    double cMin = Math.Min(Math.Min((byte)value[2], (byte)value[3]), (byte)value[4]);
                    double delta = cMax - cMin;
                    if (cMax == 0)
                    {
                        // Black has no hue, so the marker is centred on the left edge.
                        return 0 - (double)value[1] / 2;
                    }
                    else
                    {
                        double saturation = (cMax - cMin) / cMax;
                        if (saturation == 0)
                        {
                            return 0 - (double)value[1] / 2;
                        }
                        else
                        {
                            // Green is tested before blue and red, so a tie for the maximum goes
                            // to green, then blue. Example: width 360, size 10 and (0, 255, 0)
                            // give (0/255 + 2) * 60 = 120, then 120 - 5 = 115.
                            if ((byte)value[3] == cMax)//green
                            {
                                return ((((((byte)value[4] - (byte)value[2]) / delta) + 2) * 60) / 360) * ((double)value[0]) - (double)value[1] / 2;
                            }
                            else if ((byte)value[4] == cMax)//blue
                            {
                                return ((((((byte)value[2] - (byte)value[3]) / delta) + 4) * 60) / 360) * ((double)value[0]) - (double)value[1] / 2;
                            }
                            else
                            {
                                // With red as the maximum, the raw hue lies in -60..60 and may be
                                // negative.
                                double hue = (((((byte)value[3] - (byte)value[4]) / delta) % 6) * 60);
                                // Equal green and blue with green above zero, for example (255,
                                // 100, 100), put the marker on the right edge at width - size/2.
                                // Pure red still lands on the left edge.
                                if (hue == 0 && (byte)value[3] > 0)
                                {
                                    return ((double)value[0]) - (double)value[1] / 2;
                                }
                                else if (hue < 0)
                                {
                                    // Negative hues wrap around: (255, 0, 128) gives about -30,
                                    // that is 330, which is 11/12 of the width.
                                    return (((360 + hue) / 360) * ((double)value[0])) - (double)value[1] / 2;
                                }
                                else
                                {
                                    return (hue / 360) * ((double)value[0]) - (double)value[1] / 2;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("GridXConverter" + ex, false);
            }

            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
