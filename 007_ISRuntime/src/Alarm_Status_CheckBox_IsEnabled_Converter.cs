using System;
using System.Globalization;
using System.Windows.Data;
using IS.Communication;

namespace IS.Runtime
{
    /// <summary>
    /// Disables the checkbox once the alarm is Acknowledged, so it can only be ticked while the alarm is in
    /// some other state.
    /// </summary>
    public class Alarm_Status_CheckBox_IsEnabled_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((AlarmStatuses)value == AlarmStatuses.Acknowledged) { return false; }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: an enabled flag cannot be turned back into an alarm status.
            throw new NotSupportedException();
        }
    }
}
