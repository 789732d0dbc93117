using Fenmevan.Utils.Const;

namespace Fenmevan.Map
{
    /// <summary>
    /// The names CollisionGrid gives the TileTypes bits it sets; the values must stay those of
    /// TileTypes, because readers cast CollisionData.Flag to TileTypes.
    /// </summary>
    public enum CollisionFlag : short
    {
        Blocked = (short)TileTypes.Solid,
        Water0 = (short)TileTypes.WaterShallow,
        Water1 = (short)TileTypes.WaterMedium,
        Water2 = (short)TileTypes.WaterDeep,
        Water3 = (short)TileTypes.WaterCovered,
        Warp = (short)TileTypes.Warp,
        Safe = (short)TileTypes.Safe,
        Door = (short)TileTypes.Door,
        Track = (short)TileTypes.Track,
        /// <summary>
        /// A safe-named object outside the "safe" layer. TileTypes has no such bit, so it takes
        /// the next free one, which no TileTypes reader tests.
        /// </summary>
        NoCamp = 8192
    }
}
