// Replacement of MonoGame.Extended written for this project: the custom properties of a map,
// layer, tile or object, by name.
using System.Collections.Generic;

namespace MonoGame.Extended.Tiled
{
    public class TiledMapProperties : Dictionary<string, string>
    {
    }
}
