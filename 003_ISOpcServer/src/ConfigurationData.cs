/*
 * Reads and writes this settings object as XML in one fixed file under the session store path, and
 * caches a shared instance loaded on first use. The static constructor sets the path before any
 * member runs. Deserialize falls back to defaults when the file is missing, and Serialize replaces
 * the whole file.
 */
using IS.Helper;
using System.IO;
using System.Xml.Serialization;

namespace IS.OpcServer
{
    public class ConfigurationData : Base
    {
        static string _SettingsPath = null;
        /// <summary>
        /// Filled on first read of CurrentConfiguration and then kept, so later writes to the file
        /// do not change this instance.
        /// </summary>
        static ConfigurationData _CurrentConfiguration = null;
        public static ConfigurationData CurrentConfiguration
        {
            get
            {
                if (_CurrentConfiguration == null)
                {
                    _CurrentConfiguration = ConfigurationData.Deserialize();
                }
                return _CurrentConfiguration;
            }
        }

        public void Serialize()
        {
            // StreamWriter creates the file or truncates an existing one, so the XML written here
            // fully replaces the old settings.
            using (StreamWriter writer = new StreamWriter(_SettingsPath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationData));
                serializer.Serialize(writer, this);
            }
        }

        public static ConfigurationData Deserialize()
        {
            // A missing file yields defaults without creating the file; it appears only after
            // Serialize is called.
            if (!File.Exists(_SettingsPath))
                return new ConfigurationData();

            using (StreamReader reader = new StreamReader(_SettingsPath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationData));
                return (ConfigurationData)serializer.Deserialize(reader);
            }
        }

        static ConfigurationData()
        {
            _SettingsPath = Path.Combine(ApplicationSessionInformation.StorePath, "config_historical_data.set");
        }
    }
}
