namespace SelneTra.Converters
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Data;

    using Model;

    /// <summary>
    /// The device group converter.
    /// </summary>
    public class DeviceGroupConverter : IMultiValueConverter
    {
        #region Public Methods and Operators

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The result <see cref="object"/>.
        /// </returns>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A new list is built on every call. It is empty, never null, when value[0] is not an
            // ObservableCollection<Guid> or an exception occurs.
            ObservableCollection<Device> deviceList = new ObservableCollection<Device>();

            try
            {
                if (value[0] is ObservableCollection<Guid>)
                {
                    foreach (Guid device in (value[0] as ObservableCollection<Guid>))
                    {
                        // Each Guid is matched against the current shop's devices. Guids with no
                        // match are skipped, so the result can be shorter than the input. A
                        // repeated Guid adds the same Device twice, and the order follows the
                        // input order.
                        var item =
                            Settings.Instance.CurrentShop.DeviceCollection.FirstOrDefault(d => d.ID.Equals(device));
                        if (item != null)
                        {
                            deviceList.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged, and the devices resolved before the failure are still
                // returned.
                LogHandler.ErrorLog.Instance.Log("DeviceGroupConverter" + e, false);
            }

            return deviceList;
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object[] ConvertBack(
            object value, 
            Type[] targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
