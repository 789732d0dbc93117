// Replacement of MonoGame.Extended written for this project: a game component that needs no Game
// to be built, updated and drawn by whoever holds it.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended
{
    public abstract class SimpleDrawableGameComponent : IGameComponent, IUpdateable, IDrawable
    {
        private bool _isEnabled = true;
        private bool _isVisible = true;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool IUpdateable.Enabled => IsEnabled;
        bool IDrawable.Visible => IsVisible;
        /// <summary>
        /// In this stub both orders are fixed at 0 and their change events drop every handler,
        /// while in MonoGame.Extended both orders can be set and raise their change events.
        /// </summary>
        public int UpdateOrder => 0;
        public int DrawOrder => 0;

        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> VisibleChanged;
        event EventHandler<EventArgs> IUpdateable.UpdateOrderChanged { add { } remove { } }
        event EventHandler<EventArgs> IDrawable.DrawOrderChanged { add { } remove { } }

        public virtual void Initialize()
        {
        }

        public abstract void Update(GameTime gameTime);
        public abstract void Draw(GameTime gameTime);
    }
}
