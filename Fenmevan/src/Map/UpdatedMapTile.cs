/*
 * Result of a tile swap: the tile as it was before the change, plus the new global id.
 */
using MonoGame.Extended.Tiled;

namespace Fenmevan.Map
{
    public class UpdatedMapTile
    {
        public UpdatedMapTile(TiledMapTile tile, short newId)
        {
            Tile = tile;
            NewId = newId;
        }

        public TiledMapTile Tile { get; set; }

        public short NewId { get; set; }
    }
}
