// Replacement of MonoGame.Extended written for this project: one screen or dialog of the Gui, a
// tree of controls under Content.
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;

namespace MonoGame.Extended.Gui
{
    public class Screen : IDisposable
    {
        private Control _content;
        private bool _isLayoutRequired;

        public Screen()
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// The root control; setting it asks for a layout.
        /// </summary>
        public Control Content
        {
            get => _content;
            set
            {
                _content = value;
                _isLayoutRequired = true;
            }
        }

        /// <summary>
        /// Visible screens are updated and drawn, in the order of the Gui's list.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// The Gui whose list holds the screen; null while it is in none.
        /// </summary>
        public GuiSystem Parent { get; internal set; }

        public bool IsLayoutRequired => _isLayoutRequired || (_content?.IsLayoutRequired ?? false);

        /// <summary>
        /// Fills the screen behind its content; transparent fills nothing.
        /// </summary>
        public Color BackgroundColor { get; set; }

        public event EventHandler<PointerEventArgs> PointerUp;
        public event EventHandler<PointerEventArgs> PointerMoved;

        /// <summary>
        /// Makes the screen visible and the one that takes input.
        /// </summary>
        public virtual void Show()
        {
            IsVisible = true;
            var parent = Parent;
            if (parent != null)
                parent.ActiveScreen = this;
        }

        /// <summary>
        /// Makes the screen invisible; if it was taking input, it stops, and so does its focused
        /// control.
        /// </summary>
        public virtual void Hide()
        {
            IsVisible = false;
            var parent = Parent;
            if (parent != null && parent.IsActive(this))
            {
                parent.ActiveScreen = null;
                parent.FocusedControl = null;
            }
        }

        public T FindControl<T>(string name) where T : Control
        {
            return _content?.FindControl<T>(name);
        }

        public virtual void Initialize(IGuiContext context)
        {
        }

        public virtual void Update(GameTime gameTime)
        {
            var parent = Parent;
            var content = _content;
            if (parent != null && content != null && content.IsVisible)
                content.Update(parent, (float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public virtual void Draw(GameTime gameTime)
        {
            var parent = Parent;
            if (parent != null)
                Draw(parent, parent.Renderer, (float)gameTime.ElapsedGameTime.TotalSeconds, parent.BoundingRectangle);
        }

        /// <summary>
        /// Draws the background and the content, clipped to the rectangle given.
        /// </summary>
        public virtual void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectangle = null)
        {
            if (BackgroundColor.A > 0 && clippingRectangle.HasValue)
                renderer.FillRectangle(clippingRectangle.Value, BackgroundColor);
            var content = _content;
            if (content != null && content.IsVisible)
                content.Draw(context, renderer, deltaSeconds, clippingRectangle);
        }

        public virtual void OnPointerDown(PointerEventArgs e)
        {
        }

        public virtual void OnPointerUp(PointerEventArgs e)
        {
        }

        /// <summary>
        /// Called every update while the pointer is held down.
        /// </summary>
        public virtual void OnPointerHold(PointerEventArgs e)
        {
        }

        /// <summary>
        /// A key went down while the screen takes input (after the focused control had it).
        /// </summary>
        public virtual void OnKeyPressed(KeyboardEventArgs e)
        {
        }

        /// <summary>
        /// A screen holds nothing to release; it stays usable and may be shown again.
        /// </summary>
        public virtual void Dispose()
        {
        }

        internal void RaisePointerUp(PointerEventArgs e)
        {
            PointerUp?.Invoke(this, e);
        }

        internal void RaisePointerMoved(PointerEventArgs e)
        {
            PointerMoved?.Invoke(this, e);
        }

        internal void RequestLayout()
        {
            _isLayoutRequired = true;
        }

        /// <summary>
        /// Places the content in the rectangle, honouring its alignment, size and offset, then
        /// lays out the tree under it.
        /// </summary>
        internal void Layout(IGuiContext context, Rectangle rectangle)
        {
            _isLayoutRequired = false;
            var content = _content;
            if (content == null) return;
            LayoutHelper.PlaceControl(context, content, rectangle);
            Control.LayoutTree(context, content);
        }
    }
}
