/*
 * Draws a framed horizontal bar whose white fill shows Value as a share of MaxValue, with a
 * "Value/MaxValue" label to its right. Draw lays out the frame and fill in the width left after
 * the label, then calls DrawText, which measures the label once and caches its width in
 * _textWidth. The next Draw shrinks the bar by that cached width. On the first draw the cache is
 * still zero, so for that frame the bar spans the control's full width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Network.Chat;
using Fenmevan.Utils.Const;

namespace Fenmevan.Gui.Controls {
    public class MatBarControl : Control {

        /// <summary>
        /// Not clamped: the fill width is capped in Draw, so a Value above MaxValue draws a full
        /// bar while the label still shows the real number.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Draw divides by this with integer arithmetic, so it must be nonzero.
        /// </summary>
        public int MaxValue { get; }

        public MaterialType MaterialType { get; }

        public override IEnumerable<Control> Children => Enumerable.Empty<Control>();

        /// <summary>
        /// Pixel width of the label, measured on the first DrawText and then kept. The bar and
        /// label keep that layout even if the label's length changes later.
        /// </summary>
        private int _textWidth;

        public MatBarControl(MaterialType matType, int maxValue) {
            Size = new MonoGame.Extended.Size(300, 14);
            BackgroundColor = Color.Transparent;
            MaterialType = matType;
            MaxValue = maxValue;
        }

        public override MonoGame.Extended.Size GetContentSize(IGuiContext context) {
            return Size;
        }

        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
        {

            // The anchor sits 4 pixels above the control's top. The frame adds 4 back and the fill
            // adds 6, so both start at or just inside the control's top edge.
            var textPosition = new Vector2(Origin.X + Position.X, Origin.Y + Position.Y - 4);
            int barwidth = Width - _textWidth;

            //frame
            renderer.DrawRectangle(new Rectangle((int)textPosition.X + 1, (int)textPosition.Y + 4, barwidth, 14), Color.Black, 2, clippingRectange);

            //slider
            var rec = new Rectangle((int)textPosition.X + 3, (int)textPosition.Y + 6, Math.Min((barwidth - 4) * Value / MaxValue, barwidth - 4), 10);
            // Fill width is (barwidth - 4) * Value / MaxValue, capped at barwidth - 4. For
            // example, Width 300 and text width 60 give barwidth 240; Value 50 of 200 then fills
            // 236 * 50 / 200 = 59 pixels, starting 2 pixels inside the 2-pixel frame.
            renderer.FillRectangle(rec, Color.White, clippingRectange);

            // Text is drawn after the bar so it sits on top. This call also fills the width cache
            // that the next frame's barwidth uses.
            DrawText(context, renderer, deltaSeconds, clippingRectange);
            base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }

        private void DrawText(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange) {
            var text = Value.ToString() + "/" + MaxValue.ToString();

            var textInfo = GetTextInfo(Font ?? context.DefaultFont, text, ContentRectangle, HorizontalTextAlignment, VerticalTextAlignment);

            if(_textWidth == 0) {
                _textWidth = (int)textInfo.Font.MeasureString(text, Vector2.One).Width;
            }

            // The label's x is Width - _textWidth + 6 from the left edge, which is 6 pixels past
            // the bar's right end. Its y is 6 pixels above the frame's top.
            var position = new Vector2(Origin.X + Position.X + (Width - _textWidth+6), Origin.Y + Position.Y - 6);
            // Reads clippingRectange.Value, so a clipping rectangle must be supplied. The text is
            // clipped to a fixed 250×22 box anchored at that rectangle's corner.
            var clip = new Rectangle(clippingRectange.Value.Location, new Point(250, 22));
            renderer.DrawText(textInfo.Font, text, position, Color.White, Vector2.One, clip);
        }

    }
}
