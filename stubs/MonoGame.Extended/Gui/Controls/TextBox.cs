// Replacement of MonoGame.Extended written for this project: a one-line text field. While it is
// the Gui's focused control it takes typed characters and editing keys from the keyboard
// listener; the game's soft keyboard hands it characters through CharacterAdded.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Input.InputListeners;

namespace MonoGame.Extended.Gui.Controls
{
    public class TextBox : Control
    {
        // The caret shows for half of each second.
        private const float CaretBlink = 0.5f;

        private string _text = string.Empty;
        private int _selectionStart;
        private float _caretTime;

        public TextBox()
        {
            HorizontalTextAlignment = HorizontalAlignment.Left;
        }

        /// <summary>
        /// A change raises TextChanged; the caret stays within the text.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                value = value ?? string.Empty;
                if (_text == value) return;
                _text = value;
                if (_selectionStart > value.Length)
                    _selectionStart = value.Length;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The caret: the index in Text where typed characters go.
        /// </summary>
        public int SelectionStart
        {
            get => _selectionStart;
            set => _selectionStart = MathHelper.Clamp(value, 0, _text.Length);
        }

        /// <summary>
        /// Shown in place of each character (passwords).
        /// </summary>
        public char? PasswordCharacter { get; set; }

        /// <summary>
        /// The most characters the box takes; 0 for no limit.
        /// </summary>
        public int MaxLength { get; set; }
        public int MinLength { get; set; }

        /// <summary>
        /// Takes digits only.
        /// </summary>
        public bool IsNumeric { get; set; }

        public event EventHandler TextChanged;

        /// <summary>
        /// Raised for every key that goes down while the box has the focus.
        /// </summary>
        public event EventHandler<KeyboardEventArgs> KeyPressed;

        public void Focus()
        {
            IsFocused = true;
        }

        /// <summary>
        /// Inserts the characters at the caret and moves the caret past them; characters the box
        /// does not take (beyond MaxLength, non-digits when numeric) are dropped.
        /// </summary>
        public void CharacterAdded(string characters)
        {
            var text = _text;
            var caret = _selectionStart;
            foreach (var c in characters)
            {
                if (IsNumeric && !char.IsDigit(c)) continue;
                if (MaxLength > 0 && text.Length >= MaxLength) break;
                text = text.Insert(caret, c.ToString());
                caret++;
            }
            _selectionStart = caret;
            Text = text;
        }

        public override Size GetContentSize(IGuiContext context)
        {
            var font = Font ?? context?.DefaultFont;
            var text = MeasureText(font, DisplayText);
            return new Size(text.Width, font?.LineHeight ?? 0);
        }

        public override void Update(IGuiContext context, float deltaSeconds)
        {
            _caretTime = (_caretTime + deltaSeconds) % (CaretBlink * 2);
            base.Update(context, deltaSeconds);
        }

        /// <summary>
        /// A tap puts the caret at the end of the text, before the tap's handlers (the soft
        /// keyboard takes the caret from the box) run.
        /// </summary>
        public override bool OnPointerDown(IGuiContext context, PointerEventArgs args)
        {
            _selectionStart = _text.Length;
            return base.OnPointerDown(context, args);
        }

        internal override void OnKeyPressed(IGuiContext context, KeyboardEventArgs args)
        {
            KeyPressed?.Invoke(this, args);
        }

        /// <summary>
        /// Typed characters and the editing keys; both repeat while the key is held.
        /// </summary>
        internal override void OnKeyTyped(IGuiContext context, KeyboardEventArgs args)
        {
            if (!IsEnabled) return;
            switch (args.Key)
            {
                case Keys.Back:
                    if (_selectionStart > 0)
                    {
                        _selectionStart--;
                        Text = _text.Remove(_selectionStart, 1);
                    }
                    return;
                case Keys.Delete:
                    if (_selectionStart < _text.Length)
                        Text = _text.Remove(_selectionStart, 1);
                    return;
                case Keys.Left:
                    SelectionStart--;
                    return;
                case Keys.Right:
                    SelectionStart++;
                    return;
                case Keys.Home:
                    SelectionStart = 0;
                    return;
                case Keys.End:
                    SelectionStart = _text.Length;
                    return;
            }
            if (args.Character.HasValue && !char.IsControl(args.Character.Value))
                CharacterAdded(args.Character.Value.ToString());
        }

        private string DisplayText => PasswordCharacter.HasValue ? new string(PasswordCharacter.Value, _text.Length) : _text;

        /// <summary>
        /// The text from its left edge, shifted left when the caret would pass the right edge.
        /// </summary>
        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            var font = Font ?? context.DefaultFont;
            if (font == null) return;
            var content = ContentRectangle;
            var textClip = Rectangle.Intersect(clip, content);
            var display = DisplayText;
            var caretX = (int)font.MeasureString(display.Substring(0, Math.Min(_selectionStart, display.Length)), TextScale).Width;
            var scroll = Math.Max(0, caretX - content.Width + 2);
            var target = new Rectangle(content.X - scroll, content.Y, content.Width + scroll, content.Height);
            var color = IsEnabled ? TextColor : TextColor * 0.5f;
            DrawTextBlock(renderer, font, display, target, color, textClip);

            if (IsFocused && _caretTime < CaretBlink)
            {
                var lineHeight = (int)(font.LineHeight * TextScale.Y);
                var top = LayoutHelper.AlignRectangle(HorizontalAlignment.Left,
                    VerticalTextAlignment == VerticalAlignment.Stretch ? VerticalAlignment.Top : VerticalTextAlignment,
                    new Size(0, lineHeight), content).Y;
                renderer.FillRectangle(new Rectangle(target.X + caretX + (int)TextOffset.X, top + (int)TextOffset.Y, 1, lineHeight), color, textClip);
            }
        }
    }
}
