/*
 * Shows and stores the plugin's settings. The control's constructor loads ConfigurationData from
 * the settings file, and Save writes it back as XML. Deserialize falls back to a new default
 * object when the file does not exist.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace IS.Tools.HistoricalData
{
    public partial class Configuration : UserControl, IConfiguration
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", 
            typeof(string), typeof(Configuration), new UIPropertyMetadata(null));
        public string Header { get { return (string)GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data",
            typeof(ConfigurationData), typeof(Configuration), new UIPropertyMetadata(null));
        public ConfigurationData Data { get { return (ConfigurationData)GetValue(DataProperty); } set { SetValue(DataProperty, value); } }

        public Configuration()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            Header = AOTResource.PLUGIN_HISTORICAL_DATA_NAME;
            // Loaded on every construction, so each new instance reflects the file as it is now.
            Data = ConfigurationData.Deserialize();
        }

        public void Save()
        {
            Data.Serialize();
        }
    }

    public class ConfigurationData : Base
    {
        private static string _SettingsPath;

        static ConfigurationData()
        {
            // The static constructor runs once before first use, so StorePath must be set by then,
            // and later changes to it are not seen.
            _SettingsPath = Path.Combine(ApplicationSessionInformation.StorePath, "config_historical_data.set");
        }

        public void Serialize()
        {
            // The StreamWriter overwrites any existing file.
            using (StreamWriter sw = new StreamWriter(_SettingsPath))
            {
                XmlSerializer xs = new XmlSerializer(typeof(ConfigurationData));
                // XmlSerializer writes the public read/write members of the object.
                xs.Serialize(sw, this);
            }
        }

        public static ConfigurationData Deserialize()
        {
            if (!System.IO.File.Exists(_SettingsPath))
            {
                // A missing file gives a default object, so the first Save creates the file.
                return new ConfigurationData();
            }

            using (StreamReader sr = new StreamReader(_SettingsPath))
            {
                XmlSerializer xs = new XmlSerializer(typeof(ConfigurationData));
                ConfigurationData r = (ConfigurationData)xs.Deserialize(sr);
                return r;
            }
        }
    }
}
