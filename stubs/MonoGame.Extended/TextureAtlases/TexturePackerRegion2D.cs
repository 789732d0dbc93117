// Replacement of MonoGame.Extended written for this project: a frame made of several tinted
// regions drawn on top of each other (a hero's body, clothes and hair).
using System.Linq;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.TextureAtlases
{
    public class TexturePackerRegion2D : TextureRegion2D
    {
        /// <summary>
        /// regions[i] is drawn with colors[i]; the frame's own bounds give its layout size.
        /// </summary>
        public TexturePackerRegion2D(string name, TextureRegion2D[] regions, Color[] colors, int x, int y, int width, int height)
            : base(name, regions.FirstOrDefault(r => r != null)?.Texture, x, y, width, height)
        {
            Regions2D = regions;
            RegionColors = colors;
        }

        public TextureRegion2D[] Regions2D { get; }
        public Color[] RegionColors { get; }
    }
}
