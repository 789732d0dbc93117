/*
 * Implements a touch-polled button that fires MouseDown once when any touch lands in its area, and
 * MouseUp once when no touch remains there. The area is DestRect, or a circle around its center
 * when IsCircle is set. Update must be called every frame, since the state is sampled from
 * TouchPanel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Fenmevan.Gui.Controls
{
    internal class MainScreenButton : IControl
    {
        private float _alpha = 1;
        private Vector2 _center;
        private Rectangle _bounds;
        private bool _buttonDown;

        public event EventHandler MouseDown;
        public event EventHandler MouseUp;

        public Rectangle SourceRect { get; set; }

        public Rectangle DestRect { 
            get { 
                return _bounds; 
            }
            set {
                _bounds = value;
                // The center is recomputed on every assignment using integer division. Example: X
                // 10 and Width 41 give a center X of 30.
                _center = new Vector2(_bounds.X + _bounds.Width / 2, _bounds.Y + _bounds.Height / 2);
            } 
        }

        public bool IsCircle { get; set; }

        public Texture2D Texture { get; set; }

        public void Update(GameTime gameTime)
        {
            var state = TouchPanel.GetState();
            // Becomes true if any current touch is inside the area. It lets MouseUp fire only
            // after every touch has left.
            bool b = false;
            foreach (var touch in state)
            {
                
                if ((IsCircle && IsWithinCircle(touch.Position)) ||
                    !IsCircle && DestRect.Contains(touch.Position))
                {
                    if (!_buttonDown)
                    {
                        _buttonDown = true;
                        MouseDown?.Invoke(this, EventArgs.Empty);
                    }
                    b = true;
                }
            }
            if (!b && _buttonDown)
            {
                MouseUp?.Invoke(this, EventArgs.Empty);
                _buttonDown = false;
            }
        }

        private bool IsWithinCircle(Vector2 position)
        {
            // Compares squared distances, so the radius used is the full width. Example: with
            // width 100 and center (50,50), a touch at (120,50) is 70 away and counts as inside.
            return Math.Pow(position.X - _center.X, 2) + Math.Pow(position.Y - _center.Y, 2) < Math.Pow(_bounds.Width, 2);
        }
    
        public float Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                _alpha = value;
            }
        }
    }
}
