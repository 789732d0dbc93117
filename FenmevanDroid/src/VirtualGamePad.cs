/*
 * Provides an on-screen gamepad driven by the touch panel. Update runs once per frame: it picks
 * the finger inside a circle around ScreenRect, keeps following that finger even after it leaves
 * the circle, and clamps its position to ScreenRect. LeftDPad turns that clamped position into a
 * one-axis direction. When no finger is held, Alpha fades toward half opacity. Setting ScreenRect
 * recomputes the squared touch radius, so it must be set before touches are tested.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Fenmevan.Gui.Controls;
using System;

namespace Fenmevan.Droid
{
    public class VirtualGamePad : IGamePad
    {
        /// <summary>
        /// The touch currently steering the pad, matched across frames by Id.
        /// </summary>
        TouchLocation? _leftTouch;

        public Rectangle SourceRect {
            get { return _rect; }
            set {
                _rect = value;
            }
        }

        public Rectangle DestRect { get; set; }

        public Rectangle ScreenRect { get {
                return _screenRect;
            } set {
                _screenRect = value;
                OnBoundsSet();
            }
        }

        public Texture2D Texture { get; set; }

        public Vector2? DPadTouchLocation { get; private set; }

        public Vector2? RightThumbstickCenter { get; private set; }

        private Rectangle _rect;
        private Rectangle _screenRect;
        private int _leftId = -1;
        /// <summary>
        /// Stored squared, so the test in Update needs no square root.
        /// </summary>
        private float _radius;
        public float Alpha { get; set; } = 1.0f;

        public Vector2 LeftDPad
        {
            get
            {
                // If DPadTouchLocation has value, return that. Otherwise, return zero.
                if (!DPadTouchLocation.HasValue)
                    return Vector2.Zero;

                var dpad = ScreenRect.Center.ToVector2() - DPadTouchLocation.Value;

                // Ensure the player can't go any faster than top speed
                if (dpad.LengthSquared() > 1.0f)
                    dpad.Normalize();

                
                // The larger component wins and becomes a unit step; equal components choose the
                // vertical axis. Example: center (100,100), touch (130,110) gives (-30,-10), so
                // the result is (1,0), pointing right toward the touch. A touch exactly at the
                // center gives (0,0).
                if (Math.Abs(dpad.X) > Math.Abs(dpad.Y))
                {
                    dpad.Y = 0;
                    dpad.X = -Math.Sign(dpad.X);
                }
                else
                {
                    dpad.X = 0;
                    dpad.Y = -Math.Sign(dpad.Y);
                }

                return dpad;
            }
        }

        void OnBoundsSet()
        {
            // Width/2 is integer division before the 10% margin. Example: width 200 gives 110,
            // stored as 12100; width 101 gives 50*1.1 = 55, stored as 3025.
            _radius = ScreenRect.Width /2 * 1.1f;
            _radius *= _radius;
        }

        public Vector2 RightThumbstick
        {
            get
            {
                // If RightThumbstickCenter has value,
                if (RightThumbstickCenter.HasValue)
                {
                    // The vector points from the stored center to DestRect's center and is clamped
                    // to length 1; shorter vectors pass unchanged.
                    var resultant = DestRect.Center.ToVector2() - RightThumbstickCenter.Value;

                    // Ensure the player can't go any faster than top speed
                    if (resultant.LengthSquared() > 1.0f)
                        resultant.Normalize();

                    return resultant;
                }
                else
                {
                    // RightThumbstickCenter doesn't have a value. Return zero.
                    return Vector2.Zero;
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            // Until GameConfig is ready, nothing is read and the previous pad state stays as it
            // was.
            if (!GameConfig.IsInitialized)
                return;

            var list = TouchPanel.GetState();

            if (list.Count == 0)
                _leftTouch = null;

            foreach (var t in list)
            {
                // Squared distance from the circle center compared to the squared radius; when
                // several fingers are inside, the last one listed wins and the pad becomes fully
                // opaque.
                if ((t.Position.X - ScreenRect.Center.X) * (t.Position.X - ScreenRect.Center.X) +
                    (t.Position.Y - ScreenRect.Center.Y) * (t.Position.Y - ScreenRect.Center.Y) < _radius)
                {
                    _leftTouch = t;
                    Alpha = 1;
                }
                else if (_leftTouch.HasValue)
                {
                    // A finger that started in the circle keeps control while dragged outside it.
                    if (_leftTouch.Value.Id == t.Id)
                        _leftTouch = t;
                }
            }
            // A lifted finger is dropped too, whether its release was seen here or only by another
            // reader of the touch state this frame.
            if (_leftTouch.HasValue && (_leftTouch.Value.State == TouchLocationState.Released || !list.FindById(_leftTouch.Value.Id, out _)))
                _leftTouch = null;
            if (_leftTouch.HasValue)
            {
                // Clamping keeps the reported point on ScreenRect even when the finger is far
                // outside it.
                float X = _leftTouch.Value.Position.X;
                float Y = _leftTouch.Value.Position.Y;
                if (X > ScreenRect.Right)
                    X = ScreenRect.Right;
                if (X < ScreenRect.Left)
                    X = ScreenRect.Left;
                if (Y < ScreenRect.Top)
                    Y = ScreenRect.Top;
                if (Y > ScreenRect.Bottom)
                    Y = ScreenRect.Bottom;
                DPadTouchLocation = new Vector2(X, Y);
                _leftId = _leftTouch.Value.Id;
            }
            else
            {
                DPadTouchLocation = null;
                // Fades 0.01 per update and stops once Alpha reaches 0.5 or just below it.
                if(Alpha > 0.5)
                    Alpha -= 0.01f;
                _leftId = -1;
            }
        }

        public void ResetLayout()
        {
            int size = DestRect.Size.X;
            // Keeps the current size and makes the pad square, anchored 10 pixels from the left
            // with a 20-pixel bottom margin. Example: GuiHeight 480 and size 100 give a top edge
            // at y=360.
            DestRect = new Rectangle(10, GameConfig.GuiHeight - size - 20, size, size);
        }
    }
}
