using System.Windows;
using Infragistics.Windows.Ribbon;

// ReSharper disable once CheckNamespace
namespace IS.OpcServer
{
    /// <summary>
    /// Interaction logic for AOTOpcServerRibbon.xaml
    /// </summary>
    public partial class AOTOpcServerRibbon 
    {
        /// <summary>
        /// The XAML root is a ContextualTabGroup holding one RibbonTabItem, so this class is what
        /// the add-in registers with the ribbon.
        /// </summary>
        public AOTOpcServerRibbon()
        {
            InitializeComponent();
        }
    }
}
