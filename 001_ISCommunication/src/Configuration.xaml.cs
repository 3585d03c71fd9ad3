/*
 * Wraps the communication plugin's settings in a WPF user control. On construction it loads the
 * XAML layout, sets a localized Header and fills Data from ConfigurationData.Deserialize(). Save()
 * writes Data back through Serialize and copies its ThreadReadDelay into the shared
 * ConfigurationData.CurrentConfiguration.
 */
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : UserControl, IConfiguration
    {
        public Configuration()
        {
            InitializeComponent();

            // Init follows InitializeComponent, so the control's elements exist before Header and
            // Data are assigned.
            Init();
        }

        #region Properties
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(Configuration), new UIPropertyMetadata(null));
        public string Header
        {
            set { SetValue(HeaderProperty, value); }
            get { return (string)GetValue(HeaderProperty); }
        }

        /// <summary>
        /// Registered with a null default; it stays null until Init assigns the deserialized
        /// object.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(ConfigurationData), typeof(Configuration), new UIPropertyMetadata(null));
        public ConfigurationData Data
        {
            set { SetValue(DataProperty, value); }
            get { return (ConfigurationData)GetValue(DataProperty); }
        }
        #endregion

        #region Method

        private void Init()
        {
            Header = AOTResource.PLUGIN_COMMUNICATION_NAME;

            Data = ConfigurationData.Deserialize();
        }

        /// <summary>
        /// Data must be non-null here, since Serialize is called on it directly; only
        /// ThreadReadDelay is copied into CurrentConfiguration, and the other fields are only
        /// serialized.
        /// </summary>
        public void Save()
        {
            Data.Serialize();

            ConfigurationData.CurrentConfiguration.ThreadReadDelay = Data.ThreadReadDelay;
        }

        #endregion
    }
}
