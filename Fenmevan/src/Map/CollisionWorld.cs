using Microsoft.Xna.Framework;

namespace Fenmevan.Map
{
    /// <summary>
    /// The collision data of every tile of the current map, looked up by world position.
    /// </summary>
    public class CollisionWorld
    {
        private CollisionData[] _tiles = new CollisionData[0];
        private int _width;
        private int _height;
        private int _cellWidth = 1;
        private int _cellHeight = 1;

        /// <summary>
        /// tiles is in row-major order, width by height cells of cellWidth by cellHeight pixels.
        /// </summary>
        public void CreateGrid(CollisionData[] tiles, int width, int height, int cellWidth, int cellHeight)
        {
            _tiles = tiles;
            _width = width;
            _height = height;
            _cellWidth = cellWidth;
            _cellHeight = cellHeight;
        }

        /// <summary>
        /// The tile under position; outside the map a tile with no flags.
        /// </summary>
        public CollisionData GetTileData(Vector2 position)
        {
            return GetTile(position) ?? new CollisionData(0, 0);
        }

        /// <summary>
        /// The tile a body moving to position collides with; outside the map it is blocked, so
        /// nothing walks off the edge.
        /// </summary>
        public CollisionData Collision(Vector2 position)
        {
            return GetTile(position) ?? new CollisionData(0, (short)CollisionFlag.Blocked);
        }

        private CollisionData GetTile(Vector2 position)
        {
            if (position.X < 0 || position.Y < 0)
                return null;
            var x = (int)position.X / _cellWidth;
            var y = (int)position.Y / _cellHeight;
            if (x >= _width || y >= _height)
                return null;
            return _tiles[x + y * _width];
        }
    }
}
