/*
 * Holds the application-wide settings for a simulation case, the simulator connection and the OPC
 * server, and writes them to or reads them from one XML element. Both constructors apply defaults
 * in Initialise first, and the XmlNode constructor then lets Deserialize overwrite only the
 * attributes it finds, so a file without a newer setting keeps that setting's default. Every
 * settable property except Simulate raises a named change notification through the base class, and
 * most do so only when the value differs. Serialize escapes text with ReplaceSpecialCharacter, and
 * the XML parser decodes it again when Deserialize reads attribute values. Installed simulator
 * versions come from the Windows registry and decide which saved HysysVersion a load will accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;

namespace IS.Core
{
	public class Globals : Helper.Base, IISSerializable
	{
		public Globals()
		{
			Initialise();
		}

		/// <summary>
		/// Expects the node that contains the settings element, because Deserialize moves to the
		/// first child before it reads attributes.
		/// </summary>
		public Globals(XmlNode node)
			: this()
		{
			Deserialize(node);
		}

		#region Properties

		private ConnectionTypes _ConnectionType;

		public ConnectionTypes ConnectionType
		{
			get { return _ConnectionType; }
			set
			{
				if (_ConnectionType == value)
				{
					return;
				}

				_ConnectionType = value;
				this.OnChange("ConnectionType");
			}
		}

		private string _DeltaV_Workstation;

		public string DeltaV_Workstation
		{
			get { return _DeltaV_Workstation; }
			set
			{
				if (_DeltaV_Workstation == value)
				{
					return;
				}

				_DeltaV_Workstation = value;
				this.OnChange("DeltaV_Workstation");
			}
		}

		private string _HysysVersion;

		public string HysysVersion
		{
			get { return _HysysVersion; }
			set
			{
				if (_HysysVersion == value)
				{
					return;
				}

				// Null and empty count as the same value here, so changing between them neither
				// stores nor notifies; a null field stays null when it is set to an empty string.
				if (string.IsNullOrEmpty(_HysysVersion) && string.IsNullOrEmpty(value))
				{
					return;
				}

				_HysysVersion = value;
				this.OnChange("HysysVersion");
			}
		}

		private List<string> _VersionNumberFromRegister;

		public List<string> VersionNumberFromRegister
		{
			get
			{
				// The registry is read on first access and the result is kept only if it is
				// non-empty, so an empty result is looked up again on every read, and a kept list
				// is not refreshed when ConnectionType changes later.
				if (this._VersionNumberFromRegister == null || this._VersionNumberFromRegister.Count == 0)
				{
					this._VersionNumberFromRegister = this.GetVersionNumberFromRegister();
				}

				return this._VersionNumberFromRegister;
			}
		}

		private string _CasePath;

		public string CasePath
		{
			get { return _CasePath; }
			set
			{
				if (_CasePath == value)
				{
					return;
				}

				_CasePath = value;
				this.OnChange("CasePath");
			}
		}

		private string _CaseName;

		public string CaseName
		{
			get { return _CaseName; }
			set
			{
				if (_CaseName == value)
				{
					return;
				}

				_CaseName = value;
				this.OnChange("CaseName");
			}
		}

		public string CaseFile
		{
			get
			{
				// Null unless both parts are non-empty; for example CasePath C:\Cases and CaseName
				// a.hsc give C:\Cases\a.hsc, and a rooted CaseName is returned by Path.Combine on
				// its own.
				if (string.IsNullOrEmpty(CasePath) || string.IsNullOrEmpty(CaseName))
				{
					return null;
				}

				return Path.Combine(CasePath, CaseName);
			}
		}

		private string _SimulationDataTableName;

		public string SimulationDataTableName
		{
			get { return _SimulationDataTableName; }
			set
			{
				if (_SimulationDataTableName == value)
				{
					return;
				}

				_SimulationDataTableName = value;
				this.OnChange("SimulationDataTableName");
			}
		}

		private bool _HysysVisible;

		public bool HysysVisible
		{
			get { return _HysysVisible; }
			set
			{
				if (_HysysVisible == value)
				{
					return;
				}

				_HysysVisible = value;
				this.OnChange("HysysVisible");
			}
		}

		private bool _LeaveHysysOpened;

		public bool LeaveHysysOpened
		{
			get { return _LeaveHysysOpened; }
			set
			{
				if (_LeaveHysysOpened == value)
				{
					return;
				}

				_LeaveHysysOpened = value;
				this.OnChange("LeaveHysysOpened");
			}
		}

		private double _RefreshTimeValues;

		public double RefreshTimeValues
		{
			get { return _RefreshTimeValues; }
			set
			{
				if (_RefreshTimeValues == value)
				{
					return;
				}

				_RefreshTimeValues = value;
				this.OnChange("RefreshTimeValues");
			}
		}

		private double _DesiredRealTimeFactor;

		/// <summary>
		/// The public name differs from the field; the XML attribute uses the older name
		/// "DesiredRealTimeFactor".
		/// </summary>
		public double Acceleration
		{
			get { return _DesiredRealTimeFactor; }
			set
			{
				if (_DesiredRealTimeFactor == value)
				{
					return;
				}

				_DesiredRealTimeFactor = value;
				this.OnChange("Acceleration");
			}
		}

		private string _DesiredRealTimeFactorUnits;

		public string DesiredRealTimeFactorUnits
		{
			get { return _DesiredRealTimeFactorUnits; }
			set
			{
				if (_DesiredRealTimeFactorUnits == value)
				{
					return;
				}

				_DesiredRealTimeFactorUnits = value;
				this.OnChange("DesiredRealTimeFactorUnits");
			}
		}

		private string _GraphicXAxisUnits;

		public string GraphicXAxisUnits
		{
			get { return _GraphicXAxisUnits; }
			set
			{
				if (_GraphicXAxisUnits == value)
				{
					return;
				}

				_GraphicXAxisUnits = value;
				this.OnChange("GraphicXAxisUnits");
			}
		}

		private string _LanguageID;

		public string LanguageID
		{
			get { return _LanguageID; }
			set
			{
				if (_LanguageID == value)
				{
					return;
				}

				_LanguageID = value;
				OnChange("LanguageID");
			}
		}

		private OPCServerTypes _OPCServerType;

		public OPCServerTypes OPCServerType
		{
			get { return _OPCServerType; }
			set
			{
				if (_OPCServerType == value)
				{
					return;
				}

				_OPCServerType = value;
				OnChange("OPCServerType");
			}
		}

        private string _OPCUAServerAddress;

        public string OPCUAServerAddress
        {
            get { return _OPCUAServerAddress; }
            set
            {
                if (OPCUAServerAddress == value)
                {
                    return;
                }

                _OPCUAServerAddress = value;
                OnChange("OPCUAServerAddress");
            }
        }

        private string _OPCServerName;

		public string OPCServerName
		{
			get { return _OPCServerName; }
			set
			{
				if (_OPCServerName == value)
				{
					return;
				}

				_OPCServerName = value;
				OnChange("OPCServerName");
			}
		}

		private string _OPCIPAddress;

		public string OPCIPAddress
		{
			get { return _OPCIPAddress; }
			set
			{
				if (_OPCIPAddress == value)
				{
					return;
				}

				_OPCIPAddress = value;
				OnChange("OPCIPAddress");
			}
		}

		private string _OPCGroup;

		public string OPCGroup
		{
			get { return _OPCGroup; }
			set
			{
				if (_OPCGroup == value)
				{
					return;
				}

				_OPCGroup = value;
				OnChange("OPCGroup");
			}
		}

		private int _OPCGroupRate;

		public int OPCGroupRate
		{
			get { return _OPCGroupRate; }
			set
			{
				if (_OPCGroupRate == value)
				{
					return;
				}

				_OPCGroupRate = value;
				OnChange("OPCGroupRate");
			}
		}

		private string _OPCSnapshotID;

		public string OPCSnapshotID
		{
			get { return _OPCSnapshotID; }
			set
			{
				if (_OPCSnapshotID == value)
				{
					return;
				}

				_OPCSnapshotID = value;
				OnChange("OPCSnapshotID");
			}
		}
		private Guid? _SimulationTimeTag;

		public Guid? SimulationTimeTag
		{
			get { return _SimulationTimeTag; }
			set
			{
				if (_SimulationTimeTag == value)
				{
					return;
				}

				_SimulationTimeTag = value;
				OnChange("SimulationTimeTag");
			}
		}

		private bool _IsHysysRuntime;

		public bool IsHysysRuntime
		{
			get { return _IsHysysRuntime; }
			set
			{
				if (_IsHysysRuntime == value)
				{
					return;
				}

				_IsHysysRuntime = value;
				OnChange("IsHysysRuntime");
			}
		}

		private bool _KillHysys;

		public bool KillHysys
		{
			get { return _KillHysys; }
			set
			{
				if (_KillHysys == value)
				{
					return;
				}

				_KillHysys = value;
				OnChange("KillHysys");
			}
		}

		private bool _StartOpcServerAutomatically;

		public bool StartOpcServerAutomatically
		{
			get { return _StartOpcServerAutomatically; }
			set
			{
				if (_StartOpcServerAutomatically == value)
				{
					return;
				}

				_StartOpcServerAutomatically = value;
				OnChange("StartOpcServerAutomatically");
			}
		}

		private bool _ExecuteStepByStep;

		public bool ExecuteStepByStep
		{
			get { return _ExecuteStepByStep; }
			set
			{
				if (_ExecuteStepByStep == value)
				{
					return;
				}

				_ExecuteStepByStep = value;
				OnChange("ExecuteStepByStep");
			}
		}

		private double _ExecuteStepByStep_Steps;

		public double ExecuteStepByStep_Steps
		{
			get { return _ExecuteStepByStep_Steps; }
			set
			{
				if (_ExecuteStepByStep_Steps == value)
				{
					return;
				}

				_ExecuteStepByStep_Steps = value;
				OnChange("ExecuteStepByStep_Steps");
			}
		}

		private bool _ExecuteStepByStep_Running;

		public bool ExecuteStepByStep_Running
		{
			get { return _ExecuteStepByStep_Running; }
			set
			{
				if (_ExecuteStepByStep_Running == value)
				{
					return;
				}

				_ExecuteStepByStep_Running = value;
				OnChange("ExecuteStepByStep_Running");
			}
		}

		private double _ExecuteStepByStep_Speed;

		public double ExecuteStepByStep_Speed
		{
			get { return _ExecuteStepByStep_Speed; }
			set
			{
				if (_ExecuteStepByStep_Speed == value)
				{
					return;
				}

				_ExecuteStepByStep_Speed = value;
				OnChange("ExecuteStepByStep_Speed");
			}
		}

		private bool _CloseSimitProject;

		public bool CloseSimitProject
		{
			get { return _CloseSimitProject; }
			set
			{
				if (_CloseSimitProject == value)
				{
					return;
				}

				_CloseSimitProject = value;
				OnChange("CloseSimitProject");
			}
		}

		private string _AlarmSoundFileCritical;

		public string AlarmSoundFileCritical
		{
			get
			{
				// An unset sound reads as "None", so Serialize writes "None" and a reloaded object
				// holds "None" in the field instead of null.
				if (string.IsNullOrEmpty(_AlarmSoundFileCritical))
				{
					return "None";
				}

				return _AlarmSoundFileCritical;
			}
			set
			{
				if (_AlarmSoundFileCritical == value)
				{
					return;
				}

				_AlarmSoundFileCritical = value;
				OnChange("AlarmSoundFileCritical");
			}
		}

		private string _AlarmSoundFileWarning;

		public string AlarmSoundFileWarning
		{
			get
			{
				if (string.IsNullOrEmpty(_AlarmSoundFileWarning))
				{
					return "None";
				}

				return _AlarmSoundFileWarning;
			}
			set
			{
				if (_AlarmSoundFileWarning == value)
				{
					return;
				}

				_AlarmSoundFileWarning = value;
				OnChange("AlarmSoundFileWarning");
			}
		}

		private bool _DisableAlarmSound;

		public bool DisableAlarmSound
		{
			get { return _DisableAlarmSound; }
			set
			{
				if (_DisableAlarmSound == value)
				{
					return;
				}

				_DisableAlarmSound = value;
				OnChange("DisableAlarmSound");
			}
		}

		private bool _HighlightMouseOver;

		public bool HighlightMouseOver
		{
			get { return _HighlightMouseOver; }
			set
			{
				// This setter has no equality check, unlike most here, so every assignment raises
				// the notification, including the one Deserialize always makes; the same holds for
				// Tooltip, EditWindow, Watchdog and OpenFacePlate.
				_HighlightMouseOver = value;
				OnChange("HighlightMouseOver");
			}
		}

        private bool _Tooltip;

        public bool Tooltip
        {
            get { return _Tooltip; }
            set
            {
                _Tooltip = value;
                OnChange("Tooltip");
            }
        }

        private bool _EditWindow;

        public bool EditWindow
        {
            get { return _EditWindow; }
            set
            {
                _EditWindow = value;
                OnChange("EditWindow");
            }
        }

        private bool _Watchdog;

        public bool Watchdog
        {
            get { return _Watchdog; }
            set
            {
                _Watchdog = value;
                OnChange("Watchdog");
            }
        }

        /// <summary>
        /// True for a new instance, but Deserialize sets it to false when the loaded element has no
        /// OpenFacePlate attribute.
        /// </summary>
        private bool _OpenFacePlate = true;

        public bool OpenFacePlate
        {
            get { return _OpenFacePlate; }
            set
            {
                _OpenFacePlate = value;
                OnChange("OpenFacePlate");
            }
        }

        private string _HostName;

        public string HostName
        {
            get { return _HostName; }
            set
            {
                if (_HostName == value)
                {
                    return;
                }
                _HostName = value;
                OnChange("HostName");
            }
        }

        private string _HostPort;

        public string HostPort
        {
            get { return _HostPort; }
            set
            {
                if (_HostPort == value)
                {
                    return;
                }

                _HostPort = value;
                OnChange("HostPort");
            }
        }

        /// <summary>
        /// Has no change notification, and Serialize does not write it, so it goes back to false
        /// from Initialise after a save and reload.
        /// </summary>
        public bool Simulate { get; set; }

        private string _External_Module_Name;

        public string External_Module_Name
        {
            get { return _External_Module_Name; }
            set
            {
                if (_External_Module_Name == value)
                {
                    return;
                }

                _External_Module_Name = value;
                OnChange("External_Module_Name");
            }
        }

        private string _Simi_File;

        public string Simi_File
        {
            get { return _Simi_File; }
            set
            {
                if (_Simi_File == value)
                {
                    return;
                }

                _Simi_File = value;
                OnChange("Simi_File");
            }
        }

        #endregion

        /// <summary>
        /// Most defaults go through the setters and notify when they differ from the field's
        /// starting value; _Simi_File is written to the field directly and notifies nothing.
        /// HysysVersion, CasePath, CaseName and the remaining flags keep the defaults of their
        /// types.
        /// </summary>
        private void Initialise()
		{
            ConnectionType = ConnectionTypes.Hysys;
			HysysVisible = false;
			RefreshTimeValues = 1000;
			Acceleration = 1.0;
			DesiredRealTimeFactorUnits = "Seconds";
			GraphicXAxisUnits = "Seconds";
			LanguageID = "English";

			OPCServerType = OPCServerTypes.OPCDA;
			OPCServerName = "";
			OPCIPAddress = "192.168.1.2";
            OPCUAServerAddress = "http://localhost:3438/AOT/OpcUAServer";
			OPCGroup = "Group1";
			OPCGroupRate = 100;
			OPCSnapshotID = "Snapshot1";
            HostName = "localhost";
            HostPort = "11277";
            Simulate = false;
            External_Module_Name = "";
            _Simi_File = "";
        }

		/// <summary>
		/// Gathers the installed versions of the simulator chosen by ConnectionType from the
		/// numeric subkey names under two registry locations in HKEY_LOCAL_MACHINE, one of them
		/// below Wow6432Node. It merges them without duplicates, sorts them highest first and hands
		/// them to SimulatorVersionConvert; for example subkeys 10.0 and 11.0 under both locations
		/// give [11.0, 10.0] before the conversion.
		/// </summary>
		public List<string> GetVersionNumberFromRegister()
		{
			try
			{
				string simulatorCaptionName = "";

				// AspenDynamics and ACM share one registry caption; any other ConnectionType
				// leaves the caption empty, and the method then returns an empty list without
				// touching the registry.
				switch (this.ConnectionType)
				{
					case ConnectionTypes.Hysys:
						simulatorCaptionName = "Aspen HYSYS";
						break;

					case ConnectionTypes.AspenDynamics:
                        simulatorCaptionName = "Aspen Custom Modeler";
						break;

					case ConnectionTypes.ACM:
						simulatorCaptionName = "Aspen Custom Modeler";
						break;

				}

				if (string.IsNullOrEmpty(simulatorCaptionName))
				{
					return new List<string>();
				}

				string RegistryLocation32Bit = string.Format(@"Software\Wow6432Node\AspenTech\{0}", simulatorCaptionName);
				string RegistryLocation64Bit = string.Format(@"Software\AspenTech\\{0}", simulatorCaptionName);

				List<double> versionList = new List<double>();

				// A missing key gives null and is skipped. Numbers already found under the first
				// key are not added again from the second, and the final order comes from the
				// sort, not from which key was read first.
				using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryLocation64Bit))
				{
					if (rk != null)
					{
                        var strings = rk.GetSubKeyNames();
						if (strings != null && strings.Length > 0)
						{
							foreach (var item in strings)
							{
								double versionNumber = 0;
								// Only subkey names that parse as numbers count as versions.
								// Parsing uses the invariant culture, so a name such as "10.0"
								// parses the same on every machine.
								if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out versionNumber) && !versionList.Contains(versionNumber))
								{
									versionList.Add(versionNumber);
								}
							}
						}
						rk.Close();
					}
				}

				using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryLocation32Bit))
				{
					if (rk != null)
					{
						var strings = rk.GetSubKeyNames();
						if (strings != null && strings.Length > 0)
						{
							foreach (var item in strings)
							{
								double versionNumber = 0;
								if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out versionNumber) && !versionList.Contains(versionNumber))
								{
									versionList.Add(versionNumber);
								}
							}
						}

						rk.Close();
					}
				}

				if (versionList.Count == 0)
				{
					return new List<string>();
				}
				else
				{
					// The sort runs on the parsed numbers, so 9.0 comes after 10.0, which a sort
					// on the text would not give.
					return SimulatorVersionConvert.ConvertVersionNumberToVersion(versionList.OrderByDescending(x => x).ToList());
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and turned into an empty list, so Deserialize then
				// rejects every saved HysysVersion.
				Helper.Logs.CurrentLog.AddNew(ex.ToString(), Helper.LogType.Error);
				return new List<string>();
			}
		}

		#region Implements IISSerializable
		/// <summary>
		/// Placeholders are not in attribute order; {14} is ConnectionType and {30} is written as a
		/// constant true. Text values are escaped before they are written.
		/// </summary>
		public void Serialize(StringBuilder sb)
		{
			// Booleans are written as True or False and numbers with the current culture, so
			// bool.Parse and double.Parse in Deserialize read them back under the same culture.
			// Enums are written as their integer values, and a missing SimulationTimeTag becomes
			// an empty string, which Deserialize skips.
			sb.AppendLine(string.Format("<Global ConnectionType=\"{14}\" CasePath=\"{0}\" CaseName=\"{1}\" SimulationDataTableName=\"{13}\" HysysVisible=\"{2}\" RefreshTimeValues=\"{3}\" DesiredRealTimeFactor=\"{4}\" DesiredRealTimeFactorUnits=\"{5}\" GraphicXAxisUnits=\"{6}\" LanguageID=\"{7}\" OPCServerType=\"{8}\" OPCServerName=\"{9}\" OPCIPAddress=\"{10}\" OPCGroup=\"{11}\" OPCGroupRate=\"{12}\" LeaveHysysOpened=\"{15}\" SimulationTimeTag=\"{16}\" IsHysysRuntime=\"{17}\" KillHysys=\"{18}\" StartOpcServerAutomatically=\"{19}\" ExecuteStepByStep=\"{20}\" ExecuteStepByStep_Steps=\"{21}\" OPCSnapshotID=\"{22}\" ExecuteStepByStep_Running=\"{23}\" ExecuteStepByStep_Speed=\"{24}\" CloseSimitProject=\"{25}\" AlarmSoundFileCritical=\"{26}\" AlarmSoundFileWarning=\"{27}\" DisableAlarmSound=\"{28}\" HighlightMouseOver=\"{29}\" HysysIndependent=\"{30}\" HysysVersion=\"{31}\" ToolTip=\"{32}\"  EditWindow=\"{33}\" DeltaV_Workstation=\"{34}\" OpenFacePlate=\"{35}\"  HostName=\"{36}\"  HostPort=\"{37}\"   OPCUAServerAddress=\"{38}\" External_Module_Name=\"{39}\"  Simi_File=\"{40}\"/>",
				ReplaceSpecialCharacter(CasePath),
				ReplaceSpecialCharacter(CaseName),
				HysysVisible,
				RefreshTimeValues,
				this.Acceleration,
				ReplaceSpecialCharacter(this.DesiredRealTimeFactorUnits),
				ReplaceSpecialCharacter(this.GraphicXAxisUnits),
				ReplaceSpecialCharacter(this.LanguageID),
				(int)OPCServerType,
				ReplaceSpecialCharacter(this.OPCServerName),
				ReplaceSpecialCharacter(this.OPCIPAddress),
				ReplaceSpecialCharacter(this.OPCGroup),
				this.OPCGroupRate,
				ReplaceSpecialCharacter(this.SimulationDataTableName),
				(int)this.ConnectionType,
				this.LeaveHysysOpened,
				this.SimulationTimeTag.HasValue ? this.SimulationTimeTag.Value.ToString() : "",
				this.IsHysysRuntime,
				this.KillHysys,
				this.StartOpcServerAutomatically,
				this.ExecuteStepByStep,
				this.ExecuteStepByStep_Steps,
				ReplaceSpecialCharacter(this.OPCSnapshotID),
				this.ExecuteStepByStep_Running,
				this.ExecuteStepByStep_Speed,
				this.CloseSimitProject,
				ReplaceSpecialCharacter(this.AlarmSoundFileCritical),
				ReplaceSpecialCharacter(this.AlarmSoundFileWarning),
				this.DisableAlarmSound,
				this.HighlightMouseOver,
                true ,
				ReplaceSpecialCharacter(this.HysysVersion),
                this.Tooltip,
                this.EditWindow,
                ReplaceSpecialCharacter(this.DeltaV_Workstation),
                this.OpenFacePlate,
                ReplaceSpecialCharacter(this.HostName),
                ReplaceSpecialCharacter(this.HostPort),
                ReplaceSpecialCharacter(this.OPCUAServerAddress),
                ReplaceSpecialCharacter(this.External_Module_Name),
                ReplaceSpecialCharacter(this.Simi_File)
                ));
		}

		/// <summary>
		/// Sets a property only when its attribute is present, so an absent attribute keeps
		/// whatever the object already holds, apart from the four flags noted below. A present but
		/// malformed number, boolean, enum or Guid throws from its Parse call and stops the rest of
		/// the load.
		/// </summary>
		public void Deserialize(XmlNode node)
		{
			// The caller passes the parent of the settings element, and every later lookup reads
			// attributes of this first child.
			node = node.ChildNodes[0];
			XmlNode attr = node.Attributes.GetNamedItem("ConnectionType");
			if (attr != null)
			{
				// Read before HysysVersion because the registry lookup behind
				// VersionNumberFromRegister chooses its key by ConnectionType.
				ConnectionType = (ConnectionTypes)int.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("CasePath");
			if (attr != null)
			{
				this.CasePath = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("HysysVersion");
			// A saved version is accepted only if it is among the installed versions; otherwise
			// HysysVersion keeps its current value, which is null for a newly built instance.
			if (attr != null && VersionNumberFromRegister.Contains(attr.Value))
			{
				this.HysysVersion = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("CaseName");
			if (attr != null)
			{
				this.CaseName = attr.Value;
			}
			attr = node.Attributes.GetNamedItem("SimulationDataTableName");
			if (attr != null)
			{
				this.SimulationDataTableName = attr.Value;
			}
			attr = node.Attributes.GetNamedItem("HysysVisible");
			if (attr != null)
			{
				// bool.Parse ignores case, so both the True or False written by Serialize and a
				// lowercase true or false load.
				this.HysysVisible = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("LeaveHysysOpened");
			if (attr != null)
			{
				this.LeaveHysysOpened = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("RefreshTimeValues");
			if (attr != null)
			{
				// double.Parse uses the current culture, the same culture Serialize used when it
				// formatted the value.
				this.RefreshTimeValues = double.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("DesiredRealTimeFactor");
			if (attr != null)
			{
				this.Acceleration = double.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("DesiredRealTimeFactorUnits");
			if (attr != null)
			{
				this.DesiredRealTimeFactorUnits = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("GraphicXAxisUnits");
			if (attr != null)
			{
				this.GraphicXAxisUnits = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("LanguageID");
			if (attr != null)
			{
				this.LanguageID = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("ServerType");
			if (attr != null)
			{
				// Older attribute name: "Standard" gives OPCDA and any other text gives OPCXMLDA.
				// The newer OPCServerType attribute is read next, so it wins when both are
				// present.
				this.OPCServerType = attr.Value == "Standard" ? OPCServerTypes.OPCDA : OPCServerTypes.OPCXMLDA;
			}

			attr = node.Attributes.GetNamedItem("OPCServerType");
			if (attr != null)
			{
				this.OPCServerType = (OPCServerTypes)int.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("ServerName");
			if (attr != null)
			{
				// Older attribute name; OPCServerName is read after it and overrides it when both
				// exist, and IPAddress and OPCIPAddress below work the same way.
				this.OPCServerName = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("OPCServerName");
			if (attr != null)
			{
				this.OPCServerName = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("IPAddress");
			if (attr != null)
			{
				this.OPCIPAddress = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("OPCIPAddress");
			if (attr != null)
			{
				this.OPCIPAddress = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("OPCGroup");
			if (attr != null)
			{
				this.OPCGroup = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("OPCGroupRate");
			if (attr != null)
			{
				this.OPCGroupRate = int.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("SimulationTimeTag");
			if (attr != null && !string.IsNullOrEmpty(attr.Value))
			{
				// An empty value means no tag was saved, so the current value is kept; any other
				// text must parse as a Guid or Guid.Parse throws.
				SimulationTimeTag = Guid.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("IsHysysRuntime");
			if (attr != null)
			{
				this.IsHysysRuntime = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("KillHysys");
			if (attr != null)
			{
				this.KillHysys = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("StartOpcServerAutomatically");
			if (attr != null)
			{
				this.StartOpcServerAutomatically = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("ExecuteStepByStep");
			if (attr != null)
			{
				this.ExecuteStepByStep = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("ExecuteStepByStep_Steps");
			if (attr != null)
			{
				this.ExecuteStepByStep_Steps = double.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("OPCSnapshotID");
			if (attr != null)
			{
				this.OPCSnapshotID = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("ExecuteStepByStep_Running");
			if (attr != null)
			{
				this.ExecuteStepByStep_Running = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("ExecuteStepByStep_Speed");
			if (attr != null)
			{
				this.ExecuteStepByStep_Speed = double.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("CloseSimitProject");
			if (attr != null)
			{
				this.CloseSimitProject = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("AlarmSoundFileCritical");
			if (attr != null)
			{
				this.AlarmSoundFileCritical = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("AlarmSoundFileWarning");
			if (attr != null)
			{
				this.AlarmSoundFileWarning = attr.Value;
			}

			attr = node.Attributes.GetNamedItem("DisableAlarmSound");
			if (attr != null)
			{
				this.DisableAlarmSound = bool.Parse(attr.Value);
			}

			attr = node.Attributes.GetNamedItem("HighlightMouseOver");
			if (attr != null)
			{
				// This flag is forced to false when its attribute is absent, instead of keeping
				// its current value as most attributes above do; ToolTip, EditWindow and
				// OpenFacePlate below follow the same rule.
				this.HighlightMouseOver = bool.Parse(attr.Value);
			}
			else
			{
				this.HighlightMouseOver = false;
			}

			attr = node.Attributes.GetNamedItem("HysysIndependent");

			// The attribute is spelled ToolTip while the property is Tooltip, matching what
			// Serialize writes.
			attr = node.Attributes.GetNamedItem("ToolTip");
			if (attr != null)
			{
				this.Tooltip = bool.Parse(attr.Value);
			}
			else
			{
                this.Tooltip = false;
			}
            attr = node.Attributes.GetNamedItem("EditWindow");
            if (attr != null)
            {
                this.EditWindow= bool.Parse(attr.Value);
            }
            else
            {
                this.EditWindow = false;
            }

            attr = node.Attributes.GetNamedItem("DeltaV_Workstation");
			if (attr != null)
			{
				this.DeltaV_Workstation = attr.Value;
			}

            attr = node.Attributes.GetNamedItem("OpenFacePlate");
            if (attr != null)
            {
                this.OpenFacePlate = bool.Parse(attr.Value);
            }
            else
            {
                this.OpenFacePlate = false;
            }

            attr = node.Attributes.GetNamedItem("HostName");
            if (attr != null)
            {
                this.HostName = attr.Value;
            }

            attr = node.Attributes.GetNamedItem("HostPort");
            if (attr != null)
            {
                this.HostPort = attr.Value;
            }

            attr = node.Attributes.GetNamedItem("OPCUAServerAddress");
            if (attr != null)
            {
                OPCUAServerAddress = attr.Value;
            }
            // Runs after every OPC attribute has been read. For an OPCDA server with a null IP
            // address, the DA connection settings go back to the values Initialise uses; for OPCUA
            // with a null address, only the UA address is restored.
            if (this.OPCServerType == OPCServerTypes.OPCDA && this.OPCIPAddress == null)
            {
                this.OPCServerName = "";
                this.OPCIPAddress = "192.168.1.2";
                this.OPCGroup = "Group1";
                this.OPCGroupRate = 100;
            }
            else if (this.OPCServerType == OPCServerTypes.OPCUA && this.OPCUAServerAddress == null)
            {
                this.OPCUAServerAddress = "http://localhost:3438/AOT/OpcUAServer";
            }

            attr = node.Attributes.GetNamedItem("External_Module_Name");
            if (attr != null)
            {
                External_Module_Name = attr.Value;
            }

            attr = node.Attributes.GetNamedItem("Simi_File");
            if (attr != null)
            {
                // This goes through the setter, so unlike Initialise a loaded value raises a
                // change notification.
                Simi_File = attr.Value;
            }
        }
		#endregion

		/// <summary>
		/// Escapes "&amp;", quotes, "&lt;" and "&gt;" for use inside the attribute value.
		/// </summary>
		private string ReplaceSpecialCharacter(string path)
		{
			// Null and empty come back unchanged, and string.Format writes a null as an empty
			// attribute.
			if (!string.IsNullOrEmpty(path))
			{
				if (path.Contains("&"))
				{
					// Ampersands are replaced first so that the & in the entities added next is
					// not escaped again; for example a&"b becomes a&amp;&quot;b, and the XML
					// parser turns it back into a&"b when Deserialize reads the attribute.
					path = path.Replace("&", "&amp;");
				}

				path = path.Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
			}

			return path;
		}
	}
}
