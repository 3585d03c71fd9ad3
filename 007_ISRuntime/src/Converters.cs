/*
 * Two one-way WPF value converters that show an element only when the bound enum value, taken as
 * an integer, equals the converter parameter parsed as an integer. ConvertBack throws for both.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IS.Core;

namespace IS.Runtime
{
    /// <summary>
    /// Converts ThresholdTypes enum values to Visibility values corresponding to whether the threshold lines are visible on the Performance Indicator
    /// </summary>
    public class ThresholdConverter : IValueConverter
    {
        /// <summary>
        /// Example: parameter "2" with a ThresholdTypes value whose integer is 2 gives Visible. A
        /// value of another type, a null parameter or a parameter that does not parse gives
        /// Collapsed, which also frees the element's layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int paramVal = Int32.MinValue;
            if (value is ThresholdTypes
                && parameter != null
                && Int32.TryParse(parameter.ToString(), out paramVal)
                && (int)(ThresholdTypes)value == paramVal)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class PITypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int paramVal = Int32.MinValue;
            if (value is PerformanceIndicatorTypes
                && parameter != null
                && Int32.TryParse(parameter.ToString(), out paramVal)
                && (int)(PerformanceIndicatorTypes)value == paramVal)
            {
                return Visibility.Visible;
            }
            // This returns Hidden rather than Collapsed, so a non-matching element still keeps its
            // layout space.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
