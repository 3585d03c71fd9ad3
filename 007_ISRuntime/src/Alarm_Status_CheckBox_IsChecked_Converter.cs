using System;
using System.Globalization;
using System.Windows.Data;
using IS.Communication;

namespace IS.Runtime
{
    /// <summary>
    /// Maps an alarm's acknowledged state to a checkbox tick: Acknowledged gives true, every other status gives
    /// false.
    /// </summary>
    public class Alarm_Status_CheckBox_IsChecked_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((AlarmStatuses)value == AlarmStatuses.Acknowledged) { return true; }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a ticked box maps back, to Acknowledged; an unticked box has no single status to return
            // and throws.
            if ((bool)value) { return (AlarmStatuses)AlarmStatuses.Acknowledged; }
            throw new Exception();
        }
    }
}
