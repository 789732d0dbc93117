// Replacement of MonoGame.Extended written for this project: a bar filled from the left by
// Progress (0 to 1).
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class ProgressBar : Control
    {
        public ProgressBar()
        {
            BarColor = Color.White;
        }

        public float Progress { get; set; }
        public Color BarColor { get; set; }

        public override Size GetContentSize(IGuiContext context)
        {
            return new Size();
        }

        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            var content = ContentRectangle;
            var width = (int)(content.Width * MathHelper.Clamp(Progress, 0, 1));
            renderer.FillRectangle(new Rectangle(content.X, content.Y, width, content.Height), BarColor, clip);
        }
    }
}
