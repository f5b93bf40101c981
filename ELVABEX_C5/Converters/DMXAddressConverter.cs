/*
 * Formats a DMX address for display. -1 shows "N/A", any other int passes through unchanged as an
 * int, and non-int values give an empty string. The binding therefore receives either an int or a
 * string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelneTra.Converters
{
    public class DMXAddressConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                if ((int)value != -1)
                {
                    return value;
                }
                else
                {
                    return "N/A";
                }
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
