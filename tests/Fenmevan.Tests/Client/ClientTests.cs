using Android.Views;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Entities.Components;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.Tests.Server;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Tiled;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using Xunit;
using FenmevanServer = Fenmevan.Server.FenmevanServer;

namespace Fenmevan.Tests.Client
{
    /// <summary>
    /// Jobs that stop or go wrong in the client's own code, played through the real screens against the
    /// stand-in on loopback: the menus' entries, the account requests made in game, password recovery,
    /// the opening of a connection, map objects and the button over a target.
    /// </summary>
    public class ClientTests : ServerTestBase
    {
        public ClientTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void CloseAppOnTheHomeScreenAsksFirst()
        {
            Home();
            _game.Tap(Find(DbManager.FindMessage("CloseApp")));
            Find(DbManager.FindMessage("ExitFenmevan"));
            Press("Cancel");
            Find(DbManager.FindMessage("CloseApp"));
        }

        [Fact]
        public void BackOnTheHomeScreenAsksToExit()
        {
            Home();
            Back();
            Find(DbManager.FindMessage("ExitFenmevan"));
            Press("Cancel");
            Find(DbManager.FindMessage("CloseApp"));
        }

        [Fact]
        public void BackOnTheRapSheetReturnsToTheAccount()
        {
            Home();
            Press("Account");
            Press("RapSheet");
            Back();
            Find(DbManager.FindMessage("ChangeEmail"));
        }

        [Fact]
        public void InGameMenusOpenAccountAndSupportAndSwitchHero()
        {
            CreateAccount();
            // Signed in again from the form it leaves filled in, with its credentials saved.
            Press("Logout");
            Press("Login");
            CreateHero();

            // Each dialog returns to the menu, and the menu's Back to the world.
            _game.Tap(MenuEntry("Account"));
            Find(DbManager.FindMessage("ChangeEmail"));
            Press("Back");
            Press("Back");
            _game.Tap(MenuEntry("Support2"));
            Find(DbManager.FindMessage("SendErrorReport"));
            Press("Back");
            Press("Back");

            // The hero menu's settings lead to the same support dialog.
            _game.Tap(Shown(c => c is Button && c.Position == new Point(10, 10)));
            Press("Settings");
            Press("Support2");
            Find(DbManager.FindMessage("SendErrorReport"));
            Press("Back");
            Press("Back");
            Press("Back");

            // Switching hero leaves the world and signs in again with the saved credentials.
            _game.Tap(MenuEntry("SwapHero"));
            Find(_hero);
            Assert.Equal(ScreenIndex.CharacterSelectionScreen.ToString(), _game.Gui.ActiveScreen.Name);
            Press("Logout");
        }

        [Fact]
        public void AccountRequestMadeInGameGoesOutOnTheChannel()
        {
            CreateAccount();
            CreateHero();
            _game.Tap(MenuEntry("Account"));
            Press("ChangeEmail");
            Enter(Box("Info1"), "new" + _email);
            Enter(Box("Info2"), "new" + _email);
            Press("OK");

            var sent = FenmevanClient.Channel.SentPackets;
            GameFixture.WaitFor(() => Enumerable.Range(0, sent.Count).Any(i => sent[i].OpCode == Op.CP_UPDATE_EMAIL));
        }

