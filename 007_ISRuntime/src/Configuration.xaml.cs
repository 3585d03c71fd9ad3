/*
 * A settings panel that shows the runtime settings under a localized header and writes them back.
 * Construction loads Data from the settings file through ConfigurationData.Deserialize, and Save
 * writes that same instance out again.
 */
using IS.Core;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Runtime
{
    public partial class Configuration : UserControl, IConfiguration
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(Configuration));
        public string Header { get { return (string)GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(ConfigurationData), typeof(Configuration));
        public ConfigurationData Data { get { return (ConfigurationData)GetValue(DataProperty); } set { SetValue(DataProperty, value); } }

        public Configuration()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            Header = AOTResource.PLUGIN_RUNTIME_NAME;
            // Each call builds a new instance, so Data is separate from
            // ConfigurationData.CurrentConfiguration, and edits made here do not change that
            // cached object.
            Data = ConfigurationData.Deserialize();
        }

        public void Save()
        {
            Data.Serialize();
        }
    }
}
