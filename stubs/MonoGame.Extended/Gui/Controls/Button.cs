// Replacement of MonoGame.Extended written for this project: a button that raises Clicked when the
// pointer goes down and up on it, with an optional overlay icon (HotIcon).
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui.Controls
{
    public class Button : ContentControl
    {
        public Button()
        {
            TextClipping = true;
        }

        public string Text
        {
            get => ContentText;
            set => Content = value;
        }

        /// <summary>
        /// Drawn darkened. Set while the pointer holds the button; code may also set it to mark a
        /// choice.
        /// </summary>
        public bool IsPressed { get; set; }

        /// <summary>
        /// An icon drawn over the button, its centre HotIconOffset from the button's centre.
        /// </summary>
        public TextureRegion2D HotIcon { get; set; }
        public Point HotIconOffset { get; set; }
        public Size2 HotIconSize { get; set; }

        /// <summary>
        /// False lets the text run past the button's bounds.
        /// </summary>
        public bool TextClipping { get; set; }

        /// <summary>
        /// Wraps the text at the button's width.
        /// </summary>
        public bool AutoFitText { get; set; }

        public event EventHandler Clicked;

        public void Click()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        internal override int WrapWidth => AutoFitText && Width > 0 ? Width - Padding.Width - Margin.Width : 0;

        internal virtual bool IsHighlighted => IsPressed;

        // The smaller lines under the text (Button2 and Button3).
        internal virtual int SubLineCount => 0;

        internal virtual void GetSubLine(int index, out string text, out BitmapFont font, out Color color)
        {
            text = null;
            font = null;
            color = Color.Transparent;
        }

        public override bool OnPointerDown(IGuiContext context, PointerEventArgs args)
        {
            IsPressed = true;
            return base.OnPointerDown(context, args);
        }

        internal override void OnPointerLeave()
        {
            IsPressed = false;
        }

        /// <summary>
        /// The pressed state is gone before Clicked is raised, so a handler may set it again.
        /// </summary>
        internal override void OnClick(IGuiContext context)
        {
            IsPressed = false;
            Click();
        }

        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            var bounds = BoundingRectangle;
            if (IsHighlighted)
                renderer.FillRectangle(bounds, Color.Black * 0.35f, clip);

            var font = Font ?? context.DefaultFont;
            var content = ContentRectangle;
            Rectangle? textClip = TextClipping ? clip : (Rectangle?)null;
            var color = IsEnabled ? TextColor : TextColor * 0.5f;
            var subLines = SubLineCount;
            if (subLines == 0)
                DrawTextBlock(renderer, font, Text, content, color, textClip, AutoFitText ? content.Width : 0);
            else
                DrawWithSubLines(renderer, font, content, color, textClip, subLines);

            if (HotIcon != null)
            {
                var size = HotIconSize.IsEmpty ? HotIcon.Size : HotIconSize;
                var centre = bounds.Center + HotIconOffset;
                var destination = new Rectangle(centre.X - (int)size.Width / 2, centre.Y - (int)size.Height / 2, (int)size.Width, (int)size.Height);
                renderer.DrawRegion(HotIcon, destination, Color.White, clip);
            }
        }

        /// <summary>
        /// The text with the sub lines under it, the whole block aligned in the content rectangle.
        /// </summary>
        private void DrawWithSubLines(IGuiRenderer renderer, BitmapFont font, Rectangle content, Color color, Rectangle? clip, int subLines)
        {
            var textHeight = MeasureText(font, Text).Height;
            var blockHeight = textHeight;
            for (var i = 0; i < subLines; i++)
            {
                GetSubLine(i, out var subText, out var subFont, out _);
                blockHeight += (int)(subFont ?? font).MeasureString(subText ?? string.Empty).Height;
            }
            var block = LayoutHelper.AlignRectangle(HorizontalAlignment.Stretch, VerticalTextAlignment == VerticalAlignment.Stretch ? VerticalAlignment.Top : VerticalTextAlignment,
                new Size(content.Width, blockHeight), content);

            DrawTextBlock(renderer, font, Text, new Rectangle(block.X, block.Y, block.Width, textHeight), color, clip);
            var y = block.Y + textHeight;
            for (var i = 0; i < subLines; i++)
            {
                GetSubLine(i, out var subText, out var subFont, out var subColor);
                subFont = subFont ?? font;
                var size = subFont.MeasureString(subText ?? string.Empty);
                var x = LayoutHelper.AlignRectangle(HorizontalTextAlignment == HorizontalAlignment.Stretch ? HorizontalAlignment.Left : HorizontalTextAlignment,
                    VerticalAlignment.Top, new Size((int)size.Width, 0), block).X;
                renderer.DrawText(subFont, subText, new Vector2(x, y), IsEnabled ? subColor : subColor * 0.5f, clip);
                y += (int)size.Height;
            }
        }
    }

    /// <summary>
    /// A button with one smaller line of text under its text.
    /// </summary>
    public class Button2 : Button
    {
        public string SubText { get; set; }
        public BitmapFont SubTextFont { get; set; }
        public Color SubTextColor { get; set; }

        internal override int SubLineCount => string.IsNullOrEmpty(SubText) ? 0 : 1;

        internal override void GetSubLine(int index, out string text, out BitmapFont font, out Color color)
        {
            text = SubText;
            font = SubTextFont;
            color = SubTextColor;
        }
    }

    /// <summary>
    /// A button with SubTextCount smaller lines under its text, each with its own font and colour.
    /// </summary>
    public class Button3 : Button
    {
        public int SubTextCount { get; set; }
        public string[] SubText { get; set; }
        public BitmapFont[] SubTextFont { get; set; }
        public Color[] SubTextColor { get; set; }

        internal override int SubLineCount => Math.Min(SubTextCount, SubText?.Length ?? 0);

        internal override void GetSubLine(int index, out string text, out BitmapFont font, out Color color)
        {
            text = SubText[index];
            font = SubTextFont != null && index < SubTextFont.Length ? SubTextFont[index] : null;
            color = SubTextColor != null && index < SubTextColor.Length ? SubTextColor[index] : TextColor;
        }
    }
}
