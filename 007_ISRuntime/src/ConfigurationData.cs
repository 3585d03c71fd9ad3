/*
 * Holds the runtime settings, here the alarm column widths, and stores them as XML in one file
 * under the session store path. Callers either read the lazily loaded shared instance through
 * CurrentConfiguration, or load their own copy with Deserialize, edit it and write it back with
 * Serialize. The setters in both classes raise OnChange only when a value actually changes, so
 * bindings see each real edit once.
 */
using IS.Helper;
using System;
using System.IO;
using System.Xml.Serialization;

namespace IS.Runtime
{
    public class ConfigurationData : Base
    {
        /// <summary>
        /// Set once by the static constructor, and every load and save uses this one file.
        /// </summary>
        private static readonly string _SettingsPath;
        /// <summary>
        /// Cache for CurrentConfiguration; it is filled on the first read and never reset here.
        /// </summary>
        private static ConfigurationData _CurrentConfiguration;

        private AlarmWidths _AlarmWidths;

        static ConfigurationData()
        {
            _SettingsPath = Path.Combine(ApplicationSessionInformation.StorePath, "config_runtime.set");
        }

        /// <summary>
        /// XmlSerializer creates instances through this parameterless constructor, so a loaded file
        /// starts from the default widths and then overwrites only the elements the XML contains.
        /// </summary>
        public ConfigurationData()
        {
            AlarmWidths = new AlarmWidths();
        }

        public static ConfigurationData CurrentConfiguration
        {
            get
            {
                // Loads at most once, so later reads return the same object even if the file
                // changes.
                if (_CurrentConfiguration == null)
                    _CurrentConfiguration = Deserialize();
                return _CurrentConfiguration;
            }
        }

        public AlarmWidths AlarmWidths
        {
            get { return _AlarmWidths; }
            set { if (_AlarmWidths == value) return; _AlarmWidths = value; OnChange(nameof(AlarmWidths)); }
        }

        public void Serialize()
        {
            // StreamWriter replaces any existing file, so the whole object is written each time.
            using (var writer = new StreamWriter(_SettingsPath))
            {
                XmlSerializer x = new XmlSerializer(typeof(ConfigurationData));
                x.Serialize(writer, this);
            }
        }

        public static ConfigurationData Deserialize()
        {
            // A missing file is not an error: the defaults from the constructors are returned, and
            // nothing is written until Serialize is called.
            if (!File.Exists(_SettingsPath))
                return new ConfigurationData();

            using (var reader = new StreamReader(_SettingsPath))
            {
                XmlSerializer x = new XmlSerializer(typeof(ConfigurationData));
                // A malformed file makes XmlSerializer throw InvalidOperationException, and this
                // method does not catch it.
                return (ConfigurationData)x.Deserialize(reader);
            }
        }
    }
    public class AlarmWidths : Base
    {
        private double _Timestamp;
        private double _Name;
        private double _Area;
        private double _Tag;
        private double _Threshold;
        private double _Value;
        private double _EngineeringUnits;
        private double _Condition;
        private double _Type;
        private double _Priority;
        private double _Status;
        private double _Screen;
        private double _Description;

        public AlarmWidths()
        {
            // These defaults apply when no settings file exists or when the file lacks a column
            // element; for example, Status starts at 50 and Timestamp at 120.
            Status = 50;
            Timestamp = 120;
            Screen = 80;
            Name = 100;
            Area = 100;
            Tag = 75;
            Type = 100;
            Priority = 75;
            Condition = 75;
            Threshold = 75;
            Value = 100;
            EngineeringUnits = 75;
            Description = 100;
        }

        public double Timestamp { get { return _Timestamp; } set { if (_Timestamp == value) return; _Timestamp = value; OnChange(nameof(Timestamp)); } }
        public double Name { get { return _Name; } set { if (_Name == value) return; _Name = value; OnChange(nameof(Name)); } }
        public double Area { get { return _Area; } set { if (_Area == value) return; _Area = value; OnChange(nameof(Area)); } }
        public double Tag { get { return _Tag; } set { if (_Tag == value) return; _Tag = value; OnChange(nameof(Tag)); } }
        public double Threshold { get { return _Threshold; } set { if (_Threshold == value) return; _Threshold = value; OnChange(nameof(Threshold)); } }
        public double Value { get { return _Value; } set { if (_Value == value) return; _Value = value; OnChange(nameof(Value)); } }
        public double EngineeringUnits { get { return _EngineeringUnits; } set { if (_EngineeringUnits == value) return; _EngineeringUnits = value; OnChange(nameof(EngineeringUnits)); } }
        public double Condition { get { return _Condition; } set { if (_Condition == value) return; _Condition = value; OnChange(nameof(Condition)); } }
        public double Type { get { return _Type; } set { if (_Type == value) return; _Type = value; OnChange(nameof(Type)); } }
        public double Priority { get { return _Priority; } set { if (_Priority == value) return; _Priority = value; OnChange(nameof(Priority)); } }
        public double Status { get { return _Status; } set { if (_Status == value) return; _Status = value; OnChange(nameof(Status)); } }
        public double Screen { get { return _Screen; } set { if (_Screen == value) return; _Screen = value; OnChange(nameof(Screen)); } }
        public double Description { get { return _Description; } set { if (_Description == value) return; _Description = value; OnChange(nameof(Description)); } }

    }
}
