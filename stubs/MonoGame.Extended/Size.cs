// Replacement of MonoGame.Extended written for this project: the integer and float size structs.
namespace MonoGame.Extended
{
    /// <summary>
    /// A width and height in whole pixels. The Gui reads an empty size (0, 0) as "size to content".
    /// </summary>
    public struct Size
    {
        public int Width;
        public int Height;

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public bool IsEmpty => Width == 0 && Height == 0;

        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object obj) => obj is Size s && s == this;
        public override int GetHashCode() => Width * 397 ^ Height;
    }

    /// <summary>
    /// A width and height in fractional pixels: measured text, region and object sizes.
    /// </summary>
    public struct Size2
    {
        public static readonly Size2 Empty = new Size2();

        public float Width;
        public float Height;

        public Size2(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public bool IsEmpty => Width == 0 && Height == 0;
    }
}
