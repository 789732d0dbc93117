// Stand-in for Android.App: the activity that Android creates and drives through its lifecycle, the
// application object and alert dialogs. The Android host (stubs/AndroidHost) calls the lifecycle.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Manifest entries for the activity; on Android the build writes them into the manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
    }

    public enum Result
    {
    }

    public class Activity : Context
    {
        private static readonly Application App = new Application();

        public Application Application => App;

        public WindowManager WindowManager { get; } = new WindowManager();

        /// <summary>
        /// The view that holds the focus, the one the soft keyboard types into.
        /// </summary>
        public View CurrentFocus { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// The focused view does nothing with a key, so the key is left unhandled.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            return false;
        }

        /// <summary>
        /// The game's window is the whole screen on the desktop, so there is nothing to lay out.
        /// </summary>
        public virtual void SetContentView(View view)
        {
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
        }

        /// <summary>
        /// The activity's thread is the one the game runs on, and the launcher asks from there.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        /// <summary>
        /// Leaving the foreground pauses the activity.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            OnPause();
            return true;
        }
    }

    public class AlertDialog
    {
        /// <summary>
        /// Nobody is there to read the dialog: it is written to the console and its button is
        /// pressed at once.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private string _title;
            private string _message;
            private string _button;
            private EventHandler<DialogClickEventArgs> _handler;

            public Builder(Context context)
            {
            }

            public void SetTitle(string title)
            {
                _title = title;
            }

            public void SetMessage(string message)
            {
                _message = message;
            }

            public void SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _button = text;
                _handler = handler;
            }

            public void Show()
            {
                Console.WriteLine("AlertDialog: " + _title + ": " + _message + " [" + _button + "]");
                _handler?.Invoke(this, new DialogClickEventArgs());
            }
        }
    }
}
