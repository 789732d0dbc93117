// Replacement of MonoGame.Extended written for this project: a tileset image cut into tiles,
// with the tiles that carry properties, shapes or an animation.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended.Tiled
{
    public class TiledMapTileset
    {
        public TiledMapTileset(Texture2D texture, int tileWidth, int tileHeight, int tileCount, int spacing, int margin, int columns)
        {
            Texture = texture;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            TileCount = tileCount;
            Spacing = spacing;
            Margin = margin;
            Columns = columns;
        }

        public Texture2D Texture { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public int TileCount { get; }
        public int Spacing { get; }
        public int Margin { get; }
        public int Columns { get; }
        public List<TiledMapTilesetTile> Tiles { get; } = new List<TiledMapTilesetTile>();

        /// <summary>
        /// Where the tile with that local id lies in the texture.
        /// </summary>
        public Rectangle GetTileRegion(int localTileIdentifier)
        {
            var x = Margin + localTileIdentifier % Columns * (TileWidth + Spacing);
            var y = Margin + localTileIdentifier / Columns * (TileHeight + Spacing);
            return new Rectangle(x, y, TileWidth, TileHeight);
        }
    }

    public class TiledMapTilesetTile
    {
        public TiledMapTilesetTile(int localTileIdentifier)
        {
            LocalTileIdentifier = localTileIdentifier;
        }

        public int LocalTileIdentifier { get; }
        public TiledMapProperties Properties { get; } = new TiledMapProperties();
        public List<TiledMapObject> Objects { get; } = new List<TiledMapObject>();

        /// <summary>The local ids of its animation's frames, in order (none when it is not animated).</summary>
        public List<int> AnimationFrames { get; } = new List<int>();
    }
}
