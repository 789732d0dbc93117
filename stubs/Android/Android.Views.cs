// Stand-in for Android.Views and Android.Views.InputMethods: views, key events, the display and the
// soft keyboard.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Microsoft.Xna.Framework.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// The desktop shows one window, so no token is needed to name it.
        /// </summary>
        public IBinder WindowToken => null;

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        public bool RequestFocus()
        {
            if (Context is Activity activity)
                activity.CurrentFocus = this;
            return true;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            return false;
        }

        /// <summary>
        /// Sees a key before the soft keyboard does.
        /// </summary>
        public virtual bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public interface IOnKeyListener
        {
            bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }

        // Of the keys here only Enter and Tab type a character.
        public int UnicodeChar => KeyCode == Keycode.Enter ? '\n' : KeyCode == Keycode.Tab ? '\t' : 0;
    }

    public enum Keycode
    {
        Back = 4,
        Power = 26,
        Tab = 61,
        Enter = 66,
        Del = 67,
        ForwardDel = 112
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    [Flags]
    public enum GravityFlags
    {
        Bottom = 80
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class WindowManager : Java.Lang.Object
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>
    /// The screen the game's window fills; the desktop has no system bars, so the app's area is the
    /// whole screen.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        public void GetRealSize(Point outSize)
        {
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            outSize.X = mode.Width;
            outSize.Y = mode.Height;
        }

        public void GetRectSize(Rect outSize)
        {
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            outSize.Right = mode.Width;
            outSize.Bottom = mode.Height;
        }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>
    /// The soft keyboard. A forced show stays until it is hidden without ImplicitOnly.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        private bool _forced;

        /// <summary>
        /// Whether the keyboard is up; the host types into the focused view only then.
        /// </summary>
        public bool IsShown { get; private set; }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            if (IsShown)
            {
                HideSoftInputFromWindow(null, hideFlags);
                return;
            }
            IsShown = true;
            _forced = showFlags == ShowFlags.Forced;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (!IsShown || flags == HideSoftInputFlags.ImplicitOnly && _forced)
                return false;
            IsShown = false;
            return true;
        }
    }

    public enum ShowFlags
    {
        Forced = 2
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    public enum ImeAction
    {
        Done = 6
    }
}
