// Replacement of MonoGame.Extended written for this project: items in equal cells, row by row.
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class UniformGrid : LayoutControl
    {
        public UniformGrid()
        {
        }

        /// <summary>
        /// 0 makes the grid as square as the item count allows.
        /// </summary>
        public int Columns { get; set; }
        public int Rows { get; set; }

        public override Size GetContentSize(IGuiContext context)
        {
            var items = Items.Where(c => c.IsVisible).ToList();
            GetGrid(items.Count, out var columns, out var rows);
            var sizes = items.Select(c => c.GetDesiredSize(context)).ToList();
            return new Size(sizes.Select(s => s.Width).DefaultIfEmpty().Max() * columns, sizes.Select(s => s.Height).DefaultIfEmpty().Max() * rows);
        }

        protected override void Layout(IGuiContext context, Rectangle rectangle)
        {
            var items = Items.Where(c => c.IsVisible).ToList();
            GetGrid(items.Count, out var columns, out var rows);
            var cellWidth = rectangle.Width / columns;
            var cellHeight = rectangle.Height / rows;
            for (var i = 0; i < items.Count; i++)
                LayoutHelper.PlaceControl(context, items[i],
                    new Rectangle(rectangle.X + i % columns * cellWidth, rectangle.Y + i / columns * cellHeight, cellWidth, cellHeight));
        }

        private void GetGrid(int count, out int columns, out int rows)
        {
            columns = Columns > 0 ? Columns : Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
            rows = Rows > 0 ? Rows : Math.Max(1, (count + columns - 1) / columns);
        }
    }
}
