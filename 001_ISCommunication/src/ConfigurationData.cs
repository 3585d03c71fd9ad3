/*
 * Holds the communication settings: loop delays, a verbose-log switch and the column widths of the
 * HYSYS, OPC and ACM variable grids. CurrentConfiguration loads them once from an XML file in the
 * session store, or from defaults when the file or the store path is missing. Serialize writes
 * them back to the same file. The ACM width class renames the HYSYS simulator columns onto the
 * same storage, so both names read and write one value.
 */
using System.IO;
using System.Xml.Serialization;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// Column widths of the OPC variables grid: the HYSYS grid's columns plus the error text.
    /// </summary>
    public class OPCVariableWidths : HysysVariableWidths
    {
        private double _StatusError;
        public double StatusError
        {
            get { return _StatusError; }
            set
            {
                // Notifies only on a real change.
                if (_StatusError == value) return;
                _StatusError = value;
                OnChange(nameof(StatusError));
            }
        }
    }

    /// <summary>
    /// Column widths of the ACM variables grid, where the simulator columns have ACM names.
    /// </summary>
    public class ACMVariableWidths : HysysVariableWidths
    {
        /// <summary>
        /// Each ACM name shares its storage with the HYSYS property of the same column.
        /// </summary>
        public double ACMVar { get { return HysysVar; } set { HysysVar = value; } }

        public double ACMVarType { get { return HysysVarType; } set { HysysVarType = value; } }

        public double ACMVarUnit { get { return HysysVarUnit; } set { HysysVarUnit = value; } }
    }

    /// <summary>
    /// Settings of the communication part, kept as XML in the session store.
    /// </summary>
    public class ConfigurationData : Base
    {
        private static ConfigurationData _CurrentConfiguration;

        /// <summary>
        /// Loaded on first access and kept for the rest of the process.
        /// </summary>
        public static ConfigurationData CurrentConfiguration
        {
            get
            {
                if (_CurrentConfiguration == null)
                {
                    _CurrentConfiguration = Deserialize();
                }
                return _CurrentConfiguration;
            }
        }

        private static string SettingsPath
        {
            get
            {
                // Null when no store path is set, which turns saving into a no-op and makes
                // loading return the defaults.
                return ApplicationSessionInformation.StorePath == null ? null : Path.Combine(ApplicationSessionInformation.StorePath, "config_communication.set");
            }
        }

        public ConfigurationData()
        {
            // XmlSerializer builds the object through this constructor, so any value missing from
            // the file keeps the default set here.
            ThreadReadDelay = 1000;
            ThreadInvocationDelay = 1000;
            ThreadAlarmCheckerDelay = 1000;
            HysysVariableWidths = SetDefaults(new HysysVariableWidths());
            // SetDefaults returns the object it was given, so the casts back to the derived types
            // succeed.
            OPCVariableWidths = (OPCVariableWidths)SetDefaults(new OPCVariableWidths { StatusError = 150 });
            ACMVariableWidths = (ACMVariableWidths)SetDefaults(new ACMVariableWidths());
        }

        private static HysysVariableWidths SetDefaults(HysysVariableWidths w)
        {
            w.Name = 150;
            w.DisplayValue = 100;
            w.Timestamp = 130;
            w.Historify = 60;
            w.PAR1 = 100;
            w.PAR2 = 100;
            w.HysysVar = 200;
            w.HysysVarType = 80;
            w.HysysVarUnit = 60;
            w.IsConstant = 60;
            w.DefaultValue = 80;
            w.IsMaster = 60;
            return w;
        }

        /// <summary>
        /// Milliseconds between two read/write cycles.
        /// </summary>
        public int ThreadReadDelay { get; set; }

        /// <summary>
        /// Milliseconds between invocation cycles.
        /// </summary>
        public int ThreadInvocationDelay { get; set; }

        /// <summary>
        /// Milliseconds between alarm checks.
        /// </summary>
        public int ThreadAlarmCheckerDelay { get; set; }

        public bool ActivateVerboseLog { get; set; }

        public HysysVariableWidths HysysVariableWidths { get; set; }

        public OPCVariableWidths OPCVariableWidths { get; set; }

        public ACMVariableWidths ACMVariableWidths { get; set; }

        public void Serialize()
        {
            if (SettingsPath == null) return;
            // Overwrites the whole file.
            using (StreamWriter writer = new StreamWriter(SettingsPath))
            {
                new XmlSerializer(typeof(ConfigurationData)).Serialize(writer, this);
            }
        }

        public static ConfigurationData Deserialize()
        {
            // A missing file yields a fresh instance, which is not written to disk here.
            if (SettingsPath == null || !File.Exists(SettingsPath))
                return new ConfigurationData();

            using (StreamReader reader = new StreamReader(SettingsPath))
            {
                return (ConfigurationData)new XmlSerializer(typeof(ConfigurationData)).Deserialize(reader);
            }
        }
    }
}
