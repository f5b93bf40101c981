namespace SelneTra.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// The cycle time converter.
    /// </summary>
    public class CycleTimeConverter : IMultiValueConverter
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
            // The bool in value[2] picks the source: true uses value[1], false uses value[0]. The
            // double is returned as text in the current culture.
            try
            {
                if (value[2] is bool)
                {
                    if ((bool)value[2] && value[1] is double)
                    {
                        return value[1].ToString();
                    }
                    else if (!(bool)value[2] && value[0] is double)
                    {
                        return value[0].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.ErrorLog.Instance.Log("CycleTimeConverter" + e, false);
            }

            // Returns the int 0, not a string, when the inputs do not match those shapes.
            return 0;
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
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parses the text back into the slot whose target type is Double, and sets the flag to
            // match that slot.
            try
            {
                if (value is string)
                {
                    // A non-null first target type wins. If it is not Double, the second slot is
                    // never tried and null is returned.
                    if (targetType[0] != null)
                    {
                        if (targetType[0].Name == "Double")
                        {
                            // double.Parse uses the current culture. Bad text throws; the
                            // exception is logged and null is returned.
                            return new object[] { double.Parse((string)value), null, false };
                        }
                    }
                    else if (targetType[1] != null)
                    {
                        if (targetType[1].Name == "Double")
                        {
                            return new object[] { null, double.Parse((string)value), true };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.ErrorLog.Instance.Log("CycleTimeConverter ConvertBack: " + e, false);
            }

            return null;
        }
        #endregion
    }
}
