/*
 * Holds the editor's settings: default canvas size, default IP address, one default control per
 * palette type, and the tag, alarm and stream column width sets. CurrentConfiguration loads these
 * settings from an XML file in the application store folder the first time it is read, and
 * Serialize writes them back to that file. DefaultValues is excluded from the XML, so Serialize
 * first flattens those controls into DefaultValuesString. Deserialize then feeds that string back
 * into the controls that Init has just rebuilt from the palette. A missing settings file yields
 * the Init defaults.
 */
using System;
using System.Linq;
using System.Text;
using IS.Helper;
using System.Windows;
using IS.Controls;
using IS.Core;
using System.Windows.Controls;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace IS.Editor
{
	public class ConfigurationData : Base
	{
		#region parameters
		private static string _SettingsPath;
		static ConfigurationData()
		{
			// Resolved once, when the type is first used; every load and save goes to this same
			// file.
			_SettingsPath = System.IO.Path.Combine(ApplicationSessionInformation.StorePath, "config_editor.set");
		}
		private static ConfigurationData _CurrentConfiguration;
		public static ConfigurationData CurrentConfiguration
		{
			get
			{
				// The first read loads from disk or builds defaults; later reads return that same
				// instance.
				if (_CurrentConfiguration == null)
					_CurrentConfiguration = Deserialize();
				return _CurrentConfiguration;
			}
		}

		#region _DefaultIPAddress
		private string _DefaultIPAddress;
		public string DefaultIPAddress
		{
			get { return _DefaultIPAddress; }
			set
			{
				// Setting an equal value returns before OnChange, so listeners only hear about
				// real changes; the other setters in this file follow the same rule.
				if (_DefaultIPAddress == value)
					return;
				_DefaultIPAddress = value;
				OnChange("DefaultIPAddress");
			}
		}
		#endregion

		#region _DefaultValues
		/// <summary>
		/// Kept out of the XML; its contents are saved and restored through DefaultValuesString
		/// instead.
		/// </summary>
		[XmlIgnore]
		private DefaultTypeValues _DefaultValues = null;
		[XmlIgnore]
		public DefaultTypeValues DefaultValues
		{
			get { return _DefaultValues; }
			set
			{
				if (_DefaultValues == value)
					return;
				_DefaultValues = value;
				OnChange("DefaultValues");
			}
		}
		/// <summary>
		/// Holds the XML text built by DefaultTypeValues.Serialize; it is only current right after
		/// Serialize or after a load.
		/// </summary>
		public string DefaultValuesString { get; set; }
		#endregion

		#region _DefaultCanvasWidth
		private double _DefaultCanvasWidth;
		public double DefaultCanvasWidth
		{
			get { return _DefaultCanvasWidth; }
			set
			{
				if (_DefaultCanvasWidth == value)
					return;
				_DefaultCanvasWidth = value;
				OnChange("DefaultCanvasWidth");
			}
		}
		#endregion

		#region _DefaultCanvasHeight
		private double _DefaultCanvasHeight;
		public double DefaultCanvasHeight
		{
			get { return _DefaultCanvasHeight; }
			set
			{
				if (_DefaultCanvasHeight == value)
					return;
				_DefaultCanvasHeight = value;
				OnChange("DefaultCanvasHeight");
			}
		}
		#endregion

		#region _TagWidths
		private TagWidths _TagWidths;
		public TagWidths TagWidths
		{
			get { return _TagWidths; }
			set
			{
				if (_TagWidths == value)
					return;
				_TagWidths = value;
				OnChange("TagWidths");
			}
		}
		#endregion

        #region _AlarmWidths
        private AlarmWidths _AlarmWidths;
        public AlarmWidths AlarmWidths
        {
            get { return _AlarmWidths; }
            set
            {
                if (_AlarmWidths == value)
                    return;
                _AlarmWidths = value;
                OnChange("AlarmWidths");
            }
        }
        #endregion

		#region _StreamWidths
		private StreamWidths _StreamWidths;
		public StreamWidths StreamWidths
		{
			get { return _StreamWidths; }
			set
			{
				if (_StreamWidths == value)
					return;
				_StreamWidths = value;
				OnChange("StreamWidths");
			}
		}
		#endregion
		#endregion

		public ConfigurationData()
		{
			Init();
		}

		private void Init()
		{
			DefaultCanvasWidth = 800;
			DefaultCanvasHeight = 600;
			DefaultIPAddress = "127.0.0.1";
			AOTPalette palette = new AOTPalette();
			// Collects the palette items declared in this assembly; each one becomes a
			// DefaultTypeValue holding a freshly created control.
			palette.Initialise(Assembly.GetExecutingAssembly());

			DefaultTypeValues d = new DefaultTypeValues();
			foreach (ISPaletteItem pi in palette.PaletteItems)
			{
                d.Add(new DefaultTypeValue(pi));
			}
			DefaultValues = d;
            TagWidths = new TagWidths();
            AlarmWidths = new AlarmWidths();
			StreamWidths = new StreamWidths();
		}

		#region Serialize
		public void Serialize()
		{
			// Must run before the XmlSerializer writes, because this string is the only saved form
			// of the default controls.
			DefaultValuesString = DefaultValues.Serialize();

			using (StreamWriter writer = new StreamWriter(_SettingsPath))
			{
				XmlSerializer x = new XmlSerializer(typeof(ConfigurationData));
				x.Serialize(writer, this);
			}
		}
		#endregion

		#region Deserialize
		public static ConfigurationData Deserialize()
		{
			if (!File.Exists(_SettingsPath))
				return new ConfigurationData();

			using (StreamReader r = new StreamReader(_SettingsPath))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigurationData));
				// XmlSerializer calls the public parameterless constructor, so cd already holds
				// the Init defaults and a palette-built DefaultValues before the stored values are
				// applied on top.
				ConfigurationData cd = (ConfigurationData)xmlSerializer.Deserialize(r);

				#region deserialize default values
				try
				{
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(cd.DefaultValuesString);
					foreach (XmlNode node in xml.DocumentElement.ChildNodes)
					{
						// Element names leave out the prefix. For example, a child named Button
						// matches the entry whose ClassName is ISEditorCanvasButton. Elements with
						// no match are skipped.
						DefaultTypeValue tv = cd.DefaultValues.FirstOrDefault(i => i.ClassName == "ISEditorCanvas" + node.Name);
						if (tv != null)
						{
							if (tv.Control is IISSerializable)
								(tv.Control as IISSerializable).Deserialize(node);
						}
					}
				}
				catch (Exception ex)
				{
					// A malformed string stops the restoring of controls at this point; the error
					// is logged and the rest of the loaded settings is still returned.
					Injection.WriteLine(ex);
				}
				#endregion

				return cd;
			}
		}
		#endregion
	}

	/// <summary>
	/// Serialize wraps the XML of every control that implements IISSerializable in a DefaultValues
	/// root. Other controls are left out and keep their Init defaults after a load.
	/// </summary>
	public class DefaultTypeValues : ThreadSafeCollection<DefaultTypeValue>
	{
		public string Serialize()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<DefaultValues>");
			foreach (DefaultTypeValue tv in this)
			{
				if (tv.Control is IISSerializable)
				{
					(tv.Control as IISSerializable).Serialize(sb);
				}
			}
			sb.AppendLine("</DefaultValues>");
			return sb.ToString();
		}
	}

	public class DefaultTypeValue : ISPaletteItem
	{
		#region parameters
		#region _Control
		private IISCanvasControl _Control;
		public IISCanvasControl Control
		{
			get { return _Control; }
			set
			{
				if (_Control == value)
					return;
				_Control = value;
				OnChange("Control");
			}
		}
		#endregion
		#endregion

		#region constructor

		public DefaultTypeValue(ISPaletteItem pi)
		{
			ToolTip = pi.ToolTip;
			ClassName = pi.ClassName;
			Type = pi.Type;
			ImageSource = pi.ImageSource;
			// Type must be a class with a public parameterless constructor that implements
			// IISCanvasControl; otherwise the creation or the cast throws.
			Control = (IISCanvasControl)Activator.CreateInstance(Type);
		}
		#endregion
	}
}
