/*
 * Computes a marker's vertical position from colour saturation: value[0] is the height, value[1]
 * the marker size and value[2..4] the colour bytes. Full saturation centres the marker at the top
 * and greys put it at the bottom. Black, like full saturation, gives -size/2, while wrong types or
 * exceptions give 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LogHandler;

namespace SelneTra.Converters { 
    public class GridYConverter : IMultiValueConverter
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
                    if (cMax == 0)
                    {
                        return (0 - (double)value[1] / 2);
                    }
                    else
                    {
                        // Saturation is (max - min) / max. For example (255, 128, 128) at height
                        // 200 with size 10 gives (1 - 127/255) * 200 - 5, about 95.4.
                        return ((1 - ((cMax - cMin) / cMax))) * ((double)value[0]) - (double)value[1] / 2;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("GridYConverter" + ex, false);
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
