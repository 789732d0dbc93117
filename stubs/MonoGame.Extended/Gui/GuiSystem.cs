// Replacement of MonoGame.Extended written for this project: the Gui of the game. It holds the
// screens, lays out and updates the visible ones, draws them through its renderer, and routes
// mouse, touch and keyboard input to the active screen and the control under the pointer.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.ViewportAdapters;

namespace MonoGame.Extended.Gui
{
    public class GuiSystem : IGuiContext
    {
        private readonly MouseListener _mouseListener;
        private readonly TouchListener _touchListener;
        private ViewportAdapter _viewportAdapter;
        private IKeyboardListener _keyboardListener;
        private Screen _activeScreen;
        private Control _focusedControl;
        // The control the pointer went down on, and where the pointer is while it is down.
        private Control _pressedControl;
        private Point? _pointerPosition;
        private int _touchId = -1;
        // Once a touch has been seen the mouse is ignored: a touch screen (or the mouse acting as
        // one) would otherwise press everything twice.
        private bool _usesTouch;
        private volatile bool _isSuspended;

        public GuiSystem(ViewportAdapter viewportAdapter, IGuiRenderer renderer)
        {
            _viewportAdapter = viewportAdapter;
            Renderer = renderer;
            Screens = new ScreenCollection(this);

            _mouseListener = new MouseListener(viewportAdapter);
            _mouseListener.MouseDown += (s, e) => { if (!_usesTouch && e.Button == MouseButton.Left) OnPointerDown(e.Position); };
            _mouseListener.MouseMoved += (s, e) => { if (!_usesTouch) OnPointerMoved(e.Position); };
            _mouseListener.MouseUp += (s, e) => { if (!_usesTouch && e.Button == MouseButton.Left) OnPointerUp(e.Position); };

            _touchListener = new TouchListener(viewportAdapter);
            _touchListener.TouchStarted += (s, e) =>
            {
                _usesTouch = true;
                if (_touchId != -1) return;
                _touchId = e.RawTouchLocation.Id;
                // A press the mouse began in the same frame (the mouse acting as the touch screen) is
                // taken over by the touch, not pressed twice.
                if (!_pointerPosition.HasValue)
                    OnPointerDown(e.Position);
            };
            _touchListener.TouchMoved += (s, e) => { if (e.RawTouchLocation.Id == _touchId) OnPointerMoved(e.Position); };
            _touchListener.TouchEnded += (s, e) =>
            {
                if (e.RawTouchLocation.Id != _touchId) return;
                _touchId = -1;
                OnPointerUp(e.Position);
            };
        }

        public ScreenCollection Screens { get; }
        public IGuiRenderer Renderer { get; private set; }

        public BitmapFont DefaultFont => Skin.Default?.DefaultFont;

        /// <summary>
        /// The Gui's area, in virtual coordinates.
        /// </summary>
        internal Rectangle BoundingRectangle => new Rectangle(0, 0, _viewportAdapter.VirtualWidth, _viewportAdapter.VirtualHeight);

        /// <summary>
        /// The screen that takes input. When none is set, or the one set was removed, it is the
        /// topmost visible screen, else the first screen.
        /// </summary>
        public Screen ActiveScreen
        {
            get
            {
                var active = _activeScreen;
                if (active != null)
                    return active;
                var screens = Screens.ToList();
                return screens.LastOrDefault(s => s.IsVisible) ?? screens.FirstOrDefault();
            }
            set => _activeScreen = value;
        }

        /// <summary>
        /// The control that takes typed keys; it is marked focused, the one before it no more.
        /// </summary>
        public Control FocusedControl
        {
            get => _focusedControl;
            set
            {
                var previous = _focusedControl;
                if (previous == value) return;
                if (previous != null)
                    previous.IsFocused = false;
                _focusedControl = value;
                if (value != null)
                    value.IsFocused = true;
            }
        }

        /// <summary>
        /// While suspended the Gui takes no input and updates no screen, so a packet handler can
        /// rework the screens; drawing goes on.
        /// </summary>
        public bool IsSuspended => _isSuspended;

        public void Suspend()
        {
            _isSuspended = true;
        }

        public void Resume()
        {
            _isSuspended = false;
        }

        /// <summary>
        /// Takes key presses and typed characters from the listener; null detaches the keyboard.
        /// </summary>
        public void SetKeyboard(IKeyboardListener listener)
        {
            var previous = _keyboardListener;
            if (previous != null)
            {
                previous.KeyPressed -= OnKeyPressed;
                previous.KeyTyped -= OnKeyTyped;
            }
            _keyboardListener = listener;
            if (listener != null)
            {
                listener.KeyPressed += OnKeyPressed;
                listener.KeyTyped += OnKeyTyped;
            }
        }

        /// <summary>
        /// Takes the new adapter (input mapping, Gui area) and renderer, then lays out and
        /// initializes every screen for it.
        /// </summary>
        public void ResetViewPortAdapter(ViewportAdapter viewportAdapter, IGuiRenderer renderer)
        {
            _viewportAdapter = viewportAdapter;
            _mouseListener.ViewportAdapter = viewportAdapter;
            _touchListener.ViewportAdapter = viewportAdapter;
            Renderer = renderer;
            foreach (var screen in Screens)
            {
                screen.RequestLayout();
                screen.Initialize(this);
            }
        }

