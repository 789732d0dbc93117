// Replacement of MonoGame.Extended written for this project: drawing texture regions with SpriteBatch.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended.TextureAtlases
{
    /// <summary>
    /// Draws texture regions with SpriteBatch, trimming the source rectangle to a clipping
    /// rectangle in whole source pixels; here, a draw with any rotation is never clipped.
    /// </summary>
    public static class SpriteBatchExtensions
    {
        public static void Draw(this SpriteBatch spriteBatch, TextureRegion2D textureRegion, Vector2 position, Color color,
            Rectangle? clippingRectangle = null)
        {
            Draw(spriteBatch, textureRegion, position, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0, clippingRectangle);
        }

        public static void Draw(this SpriteBatch spriteBatch, TextureRegion2D textureRegion, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth, Rectangle? clippingRectangle = null)
        {
            var source = textureRegion.Bounds;
            if (clippingRectangle.HasValue && rotation == 0)
            {
                if (!Clip(ref source, ref position, ref origin, scale, effects, clippingRectangle.Value))
                    return;
            }
            spriteBatch.Draw(textureRegion.Texture, position, source, color, rotation, origin, scale, effects, layerDepth);
        }

        /// <summary>Stretches the region over the destination rectangle.</summary>
        public static void Draw(this SpriteBatch spriteBatch, TextureRegion2D textureRegion, Rectangle destinationRectangle, Color color,
            Rectangle? clippingRectangle = null)
        {
            Draw(spriteBatch, textureRegion.Texture, textureRegion.Bounds, destinationRectangle, color, clippingRectangle);
        }

        private static void Draw(SpriteBatch spriteBatch, Texture2D texture, Rectangle source, Rectangle destination, Color color,
            Rectangle? clippingRectangle)
        {
            if (source.Width <= 0 || source.Height <= 0 || destination.Width <= 0 || destination.Height <= 0)
                return;
            var position = destination.Location.ToVector2();
            var origin = Vector2.Zero;
            var scale = new Vector2((float)destination.Width / source.Width, (float)destination.Height / source.Height);
            if (clippingRectangle.HasValue && !Clip(ref source, ref position, ref origin, scale, SpriteEffects.None, clippingRectangle.Value))
                return;
            spriteBatch.Draw(texture, position, source, color, 0, origin, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Cuts the source rectangle down to the part that lands inside the clip, and moves the
        /// position to the clipped top left corner. False when nothing is left.
        /// </summary>
        private static bool Clip(ref Rectangle source, ref Vector2 position, ref Vector2 origin, Vector2 scale, SpriteEffects effects,
            Rectangle clip)
        {
            var left = position.X - origin.X * scale.X;
            var top = position.Y - origin.Y * scale.Y;
            var right = left + source.Width * scale.X;
            var bottom = top + source.Height * scale.Y;
            var clipLeft = Math.Max(left, clip.Left);
            var clipTop = Math.Max(top, clip.Top);
            var clipRight = Math.Min(right, clip.Right);
            var clipBottom = Math.Min(bottom, clip.Bottom);
            if (clipRight <= clipLeft || clipBottom <= clipTop)
                return false;
            if (clipLeft == left && clipTop == top && clipRight == right && clipBottom == bottom)
                return true;

            // At scale 2, a sprite whose left edge sits 3 pixels outside the clip loses (int)1.5 =
            // 1 source column and moves to left + 2, so one scaled pixel still shows past the
            // clip.
            var cutLeft = (int)((clipLeft - left) / scale.X);
            var cutTop = (int)((clipTop - top) / scale.Y);
            var cutRight = (int)((right - clipRight) / scale.X);
            var cutBottom = (int)((bottom - clipBottom) / scale.Y);
            position = new Vector2(left + cutLeft * scale.X, top + cutTop * scale.Y);
            origin = Vector2.Zero;
            if ((effects & SpriteEffects.FlipHorizontally) != 0)
                (cutLeft, cutRight) = (cutRight, cutLeft);
            if ((effects & SpriteEffects.FlipVertically) != 0)
                (cutTop, cutBottom) = (cutBottom, cutTop);
            source = new Rectangle(source.X + cutLeft, source.Y + cutTop,
                source.Width - cutLeft - cutRight, source.Height - cutTop - cutBottom);
            return source.Width > 0 && source.Height > 0;
        }
    }
}
