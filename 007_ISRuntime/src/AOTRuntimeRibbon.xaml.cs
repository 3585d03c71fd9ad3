/*
 * Contextual ribbon tab group for runtime screens; its constructor loads the XAML content.
 */
using Infragistics.Windows.Ribbon;

namespace IS.Runtime
{
    public partial class AOTRuntimeRibbon : ContextualTabGroup
    {
        public AOTRuntimeRibbon()
        {
            InitializeComponent();
        }
    }
}
