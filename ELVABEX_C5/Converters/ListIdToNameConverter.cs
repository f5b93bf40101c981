/*
 * Maps a day group's Guid to its display name by scanning the current shop's GroupCollection.
 * Non-Guid values, unknown IDs and logged exceptions all give an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Model;
using LogHandler;

namespace SelneTra.Converters 
{
    public class ListIdToNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
            if (value is Guid)
            {
                foreach (DayGroup group in Settings.Instance.CurrentShop.GroupCollection)
                {
                    // If IDs repeat, the first matching group's name wins.
                    if (group.ID.Equals((Guid)value))
                    {
                        return group.Name;
                    }
                }
            }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("ListIdToNameConverter" + ex, false);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
