/*
 * A WPF user control for editing the OPC server plugin's settings. It exposes a header and a
 * settings object as dependency properties so XAML bindings can follow them. On construction it
 * builds its visual tree, sets the header from localized resources and loads the settings from
 * disk. Save writes whatever Data holds back to the same file.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using System.Windows;
using System.Windows.Controls;

namespace IS.OpcServer
{
    public partial class Configuration : UserControl, IConfiguration
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(Configuration), new UIPropertyMetadata(null));
        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Registered with a null default; Init replaces it right after the visual tree is built.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(ConfigurationData), typeof(Configuration), new UIPropertyMetadata(null));
        public ConfigurationData Data
        {
            get
            {
                return (ConfigurationData)GetValue(DataProperty);
            }
            set { SetValue(DataProperty, value); }
        }

        public Configuration()
        {
            InitializeComponent();
            Init();
        }
        private void Init()
        {
            Header = AOTResource.PLUGIN_OPCSERVER_NAME;
            // Deserialize returns a new default object when no settings file exists, so Data is
            // set even on first use.
            Data = ConfigurationData.Deserialize();
        }
        public void Save()
        {
            // Writes to the file chosen by ConfigurationData's static constructor, overwriting any
            // earlier content.
            Data.Serialize();
        }
    }
}
