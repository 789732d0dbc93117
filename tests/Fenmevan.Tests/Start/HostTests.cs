using System.Runtime.InteropServices;
using Fenmevan.Database;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Tests.Server;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Start
{
    /// <summary>
    /// What the host hands on from the X server, driven there as xdotool drives it (the pointer
    /// warped, buttons and keys through XTest): the pointer as the finger on the touch screen,
    /// Escape as the Back key.
    /// </summary>
    public class HostTests : ServerTestBase
    {
        const uint LeftButton = 1;
        const uint EscapeSymbol = 0xff1b;

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        static extern int XSync(IntPtr display, bool discard);

        [DllImport("libX11.so.6")]
        static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11.so.6")]
        static extern int XWarpPointer(IntPtr display, IntPtr from, IntPtr to, int fromX, int fromY, uint fromWidth, uint fromHeight, int x, int y);

        [DllImport("libX11.so.6")]
        static extern byte XKeysymToKeycode(IntPtr display, nuint symbol);

        [DllImport("libXtst.so.6")]
        static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, nuint delay);

        [DllImport("libXtst.so.6")]
        static extern int XTestFakeKeyEvent(IntPtr display, uint key, bool press, nuint delay);

        static readonly IntPtr Display = XOpenDisplay(null);

        public HostTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void PointerDraggedAcrossTheMenuSlidesItsRow()
        {
            CreateAccount();
            CreateHero();
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("menu")));
            var row = (SliderPanel)Shown(c => c.Name == "ScrollPanel");
            var from = new Vector2(row.BoundingRectangle.Right - 5, row.BoundingRectangle.Center.Y);

            // The row of buttons follows the pointer 160 to the left while the button is held.
            Pointer(from, true);
            for (int i = 1; i <= 4; i++)
                Pointer(from - new Vector2(40 * i, 0));
            Pointer(from - new Vector2(160, 0), false);
            Assert.InRange(row.SliderPosition.X, -160, -100);
        }

        [Fact]
        public void QuickBackTapClosesTheDialog()
        {
            Press("NewAccount");
            Box("Email1");
            var escape = XKeysymToKeycode(Display, EscapeSymbol);
            // Down and up both come between two frames, so the game takes them in one poll of events.
            _game.OnGameThread(() =>
            {
                XTestFakeKeyEvent(Display, escape, true, 0);
                XTestFakeKeyEvent(Display, escape, false, 0);
                XSync(Display, false);
            });
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen == _game.Screen("SignInScreen") && _game.Screen("SignInScreen").IsVisible, 3);
        }

        [Fact]
        public void HeldBackClosesOnlyTheDialog()
        {
            CreateAccount();
            CreateHero();
            _game.Tap(AccountMenu("Account"));
            Find(DbManager.FindMessage("ChangeEmail"));
            // Held for several frames, on a dialog that reads Escape itself: one Back press all the same.
            var escape = XKeysymToKeycode(Display, EscapeSymbol);
            XTestFakeKeyEvent(Display, escape, true, 0);
            XSync(Display, false);
            Thread.Sleep(150);
            XTestFakeKeyEvent(Display, escape, false, 0);
            XSync(Display, false);
            Thread.Sleep(50);
            _game.OnGameThread(() => { });
            Assert.IsType<AccountMenuScreen>(_game.Gui.ActiveScreen);
        }

        /// <summary>
        /// Moves the pointer to the place in the GUI, presses or releases the left button there if
        /// asked, and gives the game a few frames to take it.
        /// </summary>
        void Pointer(Vector2 place, bool? press = null)
        {
            var window = _game.Game.Window.ClientBounds;
            var at = window.Location.ToVector2() + place * new Vector2(window.Width / (float)GameConfig.GuiWidth, window.Height / (float)GameConfig.GuiHeight);
            XWarpPointer(Display, IntPtr.Zero, XDefaultRootWindow(Display), 0, 0, 0, 0, (int)at.X, (int)at.Y);
            if (press.HasValue)
                XTestFakeButtonEvent(Display, LeftButton, press.Value, 0);
            XSync(Display, false);
            Thread.Sleep(50);
            _game.OnGameThread(() => { });
            _game.OnGameThread(() => { });
        }
    }
}
