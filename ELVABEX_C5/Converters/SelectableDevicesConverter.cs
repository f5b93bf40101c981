/*
 * Narrows a device collection to the devices a user can pick: those with a DMX address above zero
 * whose type is RGB or White. Other inputs pass through unchanged.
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
    public class SelectableDevicesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is ObservableCollection<Device>)
                {
                    // Where is deferred, so the filter runs when the binding enumerates it and
                    // sees the collection as it is at that moment. Exceptions raised during that
                    // enumeration are not caught here. An address of -1 or 0 excludes the device.
                    return (value as ObservableCollection<Device>).Where(d => d.DmxAddress > 0 && (d.Type == DeviceType.RGB || d.Type == DeviceType.White));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("SelectableDevicesConverter" + ex, false);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
