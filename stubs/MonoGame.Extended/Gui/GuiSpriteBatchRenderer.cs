// Replacement of MonoGame.Extended written for this project: draws the Gui with a SpriteBatch of
// its own, in Deferred mode, scaled by the transform the game hands in (read at each Begin).
// Clipping cuts what is drawn to the clip rectangle rather than using the scissor test, so the
// batch is never flushed in the middle: the game's own sprite batches drawn while this one is
// open (the world under the main screen) stay beneath the Gui.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui
{
    public class GuiSpriteBatchRenderer : IGuiRenderer
    {
        private readonly GraphicsDevice _graphicsDevice;
        private readonly Func<Matrix> _getTransformMatrix;
        private SpriteBatch _spriteBatch;
        private Texture2D _pixel;

        public GuiSpriteBatchRenderer(GraphicsDevice graphicsDevice, Func<Matrix> getTransformMatrix)
        {
            _graphicsDevice = graphicsDevice;
            _getTransformMatrix = getTransformMatrix;
            BlendState = BlendState.AlphaBlend;
            SamplerState = SamplerState.PointClamp;
            DepthStencilState = DepthStencilState.None;
        }

        public BlendState BlendState { get; set; }
        public SamplerState SamplerState { get; set; }
        public DepthStencilState DepthStencilState { get; set; }

        /// <summary>
        /// The batch and its white pixel are made on first use, on the thread that draws.
        /// </summary>
        public void Begin()
        {
            if (_spriteBatch == null)
            {
                _spriteBatch = new SpriteBatch(_graphicsDevice);
                _pixel = new Texture2D(_graphicsDevice, 1, 1);
                _pixel.SetData(new[] { Color.White });
            }
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState, SamplerState, DepthStencilState, RasterizerState.CullNone, null,
                _getTransformMatrix());
        }

        public void End()
        {
            _spriteBatch.End();
        }

        /// <summary>
        /// A layered region (a hero's frame) is drawn layer by layer, the first at the bottom as in
        /// the world's depth-sorted drawing, each with its own tint.
        /// </summary>
        public void DrawRegion(TextureRegion2D textureRegion, Rectangle rectangle, Color color, Rectangle? clippingRectangle = null)
        {
            if (textureRegion is TexturePackerRegion2D layered)
            {
                for (var i = 0; i < layered.Regions2D.Length; i++)
                    if (layered.Regions2D[i] != null)
                        DrawRegion(layered.Regions2D[i], rectangle, Multiply(color, layered.RegionColors[i]), clippingRectangle);
                return;
            }
            _spriteBatch.Draw(textureRegion, rectangle, color, clippingRectangle);
        }

        public void DrawRegion(Texture2D texture, Rectangle sourceRectangle, Rectangle destinationRectangle, Color color)
        {
            _spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color);
        }

        public void DrawText(BitmapFont font, string text, Vector2 position, Color color, Rectangle? clippingRectangle = null)
        {
            _spriteBatch.DrawString(font, text, position, color, clippingRectangle);
        }

        public void DrawText(BitmapFont font, string text, Vector2 position, Color color, Vector2 scale, Rectangle? clippingRectangle = null)
        {
            _spriteBatch.DrawString(font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0, clippingRectangle);
        }

        public void DrawRectangle(Rectangle rectangle, Color color, float thickness = 1f, Rectangle? clippingRectangle = null)
        {
            var t = Math.Max(1, (int)thickness);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, t), color, clippingRectangle);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Bottom - t, rectangle.Width, t), color, clippingRectangle);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Y + t, t, rectangle.Height - 2 * t), color, clippingRectangle);
            FillRectangle(new Rectangle(rectangle.Right - t, rectangle.Y + t, t, rectangle.Height - 2 * t), color, clippingRectangle);
        }

        public void FillRectangle(Rectangle rectangle, Color color, Rectangle? clippingRectangle = null)
        {
            if (clippingRectangle.HasValue)
                rectangle = Rectangle.Intersect(rectangle, clippingRectangle.Value);
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
                return;
            _spriteBatch.Draw(_pixel, rectangle, color);
        }

        /// <summary>
        /// Each segment is the white pixel stretched to the segment's length and turned along it.
        /// </summary>
        public void DrawLine(Vector2 offset, Vector2[] points, Color color, float thickness, float layerDepth)
        {
            for (var i = 1; i < points.Length; i++)
            {
                var start = points[i - 1] + offset;
                var segment = points[i] + offset - start;
                var angle = (float)Math.Atan2(segment.Y, segment.X);
                _spriteBatch.Draw(_pixel, start, null, color, angle, new Vector2(0, 0.5f), new Vector2(segment.Length(), thickness),
                    SpriteEffects.None, layerDepth);
            }
        }

        private static Color Multiply(Color a, Color b)
        {
            return new Color(a.R * b.R / 255, a.G * b.G / 255, a.B * b.B / 255, a.A * b.A / 255);
        }
    }
}
