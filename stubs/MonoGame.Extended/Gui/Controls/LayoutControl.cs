// Replacement of MonoGame.Extended written for this project: a control that holds Items and places
// them itself.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public abstract class LayoutControl : Control
    {
        protected LayoutControl()
        {
            Items = new ControlCollection(this);
        }

        public ControlCollection Items { get; }

        public override IEnumerable<Control> Children => Items;

        /// <summary>
        /// Places the items in the rectangle (the content rectangle, padding taken off).
        /// </summary>
        protected abstract void Layout(IGuiContext context, Rectangle rectangle);

        internal override void PerformLayout(IGuiContext context)
        {
            Layout(context, ContentRectangle);
            base.PerformLayout(context);
        }
    }
}
