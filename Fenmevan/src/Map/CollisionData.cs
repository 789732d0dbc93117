using Microsoft.Xna.Framework;
using MonoGame.Extended.Tiled;

namespace Fenmevan.Map
{
    /// <summary>
    /// What one map tile does to movement: its CollisionFlag bits, and for tiles from object
    /// layers (warps, safe zones) the object's name, type and properties.
    /// </summary>
    public class CollisionData
    {
        public int Id { get; set; }
        public short Flag { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public TiledMapProperties Properties { get; set; }

        /// <summary>
        /// The tile's place in the map, in tiles.
        /// </summary>
        public Point Position { get; set; }

        public CollisionData(int id, short flag)
        {
            Id = id;
            Flag = flag;
        }

        public CollisionData(int id, short flag, string name, string type, TiledMapProperties properties)
            : this(id, flag)
        {
            Name = name;
            Type = type;
            Properties = properties;
        }
    }
}
