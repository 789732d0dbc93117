// Replacement of MonoGame.Extended written for this project: items one under the other, or side by
// side in rows that wrap at the panel's width.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui.Controls
{
    public class StackPanel : LayoutControl
    {
        private Orientation _orientation = Orientation.Vertical;

        public StackPanel()
        {
        }

        public Orientation Orientation
        {
            get => _orientation;
            set
            {
                if (_orientation == value) return;
                _orientation = value;
                IsLayoutRequired = true;
            }
        }

        /// <summary>
        /// Adds the control and returns the panel, so panels can be built in one expression.
        /// </summary>
        public StackPanel Add(Control control)
        {
            Items.Add(control);
            return this;
        }

        /// <summary>
        /// Vertical: the widest item by the sum of the heights. Horizontal: the rows the items wrap
        /// into at the panel's fixed width (one row without one).
        /// </summary>
        public override Size GetContentSize(IGuiContext context)
        {
            var items = VisibleItems(context);
            if (Orientation == Orientation.Vertical)
                return new Size(items.Select(i => i.Size.Width).DefaultIfEmpty().Max(), items.Sum(i => i.Size.Height));

            var rows = WrapRows(items, Width > 0 ? Width - Padding.Width - Margin.Width : int.MaxValue);
            return new Size(rows.Select(r => r.Width).DefaultIfEmpty().Max(), rows.Sum(r => r.Height));
        }

        protected override void Layout(IGuiContext context, Rectangle rectangle)
        {
            var items = VisibleItems(context);
            if (Orientation == Orientation.Vertical)
            {
                var y = rectangle.Y;
                foreach (var item in items)
                {
                    LayoutHelper.PlaceControl(context, item.Control, new Rectangle(rectangle.X, y, rectangle.Width, item.Size.Height));
                    y += item.Size.Height;
                }
                return;
            }

            // Each row starts where the panel's own horizontal alignment puts it; Left is flush.
            var top = rectangle.Y;
            foreach (var row in WrapRows(items, rectangle.Width))
            {
                var x = rectangle.X;
                if (HorizontalAlignment == HorizontalAlignment.Right)
                    x = rectangle.Right - row.Width;
                else if (HorizontalAlignment != HorizontalAlignment.Left)
                    x = rectangle.X + (rectangle.Width - row.Width) / 2;
                foreach (var item in row.Items)
                {
                    LayoutHelper.PlaceControl(context, item.Control, new Rectangle(x, top, item.Size.Width, row.Height));
                    x += item.Size.Width;
                }
                top += row.Height;
            }
        }

        /// <summary>
        /// Draws the panel, at its Gui position, into the render target and returns the part of
        /// the target from its top left corner down to the panel's bottom.
        /// </summary>
        public TextureRegion2D DrawToTexture(IGuiContext context, GraphicsDevice graphicsDevice, RenderTarget2D renderTarget)
        {
            var renderer = new GuiSpriteBatchRenderer(graphicsDevice, () => Matrix.Identity)
            {
                BlendState = BlendState.NonPremultiplied,
                SamplerState = SamplerState.PointClamp
            };
            graphicsDevice.SetRenderTarget(renderTarget);
            graphicsDevice.Clear(Color.Transparent);
            renderer.Begin();
            Draw(context, renderer, 0, renderTarget.Bounds);
            renderer.End();
            graphicsDevice.SetRenderTarget(null);
            var height = Math.Min(Math.Max(BoundingRectangle.Bottom, 1), renderTarget.Height);
            return new TextureRegion2D(renderTarget, 0, 0, renderTarget.Width, height);
        }

        internal List<(Control Control, Size Size)> VisibleItems(IGuiContext context)
        {
            return Items.Where(c => c.IsVisible).Select(c => (c, c.GetDesiredSize(context))).ToList();
        }

        private static List<(List<(Control Control, Size Size)> Items, int Width, int Height)> WrapRows(List<(Control Control, Size Size)> items, int maxWidth)
        {
            var rows = new List<(List<(Control Control, Size Size)> Items, int Width, int Height)>();
            var row = new List<(Control Control, Size Size)>();
            int width = 0, height = 0;
            foreach (var item in items)
            {
                if (row.Count > 0 && width + item.Size.Width > maxWidth)
                {
                    rows.Add((row, width, height));
                    row = new List<(Control Control, Size Size)>();
                    width = height = 0;
                }
                row.Add(item);
                width += item.Size.Width;
                height = Math.Max(height, item.Size.Height);
            }
            if (row.Count > 0)
                rows.Add((row, width, height));
            return rows;
        }
    }
}
