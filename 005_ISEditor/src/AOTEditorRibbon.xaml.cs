using System.Linq;
using System.Windows;
using AspenTech.Visualisation.CommonShell;
using Infragistics.Windows.Ribbon;

namespace IS.Editor
{
    /// <summary>
    /// User's interactive logic for ribbon XAML file, AOTEditorRibbon.xaml
    /// </summary>
    public partial class AOTEditorRibbon : ContextualTabGroup
    {
        /// <summary>
        /// Construnctor
        /// </summary>
        public AOTEditorRibbon()
        {
            // Builds the contextual tab group with its palette and property toggle buttons.
            InitializeComponent();
        }

        /// <summary>
        /// Runs the active editor plug-in's menu entry whose HeaderID or ToolTipID the button's Tag
        /// names; the button's DataContext is the shell window, as the entry's handler expects.
        /// </summary>
        private void PlugInMenu_Click(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            var screen = (button.DataContext as CommonShellWindow)?.ActiveScreen as AOTEditScreen;
            var entry = screen?.Plugin?.MenuItems?.GetMenus().FirstOrDefault(m => m.HeaderID == (string)button.Tag || m.ToolTipID == (string)button.Tag);
            entry?.Click?.Invoke(sender, e);
        }
    }
}
