/*
 * Hosts the settings page for this library: it loads a ConfigurationData object when constructed,
 * lets the user change the canvas adorner color through a WBrushPicker dialog, and writes the data
 * back only when Save is called. The header text comes from a localized resource string.
 */
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;

namespace IS.Controls
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : UserControl, IConfiguration
    {
        public Configuration()
        {
            InitializeComponent();
            // Init runs after InitializeComponent, so any XAML bindings to Header or Data receive
            // the loaded values through normal property change notification.
            Init();
        }

        #region DependencyProperty
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(Configuration), new UIPropertyMetadata(null));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(ConfigurationData), typeof(Configuration), new UIPropertyMetadata(null));
        public ConfigurationData Data
        {
            get { return (ConfigurationData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        #endregion

        private void Init()
        {
            Header = AOTResource.CONTROLS_DLL_NAME;

            // The control keeps this deserialized instance and edits it in place; the picker
            // result is assigned to it directly.
            Data = ConfigurationData.Deserialize();
        }

        public void Save()
        {
            // Persists the in-memory Data, including any color picked since loading; picker
            // changes stay in memory until this runs.
            Data.Serialize();
        }


        private void btnCanvasAdornerColor_Click(object sender, RoutedEventArgs e)
        {
            // No images path is passed, so image brushes picked here are not copied anywhere; only
            // solid colors are accepted below anyway.
            var win = new WBrushPicker();
            win.SetBrush(Data.CanvasAdornerColor);
            win.ShowDialog();
            // Cancel and the window's close button both leave IsCancelled true, and gradient or
            // image brushes fail the type test, so in those cases the stored color is left
            // unchanged.
            if (!win.IsCancelled && win.SelectedBrush is System.Windows.Media.SolidColorBrush)
            {
                Data.CanvasAdornerColor = win.SelectedBrush as System.Windows.Media.SolidColorBrush;
            }
        }
    }
}
