/*
 * One-way converter that shortens long strings from the left, keeping the last 30 characters after
 * "...". Example: a 45-character text becomes "..." plus characters 15 to 44, 33 characters in
 * all.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace IS.Controls
{
    public class TrimAlarmLeftConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string real_value = (string)value;
                int max_allowed_length = 30;
                
                if (real_value.Length > max_allowed_length)
                {
                    return "..." + real_value.Substring(real_value.Length - max_allowed_length, max_allowed_length);
                }
                else
                {
                    return real_value;
                }
            }
            catch (Exception)
            {
                // A null value or one that isn't a string throws inside the try block and is
                // returned unchanged.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
