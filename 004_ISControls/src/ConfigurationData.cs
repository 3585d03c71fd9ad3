/*
 * Holds the control-library settings (an adorner brush plus the controller and valve tag-match
 * sets) and stores them as XML in config_controls.set under the session store path.
 * CurrentConfiguration loads a shared instance through Deserialize the first time it is read.
 * Serialize writes the calling instance and then rereads the file, so the shared instance becomes
 * a fresh copy. The brush is excluded from the XML and travels as CanvasAdornerColorString
 * instead: Serialize fills that text before writing, and Deserialize turns it back into a brush
 * after reading.
 */
using System.IO;
using System.Windows.Media;
using System.Xml.Serialization;
using IS.Core;
using IS.Helper;

namespace IS.Controls
{
	public class ConfigurationData: Base
	{
		#region Field(s)
		/// <summary>
		/// Computed once, when the type is first used.
		/// </summary>
		private static string _SettingsPath = Path.Combine(ApplicationSessionInformation.StorePath, @"config_controls.set");
		private SolidColorBrush _CanvasAdornerColor;
        private static ConfigurationData _CurrentConfiguration = null;
        private ValveTagMatches _ValveTagMatches;
        private ControllerTagMatches _ControllerTagMatches;
		#endregion

		#region Constructor(s)
		/// <summary>
		/// xml serialization requires a default constructor
		/// </summary>
		public ConfigurationData()
		{
			// XmlSerializer builds objects through this constructor, so these defaults remain
			// whenever the file lacks an element or the stored brush text does not convert back.
			CanvasAdornerColor = new SolidColorBrush(Colors.MediumBlue);
            ControllerTagMatches = new ControllerTagMatches();
            ValveTagMatches = new ValveTagMatches();
        }
		#endregion

		#region Properies
		public static ConfigurationData CurrentConfiguration
		{
			get
			{
				// With no file present, the first read yields defaults; later reads return the
				// cached object until Serialize replaces it.
				if (_CurrentConfiguration == null)
				{
					_CurrentConfiguration = ConfigurationData.Deserialize();
				}
				return _CurrentConfiguration;
			}
		}

		/// <summary>
		/// Gets/Sets <see cref="CanvasAdornerColor" />, stored through <see cref="CanvasAdornerColorString" />
		/// </summary>
		[XmlIgnore]
		public SolidColorBrush CanvasAdornerColor
		{
			get { return _CanvasAdornerColor; }
			set 
            { 
				// SolidColorBrush compares by reference here, so a different brush of the same
				// colour still counts as a change.
				if (_CanvasAdornerColor == value)
                    return;

                _CanvasAdornerColor = value;
                OnChange(nameof(CanvasAdornerColor));
            }
		}

		/// <summary>
		/// Serialized form of <see cref="CanvasAdornerColor" />
		/// </summary>
		public string CanvasAdornerColorString { get; set; }

        /// <summary>
        /// Gets/Sets <see cref="ValveTagMatches" />
        /// </summary>
        public ValveTagMatches ValveTagMatches
        {
            get { return _ValveTagMatches; }
            set
            {
                if (_ValveTagMatches == value)
                    return;

                _ValveTagMatches = value;
                OnChange(nameof(ValveTagMatches));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="ControllerTagMatches" />
        /// </summary>
        public ControllerTagMatches ControllerTagMatches
        {
            get { return _ControllerTagMatches; }
            set
            {
                if (_ControllerTagMatches == value)
                    return;

                _ControllerTagMatches = value;
                OnChange(nameof(ControllerTagMatches));
            }
        }
        #endregion


        #region De/Serialization
        /// <summary>
		/// xml serialization of the configuration
		/// </summary>
		public void Serialize()
		{

			using (StreamWriter writer = new StreamWriter(_SettingsPath))
            {
                // This must run before writing, because only this string, not the brush, reaches
                // the file.
                CanvasAdornerColorString = Injection.Serialize(CanvasAdornerColor);
                
				XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationData));
				serializer.Serialize(writer, this);
			}
			// This runs after the writer is disposed, so the reread sees the complete file;
			// CurrentConfiguration then refers to the new copy, not to this instance.
			_CurrentConfiguration = ConfigurationData.Deserialize();
		}

		/// <summary>
		/// xml deserialization
		/// </summary>
        public static ConfigurationData Deserialize()
        {
            if (!File.Exists(_SettingsPath))
                return new ConfigurationData();

            using (StreamReader reader = new System.IO.StreamReader(_SettingsPath))
			{
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationData));
				ConfigurationData result = (ConfigurationData)serializer.Deserialize(reader);
				// The constructor's default brush is passed with the stored text; a null or
				// non-SolidColorBrush result keeps that default.
				SolidColorBrush canvasAdornerColor = Injection.Deserialize(result.CanvasAdornerColor, result.CanvasAdornerColorString) as SolidColorBrush;
				if (canvasAdornerColor != null)
				{
					result.CanvasAdornerColor = canvasAdornerColor;
				}	

				return result;
			}
		}
		#endregion
    }
}
