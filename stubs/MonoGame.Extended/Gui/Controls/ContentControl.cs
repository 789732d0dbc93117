// Replacement of MonoGame.Extended written for this project: a control that shows one piece of
// content (the game gives strings) as text, beside its image.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get => _content;
            set
            {
                if (Equals(_content, value)) return;
                _content = value;
                IsLayoutRequired = true;
            }
        }

        internal string ContentText => _content?.ToString();

        /// <summary>
        /// The width the text wraps at, 0 for no wrapping.
        /// </summary>
        internal virtual int WrapWidth => 0;

        /// <summary>
        /// The text or the image, whichever is larger on each axis.
        /// </summary>
        public override Size GetContentSize(IGuiContext context)
        {
            var textSize = MeasureText(Font ?? context?.DefaultFont, ContentText, WrapWidth);
            var imageSize = Image == null ? Size2.Empty : ImageSize.IsEmpty ? Image.Size : ImageSize;
            return new Size(Math.Max(textSize.Width, (int)imageSize.Width), Math.Max(textSize.Height, (int)imageSize.Height));
        }

        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            DrawTextBlock(renderer, Font ?? context.DefaultFont, ContentText, ContentRectangle, IsEnabled ? TextColor : TextColor * 0.5f, clip);
        }
    }
}
