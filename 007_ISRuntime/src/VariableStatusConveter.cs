using System;
using System.Globalization;
using System.Windows.Data;
using IS.Communication;

namespace IS.Runtime
{
    /// <summary>
    /// A variable's status to a text box's IsReadOnly: read-only unless the status allows writing.
    /// </summary>
    public class VariableStatusConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is VariableStatus) || ((VariableStatus)value & VariableStatus.Write) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
