namespace SelneTra.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The navigation buttons converter.
    /// </summary>
    public class NavigationButtonsConverter : IMultiValueConverter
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
        /// The result <see cref="bool"/>.
        /// </returns>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // value[0] is the current view model and value[1] is the list it is looked up in.
                // The parameter picks which end of the list to test.
                if (parameter is string && value[0] is ViewModelBase && value[1] is List<ViewModelBase>)
                {
                    if ((string)parameter == "Prev")
                    {
                        // With three items and the current one at index 0, "Prev" gives true and
                        // "Next" gives false.
                        return ((List<ViewModelBase>)value[1]).IndexOf((ViewModelBase)value[0]) == 0;
                    }
                    else if ((string)parameter == "Next")
                    {
                        // If the item is not in the list, IndexOf returns -1, so the result is
                        // false. With an empty list, Count() - 1 is also -1, so "Next" yields
                        // true.
                        return
                            ((List<ViewModelBase>)value[1]).IndexOf((ViewModelBase)value[0])
                            == ((List<ViewModelBase>)value[1]).Count() - 1;
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.ErrorLog.Instance.Log("NavigationButtonsConverter" + e, false);
            }

            // Any other parameter, mismatched input types or an exception give false.
            return false;
        }

        /// <summary>
        /// Converts the target to the source value.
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
