// Replacement of MonoGame.Extended written for this project: margins, paddings and clip paddings of the Gui.
namespace MonoGame.Extended
{
    /// <summary>
    /// Four integer edges of a Gui box; Width sums left and right, and an int sets all four.
    /// </summary>
    public struct Thickness
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Thickness(int all)
            : this(all, all, all, all)
        {
        }

        public Thickness(int leftRight, int topBottom)
            : this(leftRight, topBottom, leftRight, topBottom)
        {
        }

        public Thickness(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width => Left + Right;
        public int Height => Top + Bottom;

        public static implicit operator Thickness(int value) => new Thickness(value);

        public static bool operator ==(Thickness a, Thickness b) =>
            a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        public static bool operator !=(Thickness a, Thickness b) => !(a == b);
        public override bool Equals(object obj) => obj is Thickness t && t == this;
        public override int GetHashCode() => ((Left * 397 ^ Top) * 397 ^ Right) * 397 ^ Bottom;
    }
}
