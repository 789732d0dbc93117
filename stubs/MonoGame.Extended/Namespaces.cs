// Replacement of MonoGame.Extended written for this project. The game imports these namespaces
// but takes nothing from them; a namespace exists for an importer only when it holds a type.
namespace MonoGame.Extended.Collisions
{
    internal static class NamespaceMarker { }
}

namespace MonoGame.Extended.Entities.Components
{
    internal static class NamespaceMarker { }
}
