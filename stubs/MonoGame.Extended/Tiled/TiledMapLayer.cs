// Replacement of MonoGame.Extended written for this project: the layers of a tile map.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Tiled
{
    public abstract class TiledMapLayer
    {
        protected TiledMapLayer(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool IsVisible { get; set; } = true;
        public float Opacity { get; set; } = 1f;
        public Vector2 Offset { get; set; }
    }

    public class TiledMapTileLayer : TiledMapLayer
    {
        /// <summary>
        /// A layer of width x height empty tiles (global id 0).
        /// </summary>
        public TiledMapTileLayer(string name, int width, int height)
            : base(name)
        {
            Width = width;
            Height = height;
            Tiles = new TiledMapTile[width * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    Tiles[x + y * width] = new TiledMapTile(0, (ushort)x, (ushort)y);
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>The tiles, row by row.</summary>
        public TiledMapTile[] Tiles { get; }

        /// <summary>Counts the changes made with SetTile, so a renderer knows to rebuild.</summary>
        internal int Version { get; private set; }

        /// <summary>
        /// The tile at (x, y), empty ones included; false and null outside the layer.
        /// </summary>
        public bool TryGetTile(ushort x, ushort y, out TiledMapTile? tile)
        {
            if (x >= Width || y >= Height)
            {
                tile = null;
                return false;
            }
            tile = Tiles[x + y * Width];
            return true;
        }

        public void SetTile(ushort x, ushort y, uint globalIdentifier)
        {
            Tiles[x + y * Width] = new TiledMapTile(globalIdentifier, x, y);
            Version++;
        }
    }

    public class TiledMapObjectLayer : TiledMapLayer
    {
        public TiledMapObjectLayer(string name, IEnumerable<TiledMapObject> objects)
            : base(name)
        {
            Objects = new List<TiledMapObject>(objects);
        }

        public List<TiledMapObject> Objects { get; }
    }
}
