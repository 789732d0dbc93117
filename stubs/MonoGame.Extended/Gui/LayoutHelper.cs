// Replacement of MonoGame.Extended written for this project: placing a control in the slot its
// parent gives it.
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui.Controls;

namespace MonoGame.Extended.Gui
{
    public static class LayoutHelper
    {
        /// <summary>
        /// A rectangle of the given size aligned in the target; Stretch takes the target's extent on
        /// that axis.
        /// </summary>
        public static Rectangle AlignRectangle(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, Size size, Rectangle targetRectangle)
        {
            var x = targetRectangle.X;
            var width = size.Width;
            if (horizontalAlignment == HorizontalAlignment.Stretch)
                width = targetRectangle.Width;
            else if (horizontalAlignment == HorizontalAlignment.Right)
                x = targetRectangle.Right - size.Width;
            else if (horizontalAlignment == HorizontalAlignment.Centre)
                x = targetRectangle.X + (targetRectangle.Width - size.Width) / 2;

            var y = targetRectangle.Y;
            var height = size.Height;
            if (verticalAlignment == VerticalAlignment.Stretch)
                height = targetRectangle.Height;
            else if (verticalAlignment == VerticalAlignment.Bottom)
                y = targetRectangle.Bottom - size.Height;
            else if (verticalAlignment == VerticalAlignment.Centre)
                y = targetRectangle.Y + (targetRectangle.Height - size.Height) / 2;

            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Aligns the control's desired size (margin included) in the slot, moves it by its Offset
        /// and gives it that rectangle less its margin. A fixed size is centred rather than
        /// stretched.
        /// </summary>
        internal static void PlaceControl(IGuiContext context, Control control, Rectangle slot)
        {
            var desiredSize = control.GetDesiredSize(context);
            var horizontalAlignment = control.HorizontalAlignment;
            if (horizontalAlignment == HorizontalAlignment.Stretch && control.Width > 0)
                horizontalAlignment = HorizontalAlignment.Centre;
            var verticalAlignment = control.VerticalAlignment;
            if (verticalAlignment == VerticalAlignment.Stretch && control.Height > 0)
                verticalAlignment = VerticalAlignment.Centre;

            var rectangle = AlignRectangle(horizontalAlignment, verticalAlignment, desiredSize, slot);
            var margin = control.Margin;
            control.Place(new Rectangle(
                rectangle.X + margin.Left + (int)control.Offset.X,
                rectangle.Y + margin.Top + (int)control.Offset.Y,
                Math.Max(0, rectangle.Width - margin.Width),
                Math.Max(0, rectangle.Height - margin.Height)));
        }
    }
}
