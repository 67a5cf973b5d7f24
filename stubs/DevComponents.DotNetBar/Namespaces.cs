// Part of a stand-in for the DotNetBar library, written from this project's use of it.
// Two files import these namespaces but use nothing from them; an internal marker type makes each namespace exist.
namespace DevComponents.DotNetBar.SuperGrid
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevComponents.Editors
{
    internal static class NamespaceMarker
    {
    }
}