        public void Update(GameTime gameTime)
        {
            if (_isSuspended) return;

            _keyboardListener?.Update(gameTime);
            _touchListener.Update(gameTime);
            _mouseListener.Update(gameTime);
            if (_pointerPosition.HasValue)
                ActiveScreen?.OnPointerHold(new PointerEventArgs(_pointerPosition.Value, MouseButton.Left));

            foreach (var screen in Screens)
            {
                if (!screen.IsVisible) continue;
                if (screen.IsLayoutRequired)
                    screen.Layout(this, BoundingRectangle);
                screen.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the visible screens in list order (later ones on top), then an open drop-down,
        /// between one Begin and End of the renderer.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            var renderer = Renderer;
            renderer.Begin();
            try
            {
                foreach (var screen in Screens)
                    if (screen.IsVisible)
                        screen.Draw(gameTime);

                var comboBox = OpenComboBox;
                if (comboBox != null && comboBox.Root == ActiveScreen?.Content)
                    comboBox.DrawDropDown(this, renderer);
            }
            finally
            {
                renderer.End();
            }
        }

        /// <summary>
        /// The deepest visible control of the active screen under the point; the screen's content
        /// itself when no control inside it is hit; null without content.
        /// </summary>
        public Control FindControlAtPoint(Point point)
        {
            var content = ActiveScreen?.Content;
            if (content == null) return null;
            return HitTest(content, point, BoundingRectangle) ?? content;
        }

        // The drop-down list that is open, drawn above and hit before everything else.
        internal ComboBox OpenComboBox { get; set; }

        internal bool IsActive(Screen screen)
        {
            return _activeScreen == screen;
        }

        internal void OnScreenRemoved(Screen screen)
        {
            if (_activeScreen == screen)
                _activeScreen = null;
        }

        private static Control HitTest(Control control, Point point, Rectangle clip)
        {
            if (!control.IsVisible) return null;
            var bounds = control.BoundingRectangle;
            var padding = control.ClipPadding;
            var ownClip = Rectangle.Intersect(clip, new Rectangle(bounds.X + padding.Left, bounds.Y + padding.Top,
                bounds.Width - padding.Width, bounds.Height - padding.Height));
            foreach (var child in control.Children.Reverse())
            {
                var hit = HitTest(child, point, ownClip);
                if (hit != null)
                    return hit;
            }
            return ownClip.Contains(point) && bounds.Contains(point) ? control : null;
        }

        private void OnPointerDown(Point position)
        {
            var screen = ActiveScreen;
            if (screen == null || !screen.IsVisible) return;
            _pointerPosition = position;
            var args = new PointerEventArgs(position, MouseButton.Left);

            var comboBox = OpenComboBox;
            if (comboBox != null)
            {
                OpenComboBox = null;
                if (comboBox.DropDownRectangle.Contains(position))
                {
                    comboBox.SelectAt(position);
                    _pressedControl = null;
                    return;
                }
                if (comboBox.BoundingRectangle.Contains(position))
                {
                    _pressedControl = null;
                    return;
                }
            }

            screen.OnPointerDown(args);
            var control = FindControlAtPoint(position);
            _pressedControl = control;
            for (var c = control; c != null; c = c.Parent)
                (c as SliderPanel)?.BeginDrag(position);
            if (control != null && control.IsEnabled)
                control.OnPointerDown(this, args);
        }

        private void OnPointerMoved(Point position)
        {
            if (!_pointerPosition.HasValue || _pointerPosition.Value == position) return;
            _pointerPosition = position;
            var screen = ActiveScreen;
            if (screen == null || !screen.IsVisible) return;
            var args = new PointerEventArgs(position, MouseButton.Left);

            for (var c = _pressedControl; c != null; c = c.Parent)
                (c as SliderPanel)?.Drag(this, position);
            var control = FindControlAtPoint(position);
            if (control != null && control.IsEnabled)
                control.OnPointerMove(this, args);
            screen.RaisePointerMoved(args);
        }

        /// <summary>
        /// The control under the pointer gets the release; if the pointer went down on it too,
        /// it is clicked and takes the focus; then the screen gets the release.
        /// </summary>
        private void OnPointerUp(Point position)
        {
            if (!_pointerPosition.HasValue) return;
            _pointerPosition = null;
            var pressed = _pressedControl;
            _pressedControl = null;
            var screen = ActiveScreen;
            if (screen == null || !screen.IsVisible) return;
            var args = new PointerEventArgs(position, MouseButton.Left);

            var control = FindControlAtPoint(position);
            if (control != null && control.IsEnabled)
                control.OnPointerUp(this, args);
            if (pressed != null)
            {
                if (pressed == control && control.IsEnabled)
                {
                    FocusedControl = control;
                    control.OnClick(this);
                }
                else
                    pressed.OnPointerLeave();
                for (var c = pressed; c != null; c = c.Parent)
                    (c as SliderPanel)?.EndDrag(this);
            }
            screen.OnPointerUp(args);
            screen.RaisePointerUp(args);
        }

        private void OnKeyPressed(object sender, KeyboardEventArgs args)
        {
            var screen = ActiveScreen;
            FocusedControl?.OnKeyPressed(this, args);
            if (screen != null && screen.IsVisible)
                screen.OnKeyPressed(args);
        }

        private void OnKeyTyped(object sender, KeyboardEventArgs args)
        {
            FocusedControl?.OnKeyTyped(this, args);
        }
    }
}
