/*
 * Builds a collision grid with one entry per tile from a Tiled map, and answers collision queries
 * by pixel position. LoadMap resets the map type, fills one CollisionData per tile cell and hands
 * the array to a CollisionWorld grid, and GetCollision(Vector2) later asks that world for results.
 * Cells start open. Tile layers then flag cells from named objects attached to tileset tiles,
 * object-layer rectangles add, replace or clear flags on the cells they cover, and finally a map
 * property may change MapType. Every pass writes into the same array, so each one builds on the
 * flags left by the passes before it.
 */
using Fenmevan.Utils;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Collisions;
using MonoGame.Extended.Tiled;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Map
{
    public class CollisionGrid
    {
        /// <summary>
        /// Null until LoadMap runs, and GetCollision(Vector2) needs it set.
        /// </summary>
        public CollisionWorld CollisionWorld { get; private set; }

        /// <summary>
        /// Set back to normal on each LoadMap and overwritten only when the map has a mapType
        /// property.
        /// </summary>
        public MapType MapType { get; set; }

        public void LoadMap(MapRenderer map)
        {
            MapType = MapType.normal;
            CollisionWorld = new CollisionWorld();
            // Cell size in pixels is the map's pixel size divided by its tile count, e.g. 800 px
            // over 40 tiles gives 20.
            CollisionWorld.CreateGrid(CreateCollisionData(map), map.Map.Width, map.Map.Height,
                map.Map.WidthInPixels / map.Map.Width, map.Map.HeightInPixels / map.Map.Height);
        }

        private CollisionData[] CreateCollisionData(MapRenderer map)
        {
            int tileCount = map.Map.Width * map.Map.Height;
            CollisionData[] tiles = new CollisionData[tileCount];
            for (int i = 0; i < tileCount; i++)
                tiles[i] = new CollisionData(0, 0);
            // Order matters: object layers OR into or clear the flags that tile layers set, so an
            // "open" object can only unblock a cell after the tile pass has blocked it.
            LoadMapLayers(map.Map, tiles);
            LoadMapObjects(map.Map, tiles);
            LoadMapProperties(map.Map);
            return tiles;
        }

        private CollisionData[] LoadMapLayers(TiledMap map, CollisionData[] tiles)
        {
            // Maps each global tile id to the named object attached to that tile in its tileset.
            Dictionary<int, TiledMapObject> tilesObj = GetCollisionObjectTiles(map);
            int tileCount = map.Width * map.Height;
            int counter = 0;
            foreach (TiledMapTileLayer layer in map.TileLayers)
            {
                for (int i = 0; i < tileCount; i++)
                {
                    TiledMapTile tile = layer.Tiles[i];
                    TiledMapObject tileType;
                    tilesObj.TryGetValue(tile.GlobalIdentifier, out tileType);
                    // Layers are read in order, and a cell blocked by an earlier layer is never
                    // changed by a later one.
                    if (tiles[i].Flag == (short)CollisionFlag.Blocked)
                        continue;
                    if (tileType != null)
                    {
                        // The stored id is the tile's global id minus one.
                        var collision = GetCollision(tile.GlobalIdentifier - 1, tileType);
                        // A named object whose name GetCollision does not know leaves the cell as
                        // it is.
                        if (collision == null)
                            continue;
                        // Non-blocking flags from this layer and earlier layers combine, e.g.
                        // Water0 below and Door above give Water0|Door. A Blocked result replaces
                        // the earlier flags outright.
                        if (collision.Flag != (short)CollisionFlag.Blocked)
                            collision.Flag |= tiles[i].Flag;
                        tiles[i] = collision;
                        tiles[i].Position = new Point((int)tile.X, (int)tile.Y);
                    }
                }
                counter++;
            }
            return tiles.ToArray();
        }

        /// <summary>
        /// Maps a tile object's name to a new CollisionData with the matching flag and the given
        /// id. The match is case-sensitive, and any other name gives null.
        /// </summary>
        public CollisionData GetCollision(int globalId, TiledMapObject tileObj)
        {
            switch (tileObj.Name)
            {
                case "Solid":
                    return new CollisionData(globalId, (short)CollisionFlag.Blocked);

                case "water0":
                    return new CollisionData(globalId, (short)CollisionFlag.Water0);

                case "water1":
                    return new CollisionData(globalId, (short)CollisionFlag.Water1);

                case "water2":
                    return new CollisionData(globalId, (short)CollisionFlag.Water2);

                case "water3":
                    return new CollisionData(globalId, (short)CollisionFlag.Water3);

                case "Door":
                    return new CollisionData(globalId, (short)CollisionFlag.Door);

                case "Track":
                    return new CollisionData(globalId, (short)CollisionFlag.Track);

                default:
                    return null;
            }
        }

        private Dictionary<int, TiledMapObject> GetCollisionObjectTiles(TiledMap map)
        {
            Dictionary<int, TiledMapObject> tilesObj = new Dictionary<int, TiledMapObject>();
            //load all tiled objects from tilesets
            foreach (TiledMapTileset ts in map.Tilesets)
            {
                foreach (TiledMapTilesetTile x in ts.Tiles)
                {
                    if (x.Objects.Count > 0 || x.Properties.Count > 0)
                    {
                        foreach (TiledMapObject tileObj in x.Objects)
                        {
                            if (!string.IsNullOrEmpty(tileObj.Name))
                                tilesObj[x.LocalTileIdentifier + map.GetTilesetFirstGlobalIdentifier(ts)] = tileObj;
                        }
                    }
                }
            }
            return tilesObj;
        }

        private CollisionData[] LoadMapObjects(TiledMap map, CollisionData[] tiles)
        {
            //load all tiles place on tiled object layers
            int tileHeight = map.TileHeight;
            int tileCount = map.TileLayers.Count - 1;
            foreach (TiledMapObjectLayer layer in map.ObjectLayers)
            {
                foreach (TiledMapObject x in layer.Objects)
                {
                    // Both axes are divided by the tile height, so tiles are taken as square. A
                    // 40x20 object at (60,20) with 20-px tiles covers cells (3,1) and (4,1), which
                    // are indexes 3+W and 4+W for map width W.
                    var objTileWidth = x.Size.Width / tileHeight;
                    var objTileHeight = x.Size.Height / tileHeight;
                    for (int i = 0; i < objTileWidth; i++)
                    {
                        for (int j = 0; j < objTileHeight; j++)
                        {
                            int x0 = (int)(x.Position.X / tileHeight + i);
                            int y0 = (int)(x.Position.Y / tileHeight + j);
                            int tilePos = x0 + map.Width * y0;

                            // The layer name picks the effect: warp and safe add flags and attach
                            // the object's name, type and properties, object can unblock a cell,
                            // and any other layer only reacts to objects named safe. A new
                            // CollisionData keeps only the old cell's flags and gets id 0.
                            switch (layer.Name)
                            {
                                case ("warp"):
                                    // An inner warp drops every earlier flag on the cell,
                                    // including Blocked. Any other warp adds Warp to the flags
                                    // already there.
                                    if (x.Type == "inner")
                                        tiles[tilePos] = new CollisionData(0, (short)CollisionFlag.Warp, x.Name, x.Type, x.Properties);
                                    else
                                        tiles[tilePos] = new CollisionData(0, (short)(tiles[tilePos].Flag | (short)CollisionFlag.Warp), x.Name, x.Type, x.Properties);
                                    break;

                                case ("safe"):
                                    tiles[tilePos] = new CollisionData(0, (short)(tiles[tilePos].Flag | (short)CollisionFlag.Safe), x.Name, x.Type, x.Properties);
                                    break;

                                case ("object"):
                                    if (x.Name == "open")
                                        tiles[tilePos].Flag &= ~(short)CollisionFlag.Blocked;
                                    break;

                                default:
                                    switch (x.Name)
                                    {
                                        case ("safe"):
                                            // On other layers, an object named safe marks its
                                            // cells NoCamp, not Safe.
                                            tiles[tilePos] = new CollisionData(0, (short)(tiles[tilePos].Flag | (short)CollisionFlag.NoCamp), x.Name, x.Type, x.Properties);
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            return tiles;
        }

        private void LoadMapProperties(TiledMap map)
        {
            var tileHeight = map.TileHeight;
            // A missing property yields the default pair with a null Key, which leaves MapType as
            // LoadMap set it.
            KeyValuePair<string, string> type = map.Properties.Where(o => o.Key == "mapType").SingleOrDefault();
            if (type.Key != null)
                MapType = (MapType)System.Enum.Parse(typeof(MapType), type.Value);
        }

        public CollisionData GetCollision(Vector2 postition)
        {
            // Delegates to the grid built by LoadMap, which must have run first.
            return CollisionWorld.Collision(postition);
        }
    }
}
