using Fenmevan.AndroidHost;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Plugin.CurrentActivity;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;

// The game and the socket tests share the clients, the account and GameConfig, so nothing overlaps.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenmevan.Tests
{
    /// <summary>
    /// One game per test process, started as the program starts: the Android host creates Activity1,
    /// which runs Game1 until the fixture ends. A test class joins it with [Collection(GameFixture.Name)]
    /// and takes the fixture in its constructor; it finds controls by name on the screens of Gui, taps
    /// them with Tap and types with Activity.Type, as a player would.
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
        public GuiSystem Gui => ((FenmevanGame)Activity.Game)?.ScreenManager?.GuiSystem;

        public Screen Screen(string name) => Gui?.Screens.GetScreen(name);

        /// <summary>
        /// A finger goes down and up on the middle of the control: the touch reaches the game through
        /// SDL's event queue, as a touch screen's would.
        /// </summary>
        public void Tap(Control control)
        {
            var centre = control.BoundingRectangle.Center;
            var x = centre.X / (float)GameConfig.GuiWidth;
            var y = centre.Y / (float)GameConfig.GuiHeight;
            Touch(0x700, x, y);
            Thread.Sleep(100);
            Touch(0x701, x, y);
            Thread.Sleep(100);
        }

        delegate int PushEvent(byte[] e);

        static PushEvent _push;

        /// <summary>
        /// Pushes an SDL_TouchFingerEvent (type, timestamp, touch id, finger id, x, y, dx, dy,
        /// pressure) into the SDL that MonoGame loaded.
        /// </summary>
        static void Touch(int type, float x, float y)
        {
            if (_push == null)
            {
                var sdl = File.ReadLines("/proc/self/maps").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last()).First(p => p.Contains("libSDL2"));
                _push = Marshal.GetDelegateForFunctionPointer<PushEvent>(NativeLibrary.GetExport(NativeLibrary.Load(sdl), "SDL_PushEvent"));
            }
            var e = new byte[56];
            BitConverter.GetBytes(type).CopyTo(e, 0);
            BitConverter.GetBytes(1L).CopyTo(e, 8);
            BitConverter.GetBytes(x).CopyTo(e, 24);
            BitConverter.GetBytes(y).CopyTo(e, 28);
            BitConverter.GetBytes(1f).CopyTo(e, 40);
            _push(e);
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
