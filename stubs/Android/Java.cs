// Stand-in for the Java side of the Android bindings: Java.Lang.Object, the base of every Android
// object the launcher holds, and the Java.Interop namespace it imports.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Java.Interop
{
    // The launcher imports this namespace but takes nothing from it; a namespace exists for an
    // importer only when it holds a type.
    internal static class NamespaceMarker { }
}
