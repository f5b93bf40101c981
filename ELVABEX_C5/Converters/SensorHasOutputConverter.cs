/*
 * Reports whether a list of light outputs contains one aimed at a given device: value[0] is the
 * OutputLight collection and value[1] the device Guid. It returns true on the first DeviceRef
 * match, and false for no match, other value types, or a logged exception.
 */
using LogHandler;
using Model;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SelneTra.Converters
{
    public class SensorHasOutputConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value[0] is ObservableCollection<OutputLight> && value[1] is Guid)
                {
                    var result = (value[0] as ObservableCollection<OutputLight>).FirstOrDefault(o => o.DeviceRef.Equals((Guid)value[1]));

                    return result != null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("SensorHasOutputConverter" + ex, false);
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
