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
    }
}
