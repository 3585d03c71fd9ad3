/*
 * Configuration is the code-behind of a XAML control that implements IConfiguration. It exposes
 * Header and Data as dependency properties, sets Header to a localized resource string when it is
 * built, and on Save asks Data to serialize itself.
 */
using System.Windows;
using Infragistics.Windows.Controls;
using IS.Core;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Editor {
    public partial class Configuration : IS.Core.IConfiguration {
        #region Dependency Properties

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(Configuration), new UIPropertyMetadata(null));

        /// <summary>
        /// Changes to Data go through the static OnDataChanged callback to the instance method
        /// OnDataChange. Its body is empty, so assigning Data has no further effect here.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(ConfigurationData), typeof(Configuration), new FrameworkPropertyMetadata(null, OnDataChanged));

        #endregion // Dependency Properties

        #region Constructors

        public Configuration() {
            InitializeComponent();
            // Header's metadata default is null, and Init replaces it with the resource text after
            // InitializeComponent has loaded the XAML content.
            Init();
        }

        #endregion // Constructors

        #region Public Properties

        public string Header {
            get { return (string)GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); }
        }

        public ConfigurationData Data {
            get { return (ConfigurationData)GetValue(DataProperty); } set { SetValue(DataProperty, value); }
        }

        #endregion // Public Properties

        #region Dependency Methods

        static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((Configuration)d).OnDataChange(e);
        }

        public void OnDataChange(DependencyPropertyChangedEventArgs e) {
        }

        #endregion // Dependency Methods

        #region Private Methods

        private void Init() {
            Header = AOTResource.PLUGIN_EDITOR_NAME;
        }

        #endregion // Private Methods

        #region IConfiguration

        /// <summary>
        /// Data must be set before Save is called; if Data is null, the call to Serialize throws
        /// NullReferenceException.
        /// </summary>
        public void Save() {
            Data.Serialize();
        }

        #endregion // IConfiguration
    }
}
