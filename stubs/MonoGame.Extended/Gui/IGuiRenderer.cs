// Replacement of MonoGame.Extended written for this project: what the Gui and its controls draw
// with. Each call takes the rectangle drawing is clipped to (null draws unclipped).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui
{
    public interface IGuiRenderer
    {
        void Begin();
        void End();

        /// <summary>
        /// Stretches the region over the rectangle, tinted by the colour.
        /// </summary>
        void DrawRegion(TextureRegion2D textureRegion, Rectangle rectangle, Color color, Rectangle? clippingRectangle = null);
        void DrawRegion(Texture2D texture, Rectangle sourceRectangle, Rectangle destinationRectangle, Color color);
        void DrawText(BitmapFont font, string text, Vector2 position, Color color, Rectangle? clippingRectangle = null);
        void DrawText(BitmapFont font, string text, Vector2 position, Color color, Vector2 scale, Rectangle? clippingRectangle = null);

        /// <summary>
        /// The outline of the rectangle, thickness pixels wide, inside its edges.
        /// </summary>
        void DrawRectangle(Rectangle rectangle, Color color, float thickness = 1f, Rectangle? clippingRectangle = null);
        void FillRectangle(Rectangle rectangle, Color color, Rectangle? clippingRectangle = null);

        /// <summary>
        /// An open line through the points (each moved by offset).
        /// </summary>
        void DrawLine(Vector2 offset, Vector2[] points, Color color, float thickness, float layerDepth);
    }
}
