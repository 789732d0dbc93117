// Stand-in for Android starting the launcher: it creates Activity1 and does what Android would, no
// more. It delivers OnCreate, then OnStart and OnResume when the game's window comes to the front and
// OnPause when it leaves; Escape as the Back key and Sleep as the Power key; the mouse's left button
// as touches; typed text, Backspace and Enter (the action key) as the soft keyboard would, into the
// focused text box while the keyboard is up. It also closes the gaps DesktopGL leaves: the game's
// view is not in its services, no touches reach the touch panel, Game.Run() blocks, so OnCreate
// returns only when the game ends, with no window manager the full-screen window is not put at
// the screen's corner, and the X screen does not turn as a phone's does (the window's size is turned
// in its place).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Fenmevan.Droid;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Fenmevan.AndroidHost
{
    public class HostActivity : Activity1
    {
        private static readonly Dictionary<Keys, Keycode> KeyCodes = new Dictionary<Keys, Keycode>
        {
            { Keys.Escape, Keycode.Back },
            { Keys.Sleep, Keycode.Power }
        };

        private bool _started;

        public static void Main()
        {
            new HostActivity().OnCreate(null);
        }

        public Game Game { get; private set; }

        private InputMethodManager SoftKeyboard => (InputMethodManager)Application.GetSystemService(Context.InputMethodService);

        /// <summary>
        /// On Android the game's constructor puts its view in the game's services, where Activity1 looks
        /// for it just before this call; here the host puts one there and hands it to Activity1.
        /// </summary>
        public override void SetContentView(View view)
        {
            Game = (Game)typeof(Activity1).GetField("_game", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
            view = new View(this);
            Game.Services.AddService(typeof(View), view);
            typeof(Activity1).GetField("_view", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, view);

            new Thread(FeedTouches) { IsBackground = true }.Start();
            TurnWithTheWindow();
            // Run() does not return, so the rest comes from the window.
            Game.Activated += (s, e) =>
            {
                // Android's window fills the screen; a full-screen window is put there by a window
                // manager, which a bare X server does not have.
                Game.Window.Position = Point.Zero;
                if (!_started)
                    OnStart();
                _started = true;
                OnResume();
            };
            Game.Deactivated += (s, e) => OnPause();
            Game.Window.TextInput += (s, e) => Type(e.Character.ToString());
            // A key of Android's is one press, down and up, handed on at its release; the game's
            // keyboard does not see it.
            Game.Window.KeyDown += (s, e) =>
            {
                if (KeyCodes.ContainsKey(e.Key))
                    ((List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Remove(e.Key);
            };
            Game.Window.KeyUp += (s, e) =>
            {
                Key(KeyEventActions.Down, e.Key);
                Key(KeyEventActions.Up, e.Key);
            };
            base.SetContentView(view);
        }

        /// <summary>
        /// A phone turned over turns its screen and the game's window, which fills it, and the game
        /// reads the new size from GraphicsDevice.DisplayMode, which on MonoGame-Android is the
        /// window's size. The X screen does not turn, DesktopGL's display mode stays the X screen's and
        /// SDL holds a full-screen window at that size, so here the window is a plain one that first
        /// fills the X screen (with no window manager it looks the same), it is turned by changing its
        /// size, and the display mode is its size.
        /// </summary>
        private void TurnWithTheWindow()
        {
            var graphics = (GraphicsDeviceManager)Game.Services.GetService<IGraphicsDeviceManager>();
            var screen = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            graphics.PreparingDeviceSettings += (s, e) => e.GraphicsDeviceInformation.PresentationParameters.IsFullScreen = false;
            graphics.PreferredBackBufferWidth = screen.Width;
            graphics.PreferredBackBufferHeight = screen.Height;
            graphics.ApplyChanges();

            var sdl = typeof(Game).Assembly;
            var displayMode = sdl.GetType("Sdl+Display").GetField("SDL_GetCurrentDisplayMode", BindingFlags.Static | BindingFlags.NonPublic);
            var windowSize = (Delegate)sdl.GetType("Sdl+Window").GetField("GetSize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            var parameters = displayMode.FieldType.GetMethod("Invoke").GetParameters();
            var mode = Expression.Parameter(parameters[1].ParameterType);
            displayMode.SetValue(null, Expression.Lambda(displayMode.FieldType, Expression.Block(
                Expression.Invoke(Expression.Constant(windowSize), Expression.Constant(Game.Window.Handle), Expression.Field(mode, "Width"), Expression.Field(mode, "Height")),
                Expression.Constant(0)), Expression.Parameter(parameters[0].ParameterType), mode).Compile());
        }

        /// <summary>
        /// The mouse is the touch screen: DesktopGL hands no touches to the touch panel, so once a frame
        /// the left button's presses, drags and releases go there as MonoGame-Android's view hands on a
        /// finger's. The place is SDL's mouse state of the window, which follows every motion the
        /// window gets: Mouse.GetState() takes SDL's global state, which SDL renews only on the input
        /// device's raw events, so a pointer warped along (as xdotool moves it) stays at the press point.
        /// </summary>
        private void FeedTouches()
        {
            var game = typeof(Game).Assembly;
            var onGameThread = game.GetType("Microsoft.Xna.Framework.Threading").GetMethod("OnUIThread", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(Action) });
            var addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
            var windowMouse = (Delegate)game.GetType("Sdl+Mouse").GetField("GetState", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            var touching = false;
            Action touch = () =>
            {
                var down = Mouse.GetState().LeftButton == ButtonState.Pressed && Game.IsActive;
                var place = new object[] { 0, 0 };
                windowMouse.DynamicInvoke(place);
                if (down || touching)
                    addEvent.Invoke(null, new object[] { 1, !down ? TouchLocationState.Released : touching ? TouchLocationState.Moved : TouchLocationState.Pressed, new Vector2((int)place[0], (int)place[1]) });
                touching = down;
            };
            while (true)
            {
                Thread.Sleep(16);
                onGameThread.Invoke(null, new object[] { touch });
            }
        }

        /// <summary>
        /// The soft keyboard: typed characters go into the focused text box at its cursor, '\b' deletes
        /// the one before it and '\r' is the action key.
        /// </summary>
        public void Type(string text)
        {
            foreach (var c in text)
            {
                if (!SoftKeyboard.IsShown || !(CurrentFocus is EditText edit))
                    return;
                if (c == '\r')
                    edit.OnEditorAction(edit.ImeOptions);
                else if (c == '\b' && edit.SelectionStart > 0)
                    edit.Replace(edit.SelectionStart - 1, edit.SelectionStart, "");
                else if (!char.IsControl(c))
                    edit.Replace(edit.SelectionStart, edit.SelectionStart, c.ToString());
            }
        }

        /// <summary>
        /// While the soft keyboard is up, the focused view sees Back before the keyboard, which then
        /// closes; other keys go to the activity.
        /// </summary>
        private void Key(KeyEventActions action, Keys key)
        {
            if (!KeyCodes.TryGetValue(key, out var code))
                return;
            var e = new KeyEvent(action, code);
            if (code == Keycode.Back && SoftKeyboard.IsShown && CurrentFocus != null)
            {
                if (!CurrentFocus.OnKeyPreIme(code, e) && action == KeyEventActions.Up)
                    SoftKeyboard.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
                return;
            }
            DispatchKeyEvent(e);
        }
    }
}
