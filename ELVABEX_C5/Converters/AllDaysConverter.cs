namespace SelneTra.Converters
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Data;

    using Model;

    /// <summary>
    /// The all days converter.
    /// </summary>
    public class AllDaysConverter : IMultiValueConverter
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
            // A new collection is built on every call, so the target gets a fresh instance
            // whenever an input changes. It is empty, never null, when value[0] has another type
            // or an exception occurs.
            ObservableCollection<DaySplit> dayList = new ObservableCollection<DaySplit>();

            try
            {
                if (value[0] is ObservableCollection<TimeSplit>)
                {
                    foreach (TimeSplit time in value[0] as ObservableCollection<TimeSplit>)
                    {
                        foreach (WeekSplit week in time.WeekCollection)
                        {
                            // Only days whose GroupID is null are collected. The order follows the
                            // times, then their weeks, then each week's days.
                            foreach (DaySplit day in week.DayCollection.Where(d => d.GroupID == null))
                            {
                                dayList.Add(day);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and the days gathered before the failure
                // are still returned.
                LogHandler.ErrorLog.Instance.Log("AllDaysConverter" + e, false);
            }

            return dayList;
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
