// Stand-in for the vendor assemblies' XAML namespace mappings and the namespaces the project imports without using members.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]
[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://infragistics.com/Editors", "Infragistics.Windows.Editors")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Charts")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Editors")]

namespace Infragistics.Collections { internal static class NamespaceMarker { } }
namespace Infragistics.Controls.Grids { internal static class NamespaceMarker { } }
namespace Infragistics.Controls.Interactions { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Helpers { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Selection { internal static class NamespaceMarker { } }
