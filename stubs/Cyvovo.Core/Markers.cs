// Namespaces of the maker's framework that the project imports and uses nothing from.
namespace Cyvovo.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
