// Replacement of MonoGame.Extended written for this project: keeps the virtual resolution's aspect
// ratio, scaling it as large as the back buffer allows and centring it between bars.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended.ViewportAdapters
{
    public class BoxingViewportAdapter : ViewportAdapter
    {
        /// <summary>
        /// The adapter reads the back buffer size whenever it is asked, so it follows resizes
        /// without listening to the window, and leaves the device's viewport alone.
        /// </summary>
        public BoxingViewportAdapter(GameWindow window, GraphicsDevice graphicsDevice, int virtualWidth, int virtualHeight)
            : base(graphicsDevice)
        {
            VirtualWidth = virtualWidth;
            VirtualHeight = virtualHeight;
        }

        public override int VirtualWidth { get; }
        public override int VirtualHeight { get; }

        /// <summary>
        /// Scales the virtual resolution evenly to fit the back buffer and moves it to the
        /// middle, leaving bars on the two sides that are too long.
        /// </summary>
        public override Matrix GetScaleMatrix()
        {
            var parameters = GraphicsDevice.PresentationParameters;
            var scale = Math.Min(parameters.BackBufferWidth / (float)VirtualWidth, parameters.BackBufferHeight / (float)VirtualHeight);
            var left = (int)((parameters.BackBufferWidth - VirtualWidth * scale) / 2);
            var top = (int)((parameters.BackBufferHeight - VirtualHeight * scale) / 2);
            return Matrix.CreateScale(scale, scale, 1) * Matrix.CreateTranslation(left, top, 0);
        }
    }
}
