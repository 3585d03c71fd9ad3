/*
 * Maps a PerformanceIndicatorTypes value to Visible when its integer value equals the binding
 * parameter parsed as an int, and to Collapsed otherwise.
 */
using IS.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IS.Editor
{
    public class PITypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int numberParameter = int.MinValue;

            // A value of another type, a null parameter or a non-numeric parameter all fall
            // through to Collapsed. With parameter "2", only the member whose integer value is 2
            // gives Visible.
            if (value is PerformanceIndicatorTypes && parameter != null)
            {
                if (Int32.TryParse(parameter.ToString(), out numberParameter))
                {
                    if ((int)(PerformanceIndicatorTypes)value == numberParameter)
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
