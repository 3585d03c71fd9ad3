/*
 * Carries a routed configuration-change notification: the kind of change, the ID of the series or
 * axis concerned, the new value and the property name. AxisGroupChangeObj pairs an axis ID with an
 * original ID.
 */
using System.Windows;

namespace IS.Runtime
{
    public enum ConfigChangeType
    {
        colourChange,
        axisChange,
        quit
    }

    public class ConfigChangedEventArgs : RoutedEventArgs
    {
        public ConfigChangedEventArgs(ConfigChangeType configChangeType, int id, object changeValue, string name, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            PropertyName = name;
            ChangeType = configChangeType;
            ChangeValue = changeValue;
            ID = id;
        }

        public string PropertyName { get; private set; }
        public ConfigChangeType ChangeType { get; private set; }
        /// <summary>
        /// Its type depends on the change. ISRuntimePreviewPlot reads a Brush, text it parses as a
        /// number, or an AxisConfiguration.
        /// </summary>
        public object ChangeValue { get; set; }
        public int ID { get; set; }
    }

    public class AxisGroupChangeObj
    {
        public AxisGroupChangeObj(int axisID, int originalID)
        {
            AxisID = axisID;
            OriginalID = originalID;
        }

        public int AxisID { get; set; }

        public int OriginalID { get; set; }
    }
}
