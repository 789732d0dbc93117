// Replacement of MonoGame.Extended written for this project: an orthogonal tile map with its
// layers, tilesets and properties.
using System.Collections.Generic;

namespace MonoGame.Extended.Tiled
{
    public class TiledMap
    {
        private readonly List<TiledMapTileLayer> _tileLayers = new List<TiledMapTileLayer>();
        private readonly List<TiledMapObjectLayer> _objectLayers = new List<TiledMapObjectLayer>();
        private readonly List<TiledMapTileset> _tilesets = new List<TiledMapTileset>();
        private readonly Dictionary<TiledMapTileset, int> _firstGlobalIdentifiers = new Dictionary<TiledMapTileset, int>();

        /// <summary>
        /// An empty map of width x height tiles, each tileWidth x tileHeight pixels.
        /// </summary>
        public TiledMap(string name, int width, int height, int tileWidth, int tileHeight)
        {
            Name = name;
            Width = width;
            Height = height;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
        }

        public string Name { get; }
        public int Width { get; }
        public int Height { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public int WidthInPixels => Width * TileWidth;
        public int HeightInPixels => Height * TileHeight;
        public TiledMapProperties Properties { get; } = new TiledMapProperties();

        /// <summary>The tile layers, in document order.</summary>
        public IReadOnlyList<TiledMapTileLayer> TileLayers => _tileLayers;
        public IReadOnlyList<TiledMapObjectLayer> ObjectLayers => _objectLayers;
        public IReadOnlyList<TiledMapTileset> Tilesets => _tilesets;

        public void AddLayer(TiledMapLayer layer)
        {
            if (layer is TiledMapTileLayer tileLayer)
                _tileLayers.Add(tileLayer);
            else if (layer is TiledMapObjectLayer objectLayer)
                _objectLayers.Add(objectLayer);
        }

        /// <summary>
        /// Adds a tileset whose local tile id 0 has the given global id in the layers.
        /// </summary>
        public void AddTileset(TiledMapTileset tileset, int firstGlobalIdentifier)
        {
            _tilesets.Add(tileset);
            _firstGlobalIdentifiers[tileset] = firstGlobalIdentifier;
        }

        public int GetTilesetFirstGlobalIdentifier(TiledMapTileset tileset)
        {
            return _firstGlobalIdentifiers[tileset];
        }

        /// <summary>
        /// The tileset holding the tile with that global id, or null when none does.
        /// </summary>
        public TiledMapTileset GetTilesetByTileGlobalIdentifier(int tileIdentifier)
        {
            foreach (var tileset in _tilesets)
            {
                var first = _firstGlobalIdentifiers[tileset];
                if (tileIdentifier >= first && tileIdentifier < first + tileset.TileCount)
                    return tileset;
            }
            return null;
        }

        public int GetGlobalIdentifierByLocalIdentifier(int tilesetIndex, int localIdentifier)
        {
            return _firstGlobalIdentifiers[_tilesets[tilesetIndex]] + localIdentifier;
        }
    }
}
