// Replacement of MonoGame.Extended written for this project: turns the touch panel's state into
// touch events, in the virtual coordinates of a viewport adapter.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended.ViewportAdapters;

namespace MonoGame.Extended.Input.InputListeners
{
    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(Point position, TouchLocation rawTouchLocation)
        {
            Position = position;
            RawTouchLocation = rawTouchLocation;
        }

        public Point Position { get; }
        public TouchLocation RawTouchLocation { get; }
    }

    public class TouchListener
    {
        public TouchListener(ViewportAdapter viewportAdapter = null)
        {
            ViewportAdapter = viewportAdapter;
        }

        /// <summary>Maps screen positions to virtual ones; null leaves them as they are.</summary>
        public ViewportAdapter ViewportAdapter { get; set; }

        /// <summary>
        /// This stub has no TouchCancelled event, unlike MonoGame.Extended's TouchListener. Touches
        /// in any state other than pressed, moved or released raise nothing.
        /// </summary>
        public event EventHandler<TouchEventArgs> TouchStarted;
        public event EventHandler<TouchEventArgs> TouchMoved;
        public event EventHandler<TouchEventArgs> TouchEnded;

        public void Update(GameTime gameTime)
        {
            Update(TouchPanel.GetState());
        }

        public void Update(TouchCollection touches)
        {
            foreach (var touch in touches)
            {
                var point = touch.Position.ToPoint();
                var args = new TouchEventArgs(ViewportAdapter?.PointToScreen(point) ?? point, touch);
                switch (touch.State)
                {
                    case TouchLocationState.Pressed:
                        TouchStarted?.Invoke(this, args);
                        break;
                    case TouchLocationState.Moved:
                        TouchMoved?.Invoke(this, args);
                        break;
                    case TouchLocationState.Released:
                        TouchEnded?.Invoke(this, args);
                        break;
                }
            }
        }
    }
}
