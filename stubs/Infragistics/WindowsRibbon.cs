// Stand-in for the Microsoft.Windows.Controls.Ribbon library: its ribbon buttons, taken from .NET's System.Windows.Controls.Ribbon.
namespace Microsoft.Windows.Controls.Ribbon
{
    public class RibbonToggleButton : System.Windows.Controls.Ribbon.RibbonToggleButton
    {
    }

    public class RibbonButton : System.Windows.Controls.Ribbon.RibbonButton
    {
    }
}

namespace System.Windows.Ribbon
{
    internal static class NamespaceMarker
    {
    }
}
