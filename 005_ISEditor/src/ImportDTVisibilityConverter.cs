using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IS.Core;

namespace IS.Editor
{
    /// <summary>
    /// Shows the import-from-simulator buttons only for the connection types whose case the
    /// editor can open (SimulatorHelper): Hysys, ACM and Aspen Dynamics.
    /// </summary>
    public class ImportDTVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ConnectionTypes)
            {
                var type = (ConnectionTypes)value;
                if (type == ConnectionTypes.Hysys || type == ConnectionTypes.ACM || type == ConnectionTypes.AspenDynamics)
                    return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
