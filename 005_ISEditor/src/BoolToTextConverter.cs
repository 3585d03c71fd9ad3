/*
 * One-way WPF converter that turns true into a single-character string and false into an empty
 * string; converting back throws.
 */
using System;
using System.Globalization;

namespace IS.Editor
{
    public class BoolToTextConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws when the value is null or is not a bool.
            if ((bool)value)
                return "\uF249";
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
