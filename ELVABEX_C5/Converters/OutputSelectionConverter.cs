namespace SelneTra.Converters
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// The output selection converter.
    /// </summary>
    public class OutputSelectionConverter : IMultiValueConverter
    {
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
                // value[2] chooses between the other two inputs: true returns value[1] and false
                // returns value[0]. When value[2] is not a bool, null is returned.
                if (value[2] is bool)
                {
                    if ((bool)value[2])
                    {
                        return value[1];
                    }
                    else
                    {
                        return value[0];
                    }
                }
            }
            catch (Exception e)
            {
                // An array shorter than three throws on value[2]. The exception is logged, and
                // null is returned.
                LogHandler.ErrorLog.Instance.Log("OutputSelectionConverter" + e, false);
            }

            return null;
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
            return null;
        }
    }
}
