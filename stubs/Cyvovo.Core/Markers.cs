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

namespace Cyvovo.Core.Model.Queries
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.ToolWindows
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Navigation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Images
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Base
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.Analytics
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.Utilities.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.UserControls.DialogTools
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.UserControls.Controls
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Parameters
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Forms
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.Events
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.UI.EditActions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.SQLiteIndexedSets
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.Parameters
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.Commands
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cyvovo.Core.Appearance
{
    internal static class NamespaceMarker
    {
    }
}
