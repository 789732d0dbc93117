// Replacement of MonoGame.Extended written for this project. The game imports these namespaces
// but takes nothing from them; a namespace exists for an importer only when it holds a type.
namespace MonoGame.Extended.Gui.ControlsEngine
{
    internal static class NamespaceMarker { }
}

namespace MonoGame.Extended.Gui.Renderers
{
    internal static class NamespaceMarker { }
}

namespace MonoGame.Extended.Gui.Serialization
{
    internal static class NamespaceMarker { }
}
