/*
 * For a Guid value it queries the current shop's areas for device positions whose DeviceRef
 * matches. Whatever that query finds, every path ends by returning an empty string, and an
 * exception is logged before that. ConvertBack always returns null.
 */
using LogHandler;
using Model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SelneTra.Converters
{
    public class AreaConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is Guid)
                {
                    var result = Settings.Instance.CurrentShop.AreaCollection.Select(a => a.DevPosition.FirstOrDefault(d => d.DeviceRef.Equals((Guid)value)));
                }   
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("AreaConverter" + ex, false);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
