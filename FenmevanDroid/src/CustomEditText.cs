/*
 * An EditText that reports a released back key through BackPressed before the input method can
 * consume it.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Fenmevan.Droid
{
    public class CustomEditText : EditText
    {
        public EventHandler BackPressed;
        public CustomEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        { }

        public CustomEditText(Context context) : base(context)
        { }

        public CustomEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        { }
        /// <summary>
        /// Fires only on key-up so one press raises one event, then returns the result of
        /// DispatchKeyEvent in place of the base pre-IME handling.
        /// </summary>
        public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.Action == KeyEventActions.Up && e.KeyCode == Keycode.Back)
            {
                BackPressed?.Invoke(this, EventArgs.Empty);
            }
            return DispatchKeyEvent(e);
        }
    }
}