        [Fact]
        public void ForgotPasswordSendsTheRequestWithNoPassword()
        {
            // A listener of the test's own stands where the login server is looked for.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var loginPort = GameConfig.LoginPort;
            GameConfig.LoginPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Enter(Box("Email"), _email);
                Press("ForgotPassword");

                var accepted = listener.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(TimeSpan.FromSeconds(10)));
                using var client = accepted.Result;
                client.ReceiveTimeout = 10000;
                var request = new Packet(FenmevanServer.Read(client.GetStream()));
                Assert.Equal(Op.CP_RECOVER_PASSWORD, request.OpCode);
                Assert.Equal(_email, request.GetString(56));
            }
            finally
            {
                GameConfig.LoginPort = loginPort;
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectReturnsOnlyOnceTheOpeningIsReported()
        {
            CreateAccount();
            CreateHero();
            FenmevanClient.Chat.Disconnect();

            // An opened chat connection is reported to the packet manager, which writes the chat
            // handshake at once; a listener of the test's own takes the connections.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                for (int i = 0; i < 100; i++)
                {
                    FenmevanClient.Chat.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                    using var client = listener.AcceptTcpClient();
                    int written = client.Available;
                    FenmevanClient.Chat.Disconnect();
                    Assert.True(written > 0, "Connect returned before the opening was reported, try " + i);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void HeroLeavingWhileAPacketIsHalfReadEntersTheWorldAgain()
        {
            CreateAccount();
            CreateHero();
            // The channel has read the start of a packet (a large one comes in several reads) when the hero leaves.
            var start = BitConverter.GetBytes(Op.SP_UPDATE_CHARACTER).Concat(new byte[3]).ToArray();
            typeof(FenmevanClient).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(FenmevanClient.Channel, new object[] { start, start.Length });
            Back();
            Press("OK");
            Press("Login");
            Press("Play");
            WaitForWorld();
        }

        [Fact]
        public void TapOnASignOpensOneDialogWithOtherHeroesAround()
        {
            // A sign (dialogue 41) on the tiles around where the hero starts, on the map as loaded.
            var map = _game.Game.Services.GetService<MapRenderer>().Map;
            var signs = new TiledMapObjectLayer("dialogues", Enumerable.Range(0, 9).Select(i =>
                new TiledMapObject(900 + i, "41", "", new Vector2(9 + i % 3, 9 + i / 3) * 20, new Size2(20, 20))));
            map.AddLayer(signs);
            try
            {
                CreateAccount();
                CreateHero();
                EnterHero(1, new Point(11, 10), 100);

                // A tap on the tile below the hero: the screen point MainScreen turns into that world point.
                var camera = _game.Game.Services.GetService<Camera>();
                var target = ((MainScreen)_game.Screen("MainScreen")).MainTarget.DestinationRectangle.Location.ToVector2()
                    / (GameConfig.ScreenScale * GameConfig.VirtualScale);
                var point = (Account.Instance.Player.Position + new Vector2(10, 30) - camera.Position.ToPoint().ToVector2() + target)
                    * camera.ViewportScale;
                var window = _game.Game.Window.ClientBounds;
                point *= new Vector2(window.Width / (float)GameConfig.GuiWidth, window.Height / (float)GameConfig.GuiHeight);
                _game.OnGameThread(() => Touch(point, TouchLocationState.Pressed));
                _game.OnGameThread(() => Touch(point, TouchLocationState.Released));
                _game.OnGameThread(() => { });
                Assert.Single(_game.Gui.Screens.OfType<DialogueDialog>());
            }
            finally
            {
                signs.Objects.Clear();
            }
        }

        [Fact]
        public void ReviveButtonFollowsTheTargetNotTheHero()
        {
            CreateAccount();
            CreateHero();
            // The hero knows Paramedic (10031) and targets a dead hero beside it.
            Receive(Op.SP_ABILITY, p =>
            {
                p.PutShort(10031);
                p.PutShort(1);
            });
            EnterHero(1, new Point(11, 10), 0);
            Receive(Op.SP_SET_TARGET, p => p.PutInt(1));

            var button = Account.Instance.Player.Entity.Get<ButtonComponent>();
            GameFixture.WaitFor(() => button.ButtonType == ButtonType.Revive);
            Assert.True(Account.Instance.Player.IsAlive);
        }

        /// <summary>
        /// Out of the world as the menu's Logout leaves it, then signed in again: with a hero, the home
        /// screen opens.
        /// </summary>
        void Home()
        {
            CreateAccount();
            CreateHero();
            FenmevanClient.Chat.Disconnect();
            FenmevanClient.Channel.Disconnect();
            Press("Login");
            Find(DbManager.FindMessage("CloseApp"));
        }

        /// <summary>
        /// One press of Android's Back key, down and up a frame apart, as Android hands it to the activity.
        /// </summary>
        void Back()
        {
            _game.OnGameThread(() => _game.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back)));
            _game.OnGameThread(() => _game.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back)));
        }

        /// <summary>
        /// Another hero comes into view with this handle, tile and HP, as SP_ENTER_PC brings it.
        /// </summary>
        void EnterHero(int handle, Point tile, int hp)
        {
            Receive(Op.SP_ENTER_PC, p =>
            {
                p.PutInt(handle);
                p.PutByte((byte)tile.X);
                p.PutByte((byte)tile.Y);
                p.PutByte(0);
                p.PutByte(1);
                p.PutInt(100);
                p.PutInt(hp);
                p.PutFloat(1f);
                p.PutString("Other", 12);
                p.PutString("", 16);
                p.PutLong(handle);
                p.PutByte(1);
                p.PutLong(0);
                p.PutShort(1);
                p.PutByte(0);
                p.PutByte(1);
                p.PutEmptyBin(19);
                p.PutByte(false);
            });
            GameFixture.WaitFor(() => _game.Game.Services.GetService<EntityRenderer>().GetCharacter(handle)?.Entity != null);
        }

        /// <summary>
        /// A packet of the channel server, read by the game's own handler as it would read it off the
        /// connection.
        /// </summary>
        void Receive(short op, Action<Packet> body)
        {
            var packet = new Packet(op);
            body(packet);
            var frame = new byte[Op.GetSize(op)];
            packet.Build(ref frame, 0, frame.Length);
            FenmevanClient.PacketManager.Handle(FenmevanClient.Channel, new Packet(frame));
        }

        /// <summary>
        /// Opens the in-game account menu and slides its row of buttons until this one is in view.
        /// </summary>
        Control MenuEntry(string key)
        {
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("menu")));
            var menu = Shown(c => c.Name == "ScrollPanel").BoundingRectangle;
            var entry = Find(DbManager.FindMessage(key));
            // Each swipe moves the row by less than the panel's width, so no entry is passed over.
            for (int i = 0; i < 16 && !menu.Contains(entry.BoundingRectangle.Center); i++)
                Swipe(new Vector2(menu.Right - 5, menu.Center.Y), new Vector2(menu.Left + 50, menu.Center.Y));
            return entry;
        }
    }
}
