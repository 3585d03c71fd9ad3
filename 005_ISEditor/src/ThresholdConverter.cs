/*
 * Maps a ThresholdTypes value to Visible when its integer value equals the binding parameter
 * parsed as an int, and to Collapsed otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace IS.Editor
{
    public class ThresholdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int numberParameter = int.MinValue;

            // A value of another type, a null parameter or a non-numeric parameter all give
            // Collapsed. With parameter "1", only the member whose integer value is 1 gives
            // Visible.
            if (value is Core.ThresholdTypes && parameter != null)
            {
                if (Int32.TryParse(parameter.ToString(), out numberParameter))
                {
                    if ((int)(Core.ThresholdTypes)value == numberParameter)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
