// Replacement of MonoGame.Extended written for this project: turns the keyboard's state into key events.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MonoGame.Extended.Input.InputListeners
{
    public interface IKeyboardListener
    {
        /// <summary>Once when a key goes down.</summary>
        event EventHandler<KeyboardEventArgs> KeyPressed;
        /// <summary>When a key goes down, then again while it is held, if the settings repeat.</summary>
        event EventHandler<KeyboardEventArgs> KeyTyped;
        event EventHandler<KeyboardEventArgs> KeyReleased;

        void Update(GameTime gameTime);
    }

    public class KeyboardListenerSettings
    {
        public bool RepeatPress { get; set; } = true;
        public int InitialDelayMilliseconds { get; set; } = 800;
        public int RepeatDelayMilliseconds { get; set; } = 50;
    }

    public class KeyboardListener : IKeyboardListener
    {
        private readonly KeyboardListenerSettings _settings;
        private Keys[] _previousKeys = new Keys[0];
        private Keys _repeatKey = Keys.None;
        private double _repeatAt;

        public KeyboardListener(KeyboardListenerSettings settings = null)
        {
            _settings = settings ?? new KeyboardListenerSettings();
        }

        public event EventHandler<KeyboardEventArgs> KeyPressed;
        public event EventHandler<KeyboardEventArgs> KeyTyped;
        public event EventHandler<KeyboardEventArgs> KeyReleased;

        public void Update(GameTime gameTime)
        {
            Update(Keyboard.GetState(), gameTime.TotalGameTime.TotalMilliseconds);
        }

        /// <summary>
        /// Compares the state with the last one. now is the time in milliseconds; the last key
        /// that went down repeats after the initial delay, then every repeat delay.
        /// </summary>
        public void Update(KeyboardState state, double now)
        {
            var keys = state.GetPressedKeys();
            foreach (var key in _previousKeys.Except(keys))
            {
                KeyReleased?.Invoke(this, new KeyboardEventArgs(key, state));
                if (key == _repeatKey)
                    _repeatKey = Keys.None;
            }
            foreach (var key in keys.Except(_previousKeys))
            {
                var args = new KeyboardEventArgs(key, state);
                KeyPressed?.Invoke(this, args);
                KeyTyped?.Invoke(this, args);
                _repeatKey = key;
                _repeatAt = now + _settings.InitialDelayMilliseconds;
            }
            if (_settings.RepeatPress && _repeatKey != Keys.None && now >= _repeatAt)
            {
                KeyTyped?.Invoke(this, new KeyboardEventArgs(_repeatKey, state));
                _repeatAt = now + _settings.RepeatDelayMilliseconds;
            }
            _previousKeys = keys;
        }
    }
}
