using Microsoft.Xna.Framework;

namespace Fenmevan.WorldContent
{
    /// <summary>
    /// A whole-number map position (tiles, or pixels before CP_MOVE_PC divides them) with its Z
    /// layer, as it travels in packets.
    /// </summary>
    public class Position
    {
        public static Position Zero => new Position(0, 0);

        public int X { get; set; }
        public int Y { get; set; }
        public byte Z { get; set; }

        public Position(int x, int y, byte z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector2 ToVector2D()
        {
            return new Vector2(X, Y);
        }
    }
}
