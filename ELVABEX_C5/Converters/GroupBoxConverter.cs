/*
 * Turns an ID into display text for a group box. Convert searches the current shop's time
 * collection for the time, week and day that hold the ID, then formats one of their fields chosen
 * by the string parameter. An ID that matches no day but matches an entry in the group collection
 * yields "Group". Every other case, including an unknown parameter or a caught exception, yields
 * an empty string, and ConvertBack returns null.
 */
namespace SelneTra.Converters
{
    using Model;
    using System;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// The group box converter.
    /// </summary>
    public class GroupBoxConverter : IValueConverter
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
            try
            {
                // Both checks must pass; otherwise the method falls through to the empty string.
                if (parameter is string && value is Guid)
                {
                    // Each nested FirstOrDefault compared with null works as an existence test, so
                    // this picks the first time that has any week containing a day with this ID.
                    var time =
                        Model.Settings.Instance.CurrentShop.TimeCollection.FirstOrDefault(
                            t =>
                            t.WeekCollection.FirstOrDefault(
                                w => w.DayCollection.FirstOrDefault(d => d.ID.Equals((Guid)value)) != null) != null);

                    // A null time means no day anywhere has this ID, so only the group collection
                    // is checked.
                    if (time == null)
                    {
                        var group =
                            Model.Settings.Instance.CurrentShop.GroupCollection.FirstOrDefault(
                                g => g.ID.Equals((Guid)value));

                        return group != null ? "Group" : string.Empty;
                    }

                    // The week and day are searched again inside the found time, so neither can be
                    // null here.
                    var week =
                        time.WeekCollection.FirstOrDefault(
                            w => w.DayCollection.FirstOrDefault(d => d.ID.Equals((Guid)value)) != null);

                    var day = week.DayCollection.FirstOrDefault(d => d.ID.Equals((Guid)value));

                    switch (parameter as string)
                    {
                        case "Header":
                            return time.Name + " - " + week.Name + " - " + day.Name;

                        case "Year":
                            // For a start date of 5 March this gives "05. of March"; the month
                            // name follows the current culture.
                            return time.StartDate.ToString("dd") + ". of " + time.StartDate.ToString("MMMM");

                        case "Week":
                            // Index 0 of WeekDays is read as Sunday and listed last. For example,
                            // flags set at 1 and 0 give "Weekdays: Mo Su " with a trailing space.
                            return "Weekdays: "
                                   + (week.WeekDays[1] ? "Mo " : string.Empty)
                                   + (week.WeekDays[2] ? "Tu " : string.Empty)
                                   + (week.WeekDays[3] ? "We " : string.Empty)
                                   + (week.WeekDays[4] ? "Th " : string.Empty)
                                   + (week.WeekDays[5] ? "Fr " : string.Empty)
                                   + (week.WeekDays[6] ? "Sa " : string.Empty)
                                   + (week.WeekDays[0] ? "Su " : string.Empty);

                        case "Day":
                            return
                                "Start time: "
                                + day.StartTime.ToString("hh") + ":" + day.StartTime.ToString("mm");
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the binding receives the empty
                // string below.
                LogHandler.ErrorLog.Instance.Log("GroupBoxConverter" + e, false);
            }

            return string.Empty;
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
        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
