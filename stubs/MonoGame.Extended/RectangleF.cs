// Replacement of MonoGame.Extended written for this project: a rectangle with float coordinates.
using Microsoft.Xna.Framework;

namespace MonoGame.Extended
{
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public RectangleF(Vector2 position, Size2 size)
            : this(position.X, position.Y, size.Width, size.Height)
        {
        }

        public float Left => X;
        public float Top => Y;
        public float Right => X + Width;
        public float Bottom => Y + Height;

        /// <summary>
        /// True when the point lies inside. The right and bottom edges belong to the next
        /// rectangle, so tile-aligned rectangles never both hold a point.
        /// </summary>
        public bool Intersects(Vector2 point)
        {
            return point.X >= X && point.X < Right && point.Y >= Y && point.Y < Bottom;
        }
    }
}
