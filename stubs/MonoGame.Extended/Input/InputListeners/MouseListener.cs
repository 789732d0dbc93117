// Replacement of MonoGame.Extended written for this project: turns the mouse's state into
// button and move events, in the virtual coordinates of a viewport adapter.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.ViewportAdapters;

namespace MonoGame.Extended.Input.InputListeners
{
    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(Point position, MouseButton button)
        {
            Position = position;
            Button = button;
        }

        public Point Position { get; }
        public MouseButton Button { get; }
    }

    public class MouseListener
    {
        private MouseState _previous;

        public MouseListener(ViewportAdapter viewportAdapter = null)
        {
            ViewportAdapter = viewportAdapter;
            _previous = Mouse.GetState();
        }

        /// <summary>Maps window positions to virtual ones; null leaves them as they are.</summary>
        public ViewportAdapter ViewportAdapter { get; set; }

        /// <summary>
        /// This stub raises only down, up and move events, unlike MonoGame.Extended's
        /// MouseListener, which also raises click, double-click, wheel and drag events.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseUp;
        public event EventHandler<MouseEventArgs> MouseMoved;

        public void Update(GameTime gameTime)
        {
            Update(Mouse.GetState());
        }

        public void Update(MouseState state)
        {
            var position = ViewportAdapter?.PointToScreen(state.Position) ?? state.Position;
            if (state.Position != _previous.Position)
                MouseMoved?.Invoke(this, new MouseEventArgs(position, MouseButton.None));
            Raise(_previous.LeftButton, state.LeftButton, MouseButton.Left, position);
            Raise(_previous.MiddleButton, state.MiddleButton, MouseButton.Middle, position);
            Raise(_previous.RightButton, state.RightButton, MouseButton.Right, position);
            _previous = state;
        }

        private void Raise(ButtonState before, ButtonState now, MouseButton button, Point position)
        {
            if (before == now)
                return;
            var handler = now == ButtonState.Pressed ? MouseDown : MouseUp;
            handler?.Invoke(this, new MouseEventArgs(position, button));
        }
    }
}
