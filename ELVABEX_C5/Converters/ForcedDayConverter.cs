namespace SelneTra.Converters
{
    using System;
    using System.Windows.Data;

    using Model;

    /// <summary>
    /// The forced day converter.
    /// </summary>
    public class ForcedDayConverter : IValueConverter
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
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value passes through unchanged; only the reverse direction maps a group to a
            // day.
            return value;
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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DaySplit)
            {
                return value;
            }
            else if (value is DayGroup)
            {
                // For a DayGroup, the search runs through times, weeks and days in collection
                // order. The first day whose GroupID equals the group's ID wins, so later days of
                // the same group are never returned.
                foreach (TimeSplit time in Settings.Instance.CurrentShop.TimeCollection)
                {
                    foreach (WeekSplit week in time.WeekCollection)
                    {
                        foreach (DaySplit day in week.DayCollection)
                        {

                            if (day.GroupID.Equals(((DayGroup)value).ID))
                            {
                                return day;
                            }
                        } 
                    }
                }
            }

            // Null is returned for any other value type, or when no day belongs to the group.
            // Nothing in this method catches exceptions.
            return null;
        }

        #endregion
    }
}
