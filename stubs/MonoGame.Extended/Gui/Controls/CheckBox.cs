// Replacement of MonoGame.Extended written for this project: a box with its text beside it; a
// click on either flips IsChecked.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class CheckBox : Control
    {
        // Between the box and the text.
        private const int Spacing = 6;

        private bool _isChecked;

        public CheckBox()
        {
            HorizontalTextAlignment = HorizontalAlignment.Left;
        }

        public string Text { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                CheckedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedStateChanged;

        /// <summary>
        /// The box is as tall as a line of text.
        /// </summary>
        public override Size GetContentSize(IGuiContext context)
        {
            var font = Font ?? context?.DefaultFont;
            var box = font?.LineHeight ?? 0;
            var text = MeasureText(font, Text);
            return new Size(box + Spacing + text.Width, Math.Max(box, text.Height));
        }

        internal override void OnClick(IGuiContext context)
        {
            IsChecked = !IsChecked;
        }

        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            var font = Font ?? context.DefaultFont;
            var content = ContentRectangle;
            var size = font?.LineHeight ?? 0;
            var color = IsEnabled ? TextColor : TextColor * 0.5f;
            var box = LayoutHelper.AlignRectangle(HorizontalAlignment.Left, VerticalAlignment.Centre, new Size(size, size), content);
            renderer.DrawRectangle(box, color, 2, clip);
            if (IsChecked)
                renderer.FillRectangle(new Rectangle(box.X + 4, box.Y + 4, box.Width - 8, box.Height - 8), color, clip);
            DrawTextBlock(renderer, font, Text, new Rectangle(box.Right + Spacing, content.Y, Math.Max(0, content.Right - box.Right - Spacing), content.Height), color, clip);
        }
    }
}
