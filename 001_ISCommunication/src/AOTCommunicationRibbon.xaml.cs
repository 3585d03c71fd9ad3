/*
 * Code-behind for the communication contextual ribbon tab group; the constructor loads its markup.
 */
using Infragistics.Windows.Ribbon;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for AOTCommunicationRibbon.xaml
    /// </summary>
    public partial class AOTCommunicationRibbon : ContextualTabGroup
    {
        public AOTCommunicationRibbon()
        {
            InitializeComponent();
        }
    }
}
