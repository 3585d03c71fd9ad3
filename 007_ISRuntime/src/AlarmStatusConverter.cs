/*
 * Maps a numeric alarm value to a brush for bindings: a boxed double below 1.0 gives green, and
 * every other input gives red.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace IS.Runtime
{
    public class AlarmStatusConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: 0.5 gives green; 1.0, a boxed int or null gives red.
            if (value is double)
                if ((double)value < 1.0)
                    return Brushes.Green;

            return Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
