// Replacement of MonoGame.Extended written for this project: items placed where their Position
// says, measured from the canvas's own corner.
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class Canvas : LayoutControl
    {
        public Canvas()
        {
        }

        public override Size GetContentSize(IGuiContext context)
        {
            var width = 0;
            var height = 0;
            foreach (var item in Items.Where(c => c.IsVisible))
            {
                var offset = OffsetOf(item);
                var size = item.GetDesiredSize(context);
                width = Math.Max(width, offset.X + size.Width);
                height = Math.Max(height, offset.Y + size.Height);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Each item goes at the canvas corner plus its own offset, at its own size. The offset is
        /// the Position the caller gave; a Position the layout wrote itself is not taken as a new
        /// offset, so items do not drift on repeated layouts.
        /// </summary>
        protected override void Layout(IGuiContext context, Rectangle rectangle)
        {
            foreach (var item in Items.Where(c => c.IsVisible))
            {
                var offset = OffsetOf(item);
                item.CanvasOffset = offset;
                var size = item.GetDesiredSize(context);
                LayoutHelper.PlaceControl(context, item, new Rectangle(rectangle.X + offset.X, rectangle.Y + offset.Y, size.Width, size.Height));
            }
        }

        private static Point OffsetOf(Control item)
        {
            return item.Position != item.PlacedPosition ? item.Position : item.CanvasOffset;
        }
    }
}
