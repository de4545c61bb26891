// Silverlight namespaces that the project's files name in usings but take nothing from. A namespace
// with no type is not seen by another assembly, so each holds one empty internal class.
namespace System.Windows.Controls
{
    internal static class NamespaceMarker
    {
    }
}

namespace System.Windows.Ink
{
    internal static class NamespaceMarker
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal static class NamespaceMarker
    {
    }
}

namespace System.Windows.Resources
{
    internal static class NamespaceMarker
    {
    }
}
