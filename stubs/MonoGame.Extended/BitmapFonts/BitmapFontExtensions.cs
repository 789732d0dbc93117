// Replacement of MonoGame.Extended written for this project: drawing text of a bitmap font with SpriteBatch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.BitmapFonts
{
    public static class BitmapFontExtensions
    {
        public static void DrawString(this SpriteBatch spriteBatch, BitmapFont font, string text, Vector2 position, Color color,
            Rectangle? clippingRectangle = null)
        {
            DrawString(spriteBatch, font, text, position, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0, clippingRectangle);
        }

        public static void DrawString(this SpriteBatch spriteBatch, BitmapFont font, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effect, float layerDepth, Rectangle? clippingRectangle = null)
        {
            DrawString(spriteBatch, font, text, position, color, rotation, origin, new Vector2(scale), effect, layerDepth, clippingRectangle);
        }

        /// <summary>
        /// Draws the text as SpriteBatch.DrawString would: origin is in unscaled text units, and
        /// the text is scaled and rotated around position.
        /// </summary>
        public static void DrawString(this SpriteBatch spriteBatch, BitmapFont font, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Rectangle? clippingRectangle = null)
        {
            if (string.IsNullOrEmpty(text))
                return;
            font.ForEachGlyph(text, (region, offset) =>
                spriteBatch.Draw(region.TextureRegion, position, color, rotation, origin - offset, scale, effect, layerDepth, clippingRectangle));
        }
    }
}
