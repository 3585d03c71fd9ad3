using System;
using System.Globalization;
using System.Windows.Data;

namespace IS.Editor
{
    /// <summary>
    /// False for a null or empty text, true otherwise.
    /// </summary>
    public class EmptyToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
