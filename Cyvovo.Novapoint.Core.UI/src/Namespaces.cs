// Namespaces of the program's UI that the explorer imports and uses nothing from.

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Ribbon
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Forms
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Novapoint.Core.UI.PropertyPresentation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Novapoint.Core.UI.Models
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Novapoint.Core.UI.FormsUtils
{
    internal static class NamespaceMarker
    {
    }
}
