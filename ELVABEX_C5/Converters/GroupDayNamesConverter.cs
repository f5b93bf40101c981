/*
 * Lists the day splits assigned to a day group. For a DayGroup it walks every time split, week and
 * day of the current shop and collects each DaySplit whose GroupID equals the group's ID, in
 * collection order. Other inputs give an empty list. After a logged exception, the splits found so
 * far are still returned, because the list is created outside the try.
 */
using LogHandler;
using Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace SelneTra.Converters
{
    public class GroupDayNamesConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<DaySplit> result = new List<DaySplit>();
            try
            {
            if (value is DayGroup)
            {
                foreach (TimeSplit timeSplit in Settings.Instance.CurrentShop.TimeCollection)
                {
                    foreach (WeekSplit weekSplit in timeSplit.WeekCollection)
                    {
                        foreach (DaySplit daySplit in weekSplit.DayCollection)
                        {
                            // A DaySplit reached through several weeks is added once per
                            // occurrence.
                            if (daySplit.GroupID.Equals((value as DayGroup).ID))
                            {
                                result.Add(daySplit);
                            }
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("GroupDayNamesConverter" + ex, false);
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
