using Microsoft.Xna.Framework;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent.Temporary
{
    /// <summary>
    /// Builds the map object that SP_ADD_TEMPORARY announces, at pixel position x, y.
    /// </summary>
    public static class TempObjectHandler
    {
        /// <summary>
        /// Null for a type this client draws no object for. The construct hammer is not one of
        /// them: it follows the camera for the local player and comes from SP_CONSTRUCT.
        /// </summary>
        public static IInteresting CreateObject(Game game, int handle, int x, int y, byte level, EntityType type)
        {
            switch (type)
            {
                case EntityType.BearTrap:
                    return new BearTrap(handle, x, y, game);
                case EntityType.Bomb:
                    return new Bomb(handle, x, y, game);
                case EntityType.ChainLightning:
                    return new ChainLightning(handle, x, y, game);
                default:
                    return null;
            }
        }
    }
}
