// Replacement of MonoGame.Extended written for this project: an object placed on an object
// layer, or a shape attached to a tileset tile.
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Tiled
{
    public class TiledMapObject
    {
        public TiledMapObject(int identifier, string name, string type, Vector2 position, Size2 size)
        {
            Identifier = identifier;
            Name = name;
            Type = type;
            Position = position;
            Size = size;
        }

        public int Identifier { get; }
        public string Name { get; }
        public string Type { get; }
        public Vector2 Position { get; }
        public Size2 Size { get; }
        public TiledMapProperties Properties { get; } = new TiledMapProperties();
    }
}
