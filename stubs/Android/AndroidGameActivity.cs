// Stand-in for MonoGame-Android's part of the activity: AndroidGameActivity, the activity a game runs
// in, and Game.Activity, through which the game reaches it. DesktopGL stands in for the rest; the
// Back key, which MonoGame-Android hands to the game as the game pad's Back button, is pressed on a
// virtual game pad of DesktopGL's SDL.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.App;
using Android.OS;
using Android.Views;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Activity
    {
        private delegate int AttachVirtual(int type, int axes, int buttons, int hats);
        private delegate IntPtr OpenJoystick(int index);
        private delegate int SetVirtualButton(IntPtr joystick, int button, byte value);
        private delegate void UpdateJoysticks();

        private const int GameControllerType = 1, ButtonCount = 15, BackButton = 4;
        private IntPtr _gamePad;
        private SetVirtualButton _setButton;
        private UpdateJoysticks _update;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Game.Activity = this;
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// MonoGame-Android's game pad is there from the start: the virtual one is attached when the
        /// activity starts, so DesktopGL has opened it by the first Back key.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            AttachGamePad();
        }

        private void AttachGamePad()
        {
            if (_setButton != null)
                return;
            var sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            T Function<T>(string name) => Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(sdl, name));
            _gamePad = Function<OpenJoystick>("SDL_JoystickOpen")(Function<AttachVirtual>("SDL_JoystickAttachVirtual")(GameControllerType, 6, ButtonCount, 0));
            _setButton = Function<SetVirtualButton>("SDL_JoystickSetVirtualButton");
            _update = Function<UpdateJoysticks>("SDL_JoystickUpdate");
        }

        /// <summary>
        /// A Back key the activity leaves unhandled holds the game pad's Back button down until it is
        /// released. SDL takes a virtual pad's buttons in when it pumps events, once at the start of
        /// a frame, so a press is taken in at once: a release in the same frame then reaches the pad
        /// at the next frame's start, after this frame has read the press, as MonoGame-Android keeps
        /// a Back press until the game has read it.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (base.DispatchKeyEvent(e))
                return true;
            if (e.KeyCode != Keycode.Back)
                return false;
            AttachGamePad();
            _setButton(_gamePad, BackButton, (byte)(e.Action == KeyEventActions.Down ? 1 : 0));
            if (e.Action == KeyEventActions.Down)
                _update();
            return true;
        }
    }

    public static class GameActivity
    {
        private static AndroidGameActivity _activity;

        extension(Game)
        {
            public static AndroidGameActivity Activity
            {
                get { return _activity; }
                set { _activity = value; }
            }
        }
    }
}
