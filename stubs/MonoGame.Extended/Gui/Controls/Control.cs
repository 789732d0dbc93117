// Replacement of MonoGame.Extended written for this project: the base of every Gui control
// (size, placement, colours, text and image, pointer events, drawing with clipping).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui.Controls
{
    public abstract class Control
    {
        // Set on the thread that runs a layout pass: what the pass itself changes asks for no
        // further layout.
        [ThreadStatic]
        private static bool _isLayingOut;

        private Size _size;
        private Point _position;
        private Size _actualSize;
        private Vector2 _offset;
        private Thickness _margin;
        private Thickness _padding;
        private bool _isVisible = true;
        private bool _isLayoutRequired;
        private Rectangle _clippingRectangle;
        private ControlStyle _style;

        protected Control()
        {
            BackgroundColor = Color.Transparent;
            BorderColor = Color.Transparent;
            TextColor = Color.White;
            TextScale = Vector2.One;
            IsEnabled = true;
            HorizontalTextAlignment = HorizontalAlignment.Centre;
            VerticalTextAlignment = VerticalAlignment.Centre;
            HorizontalImageAlignment = HorizontalAlignment.Centre;
            VerticalImageAlignment = VerticalAlignment.Centre;
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public Control Parent { get; internal set; }

        /// <summary>
        /// The style sheet of the game; read when asked, so a control may be built before the skin
        /// is loaded.
        /// </summary>
        public Skin Skin => Skin.Default;

        /// <summary>
        /// The top left corner in Gui coordinates, written by the parent's layout. A Canvas reads
        /// what the caller sets as the offset from its own corner.
        /// </summary>
        public Point Position
        {
            get => _position;
            set => _position = value;
        }

        /// <summary>
        /// Shifts where the control is drawn and hit, in pixels, without moving its layout slot.
        /// </summary>
        public Point Origin { get; set; }

        public Vector2 Offset
        {
            get => _offset;
            set
            {
                if (_offset == value) return;
                _offset = value;
                IsLayoutRequired = true;
            }
        }

        /// <summary>
        /// The fixed size, margin included; 0 on an axis sizes the control to its content there.
        /// </summary>
        public Size Size
        {
            get => _size;
            set
            {
                if (_size == value) return;
                _size = value;
                IsLayoutRequired = true;
            }
        }

        public int Width
        {
            get => _size.Width;
            set => Size = new Size(value, _size.Height);
        }

        public int Height
        {
            get => _size.Height;
            set => Size = new Size(_size.Width, value);
        }

        public Thickness Margin
        {
            get => _margin;
            set
            {
                if (_margin == value) return;
                _margin = value;
                IsLayoutRequired = true;
            }
        }

        public Thickness Padding
        {
            get => _padding;
            set
            {
                if (_padding == value) return;
                _padding = value;
                IsLayoutRequired = true;
            }
        }

        /// <summary>
        /// Shrinks the clipping rectangle inside the bounds; negative values let drawing spill out.
        /// </summary>
        public Thickness ClipPadding { get; set; }

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Drawn over the bounds tinted by BackgroundColor, in place of a plain fill.
        /// </summary>
        public TextureRegion2D BackgroundRegion { get; set; }
        public Color BorderColor { get; set; }
        public int BorderThickness { get; set; }

        public Color TextColor { get; set; }

        /// <summary>
        /// Null draws with the Gui's default font.
        /// </summary>
        public BitmapFont Font { get; set; }
        public Vector2 TextOffset { get; set; }
        public Vector2 TextScale { get; set; }
        public HorizontalAlignment HorizontalTextAlignment { get; set; }
        public VerticalAlignment VerticalTextAlignment { get; set; }

        public TextureRegion2D Image { get; set; }

        /// <summary>
        /// The size the image is drawn at; empty draws it at its own size.
        /// </summary>
        public Size2 ImageSize { get; set; }
        public HorizontalAlignment HorizontalImageAlignment { get; set; }
        public VerticalAlignment VerticalImageAlignment { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                IsLayoutRequired = true;
            }
        }

        public bool IsEnabled { get; set; }
        public bool IsFocused { get; set; }

        /// <summary>
        /// Setting it asks the screen holding the control for a layout on its next update.
        /// </summary>
        public bool IsLayoutRequired
        {
            get => _isLayoutRequired;
            set
            {
                if (value && _isLayingOut) return;
                _isLayoutRequired = value;
                if (value && Parent != null)
                    Parent.IsLayoutRequired = true;
            }
        }

        public Rectangle BoundingRectangle
        {
            get
            {
                var size = _actualSize.IsEmpty ? _size : _actualSize;
                return new Rectangle(_position.X + Origin.X, _position.Y + Origin.Y, size.Width, size.Height);
            }
        }

        /// <summary>
        /// The bounds less ClipPadding, cut to the parent's clip, as of the last draw; empty until
        /// the control has been laid out and drawn.
        /// </summary>
        public Rectangle ClippingRectangle => _clippingRectangle;

        public Rectangle ContentRectangle
        {
            get
            {
                var bounds = BoundingRectangle;
                return new Rectangle(bounds.X + Padding.Left, bounds.Y + Padding.Top,
                    Math.Max(0, bounds.Width - Padding.Width), Math.Max(0, bounds.Height - Padding.Height));
            }
        }

        public virtual IEnumerable<Control> Children => Enumerable.Empty<Control>();

        public event EventHandler<PointerEventArgs> PointerDown;
        public event EventHandler<PointerEventArgs> PointerUp;
        public event EventHandler<PointerEventArgs> PointerMoved;

        /// <summary>
        /// The size of what the control shows, padding and margin excluded.
        /// </summary>
        public abstract Size GetContentSize(IGuiContext context);

        /// <summary>
        /// The room the control asks of its parent: the fixed size where one is set, else the
        /// content with padding and margin.
        /// </summary>
        internal Size GetDesiredSize(IGuiContext context)
        {
            if (_size.Width > 0 && _size.Height > 0)
                return _size;
            var contentSize = GetContentSize(context);
            return new Size(
                _size.Width > 0 ? _size.Width : contentSize.Width + Padding.Width + Margin.Width,
                _size.Height > 0 ? _size.Height : contentSize.Height + Padding.Height + Margin.Height);
        }

        public virtual void InvalidateMeasure()
        {
            IsLayoutRequired = true;
        }

        /// <summary>
        /// Gives the control its rectangle (margin already taken off).
        /// </summary>
        internal void Place(Rectangle rectangle)
        {
            _position = rectangle.Location;
            PlacedPosition = rectangle.Location;
            _actualSize = new Size(rectangle.Width, rectangle.Height);
        }

        // Where the last layout put the control; a Canvas tells the caller's own Position from it.
        internal Point PlacedPosition { get; private set; }
        internal Point CanvasOffset { get; set; }

        /// <summary>
        /// Lays out the tree under this control, parents before children, and clears the layout
        /// flags of the controls it reaches.
        /// </summary>
        internal static void LayoutTree(IGuiContext context, Control root)
        {
            _isLayingOut = true;
            try
            {
                root.PerformLayout(context);
            }
            finally
            {
                _isLayingOut = false;
            }
        }

        internal virtual void PerformLayout(IGuiContext context)
        {
            _isLayoutRequired = false;
            foreach (var child in Children)
                if (child.IsVisible)
                    child.PerformLayout(context);
        }

        public virtual void Update(IGuiContext context, float deltaSeconds)
        {
            foreach (var child in Children)
                if (child.IsVisible)
                    child.Update(context, deltaSeconds);
        }

        /// <summary>
        /// Draws background, image, text, border, then the children clipped to this control. The
        /// clip passed in is the parent's.
        /// </summary>
        public virtual void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectangle = null)
        {
            var bounds = BoundingRectangle;
            var clip = new Rectangle(bounds.X + ClipPadding.Left, bounds.Y + ClipPadding.Top,
                bounds.Width - ClipPadding.Width, bounds.Height - ClipPadding.Height);
            if (clippingRectangle.HasValue)
                clip = Rectangle.Intersect(clip, clippingRectangle.Value);
            _clippingRectangle = clip;

            if (BackgroundRegion != null)
                renderer.DrawRegion(BackgroundRegion, bounds, BackgroundColor, clip);
            else if (BackgroundColor.A > 0)
                renderer.FillRectangle(bounds, BackgroundColor, clip);

            if (Image != null)
            {
                var content = ContentRectangle;
                var imageSize = ImageSize.IsEmpty ? GetNaturalImageSize(content) : ImageSize;
                var destination = LayoutHelper.AlignRectangle(HorizontalImageAlignment, VerticalImageAlignment,
                    new Size((int)imageSize.Width, (int)imageSize.Height), content);
                renderer.DrawRegion(Image, destination, Color.White, clip);
            }

            DrawContent(context, renderer, deltaSeconds, clip);

            if (BorderThickness > 0 && BorderColor.A > 0)
                renderer.DrawRectangle(bounds, BorderColor, BorderThickness, clip);

            foreach (var child in Children)
                if (child.IsVisible)
                    child.Draw(context, renderer, deltaSeconds, clip);
        }

        /// <summary>
        /// The size the image is drawn at when ImageSize is empty: its own.
        /// </summary>
        internal virtual Size2 GetNaturalImageSize(Rectangle target)
        {
            return Image.Size;
        }

        /// <summary>
        /// What a control shows between its image and its border (its text).
        /// </summary>
        internal virtual void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
        }

        public virtual bool OnPointerDown(IGuiContext context, PointerEventArgs args)
        {
            PointerDown?.Invoke(this, args);
            return true;
        }

        public virtual bool OnPointerUp(IGuiContext context, PointerEventArgs args)
        {
            PointerUp?.Invoke(this, args);
            return true;
        }

        public virtual bool OnPointerMove(IGuiContext context, PointerEventArgs args)
        {
            PointerMoved?.Invoke(this, args);
            return true;
        }

        /// <summary>
        /// The pointer that went down on this control came up elsewhere.
        /// </summary>
        internal virtual void OnPointerLeave()
        {
        }

        /// <summary>
        /// The pointer went down and up on this control: a click or tap.
        /// </summary>
        internal virtual void OnClick(IGuiContext context)
        {
        }

        internal virtual void OnKeyPressed(IGuiContext context, KeyboardEventArgs args)
        {
        }

        internal virtual void OnKeyTyped(IGuiContext context, KeyboardEventArgs args)
        {
        }

        public virtual bool OnFocus(IGuiContext context)
        {
            IsFocused = true;
            return true;
        }

        /// <summary>
        /// The first control of that name and type in this control's tree, itself included, or
        /// null.
        /// </summary>
        public T FindControl<T>(string name) where T : Control
        {
            if (Name == name && this is T found)
                return found;
            foreach (var child in Children)
            {
                var result = child.FindControl<T>(name);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Puts a skin style on top of the control's own look, taking the previous one off first;
        /// null only takes it off.
        /// </summary>
        public void SetStyle(string styleName)
        {
            _style?.Revert(this);
            _style = styleName == null ? null : Skin.GetStyle(styleName);
            _style?.Apply(this);
        }

        /// <summary>
        /// Where the text sits when aligned in the target rectangle, TextScale and TextOffset
        /// applied.
        /// </summary>
        protected TextInfo GetTextInfo(BitmapFont font, string text, Rectangle targetRectangle, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            var measured = font.MeasureString(text ?? string.Empty, TextScale);
            var size = new Size((int)Math.Ceiling(measured.Width), (int)Math.Ceiling(measured.Height));
            var aligned = LayoutHelper.AlignRectangle(TextAlignment(horizontalAlignment), TextAlignment(verticalAlignment), size, targetRectangle);
            return new TextInfo
            {
                Font = font,
                Text = text,
                Size = size,
                Position = new Vector2(aligned.X, aligned.Y) + TextOffset
            };
        }

        public struct TextInfo
        {
            public BitmapFont Font;
            public string Text;
            public Size Size;
            public Vector2 Position;
        }

        /// <summary>
        /// The size of the text at TextScale, lines wrapped at wrapWidth pixels when it is above 0.
        /// </summary>
        internal Size MeasureText(BitmapFont font, string text, int wrapWidth = 0)
        {
            if (font == null || string.IsNullOrEmpty(text))
                return new Size();
            if (wrapWidth > 0)
                text = font.WrapText(text, wrapWidth / TextScale.X);
            var measured = font.MeasureString(text.Replace("\r", string.Empty), TextScale);
            return new Size((int)Math.Ceiling(measured.Width), (int)Math.Ceiling(measured.Height));
        }

        /// <summary>
        /// Draws the text one line at a time, each line aligned on its own, the block aligned in
        /// the target; wrapped at wrapWidth pixels when it is above 0.
        /// </summary>
        internal void DrawTextBlock(IGuiRenderer renderer, BitmapFont font, string text, Rectangle target, Color color,
            Rectangle? clip, int wrapWidth = 0, bool underLine = false)
        {
            if (font == null || string.IsNullOrEmpty(text))
                return;
            if (wrapWidth > 0)
                text = font.WrapText(text, wrapWidth / TextScale.X);
            var lines = text.Replace("\r", string.Empty).Split('\n');
            var lineHeight = font.LineHeight * TextScale.Y;
            var blockSize = new Size(0, (int)Math.Ceiling(lines.Length * lineHeight));
            var y = (float)LayoutHelper.AlignRectangle(HorizontalAlignment.Left, TextAlignment(VerticalTextAlignment), blockSize, target).Y;
            foreach (var line in lines)
            {
                var width = (int)Math.Ceiling(font.MeasureString(line, TextScale).Width);
                var x = LayoutHelper.AlignRectangle(TextAlignment(HorizontalTextAlignment), VerticalAlignment.Top, new Size(width, 0), target).X;
                var position = new Vector2(x, y) + TextOffset;
                renderer.DrawText(font, line, position, color, TextScale, clip);
                if (underLine && width > 0)
                    renderer.FillRectangle(new Rectangle((int)position.X, (int)(position.Y + lineHeight) - 1, width, 1), color, clip);
                y += lineHeight;
            }
        }

        // Text has no size to stretch to: Stretch places it as Left or Top.
        private static HorizontalAlignment TextAlignment(HorizontalAlignment alignment) =>
            alignment == HorizontalAlignment.Stretch ? HorizontalAlignment.Left : alignment;

        private static VerticalAlignment TextAlignment(VerticalAlignment alignment) =>
            alignment == VerticalAlignment.Stretch ? VerticalAlignment.Top : alignment;
    }
}
