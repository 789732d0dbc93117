using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.AndroidHost;
using Plugin.CurrentActivity;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Xunit;

// The game and the socket tests share the clients, the account and GameConfig, so nothing overlaps.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenmevan.Tests
{
    /// <summary>
    /// One game per test process, started as the program starts: the Android host creates Activity1,
    /// which runs Game1 until the fixture ends. A test class joins it with [Collection(GameFixture.Name)]
    /// and takes the fixture in its constructor. It finds controls by name on the screens of Gui, taps
    /// them with Tap and types with Activity.Type (the soft keyboard) on the game thread, as a player
    /// would; packet handlers change the GUI from the network thread, so a test may act from its own.
    /// Each test leaves the game on the sign-in form, as it found it.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public const string Name = "Game";

        readonly Thread _thread = new Thread(HostActivity.Main) { IsBackground = true };

        /// <summary>
        /// The game's files go to a fresh folder and its servers are looked for on this machine.
        /// </summary>
        [ModuleInitializer]
        internal static void SetEnvironment()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("fenmevan-").FullName);
            Environment.SetEnvironmentVariable("FENMEVAN_SERVER_ADDRESS", "127.0.0.1");
        }

        public GameFixture()
        {
            _thread.Start();
            Activity = WaitFor(() => CrossCurrentActivity.Current.Activity as HostActivity);
            WaitFor(() => Screen("SignInScreen")?.FindControl<TextBox>("Email"), 120);
        }

        public HostActivity Activity { get; }

        public FenmevanGame Game => (FenmevanGame)Activity.Game;

        /// <summary>
        /// The GUI, once the screen manager has it (ContentLoaded).
        /// </summary>
        public GuiSystem Gui => Game?.ScreenManager?.GuiSystem;

        public Screen Screen(string name) => Gui?.Screens.GetScreen(name);

        /// <summary>
        /// A finger goes down on the middle of the control and comes up a frame later. It reaches the
        /// touch panel as MonoGame-Android's activity hands a touch on, and the GUI reads it from there;
        /// when this returns, the GUI has handled the tap.
        /// </summary>
        public void Tap(Control control)
        {
            // A whole frame first, so what the caller changed is laid out.
            OnGameThread(() => { });
            OnGameThread(() => Touch(control, TouchLocationState.Pressed));
            OnGameThread(() => Touch(control, TouchLocationState.Released));
            OnGameThread(() => { });
        }

        void Touch(Control control, TouchLocationState state)
        {
            var window = Game.Window.ClientBounds;
            var centre = control.BoundingRectangle.Center.ToVector2() * new Vector2(window.Width / (float)GameConfig.GuiWidth, window.Height / (float)GameConfig.GuiHeight);
            typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) })
                .Invoke(null, new object[] { 1, state, centre });
        }

        /// <summary>
        /// Runs the action between two frames of the game, as MonoGame runs work that other threads
        /// hand to its game thread, and waits for it.
        /// </summary>
        public void OnGameThread(Action action)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Action run = () =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            };
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("OnUIThread", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(Action) })
                .Invoke(null, new object[] { run });
            if (!done.Wait(TimeSpan.FromSeconds(10)))
                throw new TimeoutException("The game ran no frame in 10 s");
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        /// <summary>
        /// Polls until the value is there (not null, not false), or fails after the time limit.
        /// </summary>
        public static T WaitFor<T>(Func<T> value, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var result = value();
                if (result != null && !Equals(result, false))
                    return result;
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Waited " + seconds + " s in vain");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Game.Exit();
            _thread.Join(TimeSpan.FromSeconds(10));
        }
    }

    [CollectionDefinition(GameFixture.Name)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
