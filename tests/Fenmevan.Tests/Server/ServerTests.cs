using Android.Content;
using Android.Views.InputMethods;
using Fenmevan.Database;
using Fenmevan.Droid;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using System.Reflection;
using Xunit;
using FenmevanServer = Fenmevan.Server.FenmevanServer;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The main flow against the server stand-in on loopback, played as a player plays it: buttons
    /// and labels tapped by their text or name, text typed through the soft keyboard, dialogs
    /// answered by their buttons. Each test starts and ends on the sign-in form with a new account.
    /// </summary>
    [Collection(GameFixture.Name)]
    public class ServerTests : IDisposable
    {
        const string Password = "secret1";

        readonly GameFixture _game;
        readonly string _email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@fenmevan.test";
        readonly string _hero = "H" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static ServerTests()
        {
            // Its listeners are background threads that end with the test process.
            new FenmevanServer(GameConfig.LoginPort).Start();
        }

        public ServerTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void NewAccountIsSignedInWithItsOwnCredentials()
        {
            CreateAccount();

            Assert.Equal(ScreenIndex.CharacterSelectionScreen.ToString(), _game.Gui.ActiveScreen.Name);
            Assert.Equal(_email, Account.Instance.Name);
            Assert.True(Account.Instance.Id > 0);
            Assert.Empty(Account.Instance.GetCharacters());
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheRightOneSignsIn()
        {
            CreateAccount();
            Press("Logout");
            // The form keeps the new e-mail.
            Retype(Box("Password"), "not-" + Password);
            Press("Login");

            Assert.NotNull(Find(DbManager.FindMessage("UsernameOrPasswordIncorrect1")));
            Assert.True(string.IsNullOrEmpty(Account.Instance.Name));
            Press("OK");

            Retype(Box("Password"), Password);
            Press("Login");
            GameFixture.WaitFor(() => Account.Instance.Name == _email);
            Find(DbManager.FindMessage("CreateHero"));
        }

        [Fact]
        public void NewHeroIsListedAndEntersTheWorld()
        {
            CreateAccount();
            CreateHero();

            var hero = Assert.Single(Account.Instance.GetCharacters());
            Assert.Equal((_hero, Utils.Const.Gender.Female, (byte)1), (hero.Name, ((HeroAppearance)hero.Appearance).Gender, hero.Index));
            Assert.True(hero.Id > 0);

            Assert.Same(hero, Account.Instance.Player);
            Assert.Equal(ScreenIndex.MainScreen.ToString(), _game.Gui.ActiveScreen.Name);
            Assert.Equal("TiledMaps/13", _game.Game.Services.GetService<MapRenderer>().Map.Name);
            Assert.NotNull(hero.Entity);
            Assert.Equal(new Vector2(10, 10) * GameConfig.PixelSize, hero.Position);
        }

        [Fact]
        public void StepReachesTheServerAndTheHeroComesBackThere()
        {
            CreateAccount();
            CreateHero();
            var start = Account.Instance.Player.Position;

            // A finger on the right of the touch pad's centre walks east until it is lifted.
            var pad = GameFixture.WaitFor(() => ((VirtualGamePad)InputManager.Instance.GamePad).ScreenRect is var r && !r.IsEmpty ? (Rectangle?)r : null).Value;
            var east = pad.Center.ToVector2() + new Vector2(pad.Width / 4, 0);
            _game.OnGameThread(() => Touch(east, TouchLocationState.Pressed));
            GameFixture.WaitFor(() => Account.Instance.Player.Position != start);
            _game.OnGameThread(() => Touch(east, TouchLocationState.Released));
            GameFixture.WaitFor(() => !Account.Instance.Player.IsMoving);
            var end = Account.Instance.Player.Position;
            Assert.Equal(start.Y, end.Y);
            Assert.True(end.X > start.X);

            // The menu's buttons stand in a row that slides sideways; Logout is the last.
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("menu")));
            var menu = Shown(c => c.Name == "ScrollPanel").BoundingRectangle;
            var logout = Find(DbManager.FindMessage("Logout"));
            for (int i = 0; i < 8 && !menu.Contains(logout.BoundingRectangle.Center); i++)
                Swipe(new Vector2(menu.Right - 5, menu.Center.Y), new Vector2(0, menu.Center.Y));
            _game.Tap(logout);
            Press("OK");
            Press("Login");
            Find(_hero);
            Press("Play");
            WaitForWorld();
            Assert.Equal(end, Account.Instance.Player.Position);
        }

        [Fact]
        public void ChatLineComesBackToTheRoomFromTheHero()
        {
            CreateAccount();
            CreateHero();

            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("chat-icon")));
            Enter(Box("Message"), "hello room");
            Shown(c => c is ChatLabel l && l.Name == _hero && l.Text == "hello room");
        }

        public void Dispose()
        {
            // Back to an empty sign-in form, whatever the test left open.
            FenmevanClient.Chat.Disconnect();
            FenmevanClient.Channel.Disconnect();
            FenmevanClient.Login.Disconnect();
            var email = Box("Email");
            _game.OnGameThread(() => email.Text = _game.Screen("SignInScreen").FindControl<TextBox>("Password").Text = "");
        }

        /// <summary>
        /// NewAccount on the sign-in form, then the dialog filled in as it asks: both addresses and
        /// passwords, the privacy policy and the rules each accepted in their own pop-up, Create.
        /// The game then signs in and shows the empty hero list.
        /// </summary>
        void CreateAccount()
        {
            Press("NewAccount");
            foreach (var name in new[] { "Email1", "Email2" })
                Enter(Box(name), _email);
            foreach (var name in new[] { "Password1", "Password2" })
                Enter(Box(name), Password);
            foreach (var name in new[] { "policyCb", "rulesCb" })
            {
                _game.Tap(Box<CheckBox>(name));
                _game.Tap(Box<CheckBox>("chkBox"));
                Press("OK");
            }
            Press("Create");
            // Now and then the sign-in runs twice (the connection's opening is reported after the
            // request cleared _creatingNewAccount) and a second hero list replaces the first.
            Screen list = null;
            GameFixture.WaitFor(() =>
            {
                var before = list;
                Thread.Sleep(300);
                list = _game.Gui.ActiveScreen;
                return list == before && list.Name == ScreenIndex.CharacterSelectionScreen.ToString();
            });
        }

        /// <summary>
        /// On the hero list: the gender pop-up (Female), the looks as offered, the name typed in.
        /// The new hero goes into the world at once.
        /// </summary>
        void CreateHero()
        {
            Press("CreateHero");
            _game.Tap(Box<ToggleButton>("Female"));
            Press("OK");
            Press("OK");
            Enter(Box("textBox"), _hero);
            Press("OK");
            WaitForWorld();
        }

        /// <summary>
        /// In the world: the map holds the hero, and the chat has joined its rooms (before that
        /// the chat button only shows a wait).
        /// </summary>
        void WaitForWorld()
        {
            GameFixture.WaitFor(() => GameConfig.IsInitialized && Account.Instance.Player?.Entity != null && _game.Screen("ChatScreen") is ChatScreen { ActiveRoom: not 0 });
        }

        void Swipe(Vector2 from, Vector2 to)
        {
            _game.OnGameThread(() => Touch(from, TouchLocationState.Pressed));
            for (int i = 1; i <= 4; i++)
                _game.OnGameThread(() => Touch(Vector2.Lerp(from, to, i / 4f), TouchLocationState.Moved));
            _game.OnGameThread(() => Touch(to, TouchLocationState.Released));
            _game.OnGameThread(() => { });
        }

        void Touch(Vector2 position, TouchLocationState state)
        {
            typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) })
                .Invoke(null, new object[] { 2, state, position });
        }

        InputMethodManager Keyboard => (InputMethodManager)_game.Activity.Application.GetSystemService(Context.InputMethodService);

        /// <summary>
        /// Taps the box, types on the soft keyboard and ends with its Done key.
        /// </summary>
        void Enter(TextBox box, string text)
        {
            _game.Tap(box);
            GameFixture.WaitFor(() => _game.Activity.CurrentFocus is CustomEditText && Keyboard.IsShown);
            _game.OnGameThread(() => _game.Activity.Type(text + "\r"));
            GameFixture.WaitFor(() => !Keyboard.IsShown);
        }

        /// <summary>
        /// Deletes what the box holds (a tap puts the caret at its end), then types the text.
        /// </summary>
        void Retype(TextBox box, string text)
        {
            Enter(box, new string('\b', box.Text.Length) + text);
        }

        void Press(string key)
        {
            _game.Tap(Find(DbManager.FindMessage(key)));
        }

        /// <summary>
        /// Waits for a shown control of the active screen with this text.
        /// </summary>
        Control Find(string text)
        {
            return Shown(c => (c as Label)?.Text == text || (c as Button)?.Text == text);
        }

        T Box<T>(string name) where T : Control => (T)Shown(c => c is T && c.Name == name);

        TextBox Box(string name) => Box<TextBox>(name);

        Control Shown(Func<Control, bool> match)
        {
            return GameFixture.WaitFor(() =>
            {
                Control found = null;
                _game.OnGameThread(() =>
                {
                    var screen = _game.Gui.ActiveScreen;
                    if (screen != null && screen.IsVisible)
                        found = Controls(screen.Content).FirstOrDefault(match);
                });
                return found;
            });
        }

        static IEnumerable<Control> Controls(Control control)
        {
            return control == null || !control.IsVisible ? Enumerable.Empty<Control>() : control.Children.SelectMany(Controls).Prepend(control);
        }
    }
}

