namespace SelneTra.Converters
{
    using System;
    using System.Linq;
    using System.Windows.Data;

    using Model;

    /// <summary>
    /// The output changed converter.
    /// </summary>
    public class OutputChangedConverter : IMultiValueConverter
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
        /// The <see cref="object"/>.
        /// </returns>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // value[0] must be the device and value[1] the day. Any other combination yields
                // false.
                if (value[0] is Device && value[1] is DaySplit)
                {
                    // The result is true only when the day has an enabled local output whose
                    // DeviceRef is this device's ID. A matching but disabled output counts as
                    // none.
                    return
                        !((value[1] as DaySplit).LocalOutputs.FirstOrDefault(
                            o => o.DeviceRef.Equals((value[0] as Device).ID) && o.Enabled) == null);
                }
            }
            catch (Exception)
            {
            }

            // This is reached for mismatched types and after any exception, which is swallowed
            // here without logging.
            return false;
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
