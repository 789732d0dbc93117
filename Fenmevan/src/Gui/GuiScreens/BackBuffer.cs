using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fenmevan.Gui.GuiScreens
{
    /// <summary>
    /// The render target MainScreen draws the world into, at the virtual resolution. It is shown
    /// scaled into DestinationRectangle: as large as the screen allows, same aspect ratio, centred.
    /// </summary>
    public class BackBuffer : RenderTarget2D
    {
        public Rectangle DestinationRectangle { get; private set; }

        public BackBuffer(Game game, GraphicsDevice graphicsDevice, int width, int height, DepthFormat depthFormat)
            : base(graphicsDevice, width, height, false, SurfaceFormat.Color, depthFormat)
        {
            ResetRender(game, graphicsDevice.PresentationParameters.Bounds);
        }

        /// <summary>
        /// Fits the image into bounds again, for example after the screen size changed.
        /// </summary>
        public void ResetRender(Game game, Rectangle bounds)
        {
            var scale = Math.Min(bounds.Width / (float)Width, bounds.Height / (float)Height);
            var width = (int)(Width * scale);
            var height = (int)(Height * scale);
            DestinationRectangle = new Rectangle(bounds.X + (bounds.Width - width) / 2, bounds.Y + (bounds.Height - height) / 2, width, height);
        }
    }
}
