// Replacement of MonoGame.Extended written for this project: one cell of a tile layer.
namespace MonoGame.Extended.Tiled
{
    public struct TiledMapTile
    {
        private const uint FlipFlags = 0xE0000000;

        /// <summary>
        /// The tile at (x, y) showing the tile with that global id (0 = empty); the flip bits a
        /// map file may set in the id are kept apart.
        /// </summary>
        public TiledMapTile(uint globalTileIdentifierWithFlags, ushort x, ushort y)
        {
            GlobalTileIdentifierWithFlags = globalTileIdentifierWithFlags;
            X = x;
            Y = y;
        }

        public uint GlobalTileIdentifierWithFlags { get; }
        public int GlobalIdentifier => (int)(GlobalTileIdentifierWithFlags & ~FlipFlags);
        public bool IsBlank => GlobalIdentifier == 0;
        public ushort X { get; }
        public ushort Y { get; }
    }
}
