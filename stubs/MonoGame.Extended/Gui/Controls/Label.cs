// Replacement of MonoGame.Extended written for this project: a line (or with AutoFit a wrapped
// block) of text that can be clicked like a link.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class Label : ContentControl
    {
        private bool _isPressed;

        public Label()
        {
        }

        public Label(string text)
        {
            Text = text;
        }

        public string Text
        {
            get => ContentText;
            set => Content = value;
        }

        /// <summary>
        /// Wraps the text at the label's width, growing in height.
        /// </summary>
        public bool AutoFit { get; set; }

        /// <summary>
        /// The text colour while the pointer is down on the label; transparent keeps TextColor.
        /// </summary>
        public Color PressedColor { get; set; }
        public bool UnderLine { get; set; }

        public event EventHandler Clicked;

        internal override int WrapWidth => AutoFit && Width > 0 ? Width - Padding.Width - Margin.Width : 0;

        /// <summary>
        /// Measures the label again (after its text changed) and asks for a layout.
        /// </summary>
        public Size RefreshSize(IGuiContext context)
        {
            InvalidateMeasure();
            return GetDesiredSize(context);
        }

        public override bool OnPointerDown(IGuiContext context, PointerEventArgs args)
        {
            _isPressed = true;
            return base.OnPointerDown(context, args);
        }

        internal override void OnPointerLeave()
        {
            _isPressed = false;
        }

        internal override void OnClick(IGuiContext context)
        {
            _isPressed = false;
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            var color = _isPressed && PressedColor.A > 0 ? PressedColor : TextColor;
            var content = ContentRectangle;
            DrawTextBlock(renderer, Font ?? context.DefaultFont, Text, content, IsEnabled ? color : color * 0.5f, clip,
                AutoFit ? content.Width : 0, UnderLine);
        }
    }
}
