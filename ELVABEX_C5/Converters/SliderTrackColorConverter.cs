namespace SelneTra.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// The slider track color converter.
    /// </summary>
    public class SliderTrackColorConverter : IMultiValueConverter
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
                if (value[0] is SolidColorBrush && value[1] is SolidColorBrush)
                {
                    // Only the Color of each brush is used, so their Opacity and transforms are
                    // dropped. An angle of 0.0 makes the gradient run horizontally from the first
                    // color to the second.
                    return new LinearGradientBrush(
                        ((SolidColorBrush)value[0]).Color, ((SolidColorBrush)value[1]).Color, 0.0);
                }
            }
            catch (Exception e)
            {
                LogHandler.ErrorLog.Instance.Log("SliderTrackColorConverter" + e, false);
            }

            // Black is the fallback when either input is not a SolidColorBrush, or after a logged
            // exception.
            return Brushes.Black;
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
