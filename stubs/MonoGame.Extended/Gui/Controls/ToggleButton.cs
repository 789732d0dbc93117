// Replacement of MonoGame.Extended written for this project: a button that stays checked or
// unchecked; a click flips it before Clicked is raised.
using System;

namespace MonoGame.Extended.Gui.Controls
{
    public class ToggleButton : Button
    {
        private bool _isChecked;

        /// <summary>
        /// Every change raises CheckedStateChanged, from a click or from code.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                CheckedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedStateChanged;

        internal override bool IsHighlighted => IsPressed || IsChecked;

        internal override void OnClick(IGuiContext context)
        {
            IsPressed = false;
            IsChecked = !IsChecked;
            Click();
        }
    }
}
