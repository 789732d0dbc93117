// Replacement of MonoGame.Extended written for this project: maps a virtual resolution onto the screen.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended.ViewportAdapters
{
    public abstract class ViewportAdapter
    {
        protected ViewportAdapter(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; }
        public abstract int VirtualWidth { get; }
        public abstract int VirtualHeight { get; }

        /// <summary>The matrix that takes virtual coordinates to pixels on the screen.</summary>
        public abstract Matrix GetScaleMatrix();

        /// <summary>
        /// Turns a point on the screen (a mouse or touch position) into virtual coordinates.
        /// </summary>
        public Point PointToScreen(Point point)
        {
            return Vector2.Transform(point.ToVector2(), Matrix.Invert(GetScaleMatrix())).ToPoint();
        }
    }
}
