using Android.Content;
using Android.Views.InputMethods;
using Fenmevan.Database;
using Fenmevan.Droid;
using Fenmevan.Entities;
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
    /// What the tests against the server stand-in share: the stand-in on loopback, a new account and hero
    /// name per test, and the ways a player plays: buttons and labels tapped by their text or name, text
    /// typed through the soft keyboard, dialogs answered by their buttons. Each test starts and ends on
    /// the sign-in form.
    /// </summary>
    [Collection(GameFixture.Name)]
    public abstract class ServerTestBase : IDisposable
    {
        protected const string Password = "secret1";
        /// <summary>
        /// The local chat room of map 13, where new heroes start.
        /// </summary>
        protected const int LocalRoom = -13;

        protected readonly GameFixture _game;
        protected readonly string _email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@fenmevan.test";
        protected readonly string _hero = "H" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static ServerTestBase()
        {
            // Its listeners are background threads that end with the test process.
            new FenmevanServer(GameConfig.LoginPort).Start();
        }

        protected ServerTestBase(GameFixture game)
        {
            _game = game;
        }

        public virtual void Dispose()
        {
            // The links offered once a run (password recovery, verification e-mail) are offered again:
            // each test plays a run of its own.
            GameConfig.PreventRecover = GameConfig.PreventValidate = false;
            // Back to an empty sign-in form, whatever the test left open: on the game thread, as a
            // sign-out from the menu runs, so the reset does not race a frame.
            _game.OnGameThread(() =>
            {
                FenmevanClient.Chat.Disconnect();
                FenmevanClient.Channel.Disconnect();
                FenmevanClient.Login.Disconnect();
            });
            var email = Box("Email");
            _game.OnGameThread(() => email.Text = _game.Screen("SignInScreen").FindControl<TextBox>("Password").Text = "");
        }

        /// <summary>
        /// NewAccount on the sign-in form, then the dialog filled in as it asks: both addresses and
        /// passwords, the privacy policy and the rules each accepted in their own pop-up, Create.
        /// The game then signs in and shows the empty hero list.
        /// </summary>
        protected void CreateAccount()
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
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen?.Name == ScreenIndex.CharacterSelectionScreen.ToString());
        }

        /// <summary>
        /// On the hero list: the gender pop-up (Female), the looks as offered, the name typed in.
        /// The new hero goes into the world at once.
        /// </summary>
        protected void CreateHero()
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
        /// Makes the account of this e-mail staff with that authority from its next sign-in on, through the
        /// stand-in's setting (FENMEVAN_STAFF, read at each sign-in); the other accounts stay players.
        /// </summary>
        internal static void MakeStaff(string email, byte authority)
        {
            Environment.SetEnvironmentVariable("FENMEVAN_STAFF", Environment.GetEnvironmentVariable("FENMEVAN_STAFF") + "," + email + "=" + authority);
        }

        /// <summary>
        /// A staff account (authority 1) from the stand-in's setting, in the world.
        /// </summary>
        protected void EnterAsStaff()
        {
            MakeStaff(_email, 1);
            CreateAccount();
            CreateHero();
        }

        /// <summary>
        /// A line typed into the chat, which the HUD's chat button opens.
        /// </summary>
        protected void Command(string line)
        {
            // A zone change closes the chat.
            if (_game.Gui.ActiveScreen is not { IsVisible: true } screen || screen.Name != ScreenIndex.ChatScreen.ToString())
                OpenChat();
            Enter(Box("Message"), line);
        }

        /// <summary>
        /// In the world: the map holds the hero, and the chat has joined its rooms (before that
        /// the chat button only shows a wait).
        /// </summary>
        protected void WaitForWorld()
        {
            GameFixture.WaitFor(() => GameConfig.IsInitialized && Account.Instance.Player?.Entity != null && _game.Screen("ChatScreen") is ChatScreen { ActiveRoom: not 0 });
        }

        /// <summary>
        /// The HUD's hero button (top left, the hero's face) opens the hero menu; then the entry
        /// with this message key.
        /// </summary>
        protected void HeroMenu(string key)
        {
            _game.Tap(Shown(c => c is Button && c.Position == new Point(10, 10)));
            Press(key);
        }

        /// <summary>
        /// Waits for the stats screen to show that many vitality or stat points left. Each answer to a spend
        /// rebuilds the screen, and a tap while it is rebuilt is lost; the last answer shows the points left.
        /// </summary>
        protected void PointsLeft(bool vitality, int count)
        {
            Shown(c => c is Label l && l.Text == count.ToString() && l.Image == GameConfig.Atlas.GetRegion(vitality ? "hp-mp-stat" : "atk-def-stat"));
        }

        /// <summary>
        /// The HUD's menu button opens the account menu, whose buttons stand in a row that slides
        /// sideways; it is slid until the entry with this message key shows, for the caller to tap.
        /// </summary>
        protected Control AccountMenu(string key)
        {
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("menu")));
            var menu = Shown(c => c.Name == "ScrollPanel").BoundingRectangle;
            var entry = Find(DbManager.FindMessage(key));
            for (int i = 0; i < 16 && !menu.Contains(entry.BoundingRectangle.Center); i++)
            {
                // Slid by the entry's distance from the middle, at most a panel's width at a time.
                var step = Math.Min(entry.BoundingRectangle.Center.X - menu.Center.X, menu.Width - 10);
                Swipe(new Vector2(menu.Right - 5, menu.Center.Y), new Vector2(menu.Right - 5 - step, menu.Center.Y));
            }
            return entry;
        }

        /// <summary>
        /// Logout from the account menu, then sign-in with the form as it was left and Play with the
        /// hero: a new enter-world.
        /// </summary>
        protected void LogOutAndIn()
        {
            _game.Tap(AccountMenu("Logout"));
            Press("OK");
            Press("Login");
            Find(_hero);
            Press("Play");
            WaitForWorld();
        }

        /// <summary>
        /// Opens the combo box's list under it and taps its line of that index.
        /// </summary>
        protected void Choose(ComboBox box, int index)
        {
            _game.Tap(box);
            var line = (box.Font ?? Skin.Default.DefaultFont).LineHeight + box.Padding.Height;
            var point = new Vector2(box.BoundingRectangle.Center.X, box.BoundingRectangle.Bottom + line * (index + 0.5f));
            _game.OnGameThread(() => Touch(point, TouchLocationState.Pressed));
            _game.OnGameThread(() => Touch(point, TouchLocationState.Released));
        }

        /// <summary>
        /// The HUD's chat button opens the chat on its active room.
        /// </summary>
        protected void OpenChat()
        {
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("chat-icon")));
        }

        /// <summary>
        /// A second hero in the local room, then this player's new account and hero in the world, the
        /// chat open on the local room's tab.
        /// </summary>
        protected SecondClient MeetAnotherHero()
        {
            var other = new SecondClient(GameConfig.LoginPort);
            other.JoinRoom(LocalRoom);
            CreateAccount();
            CreateHero();
            OpenChat();
            _game.Tap(Box<ToggleButton>(LocalRoom.ToString()));
            return other;
        }

        /// <summary>
        /// Waits for the name in the user list of the room shown.
        /// </summary>
        protected Control Listed(string name)
        {
            return Shown(c => IsListing(c, name));
        }

        /// <summary>
        /// The hero's name in the local room's user list (the chat opened if it is not) opens its card.
        /// </summary>
        protected void Card(string name)
        {
            if (_game.Gui.ActiveScreen.Name != "ChatScreen")
                OpenChat();
            _game.Tap(Box<ToggleButton>(LocalRoom.ToString()));
            _game.Tap(Listed(name));
        }

        protected static bool IsListing(Control control, string name)
        {
            return control is Label l && l.Text == name && l.Parent?.Parent is CharListControl;
        }

        /// <summary>
        /// A finger held on the touch pad's side toward the direction (a unit vector, screen-wise) until the
        /// condition holds, then lifted; returns when the hero stands still.
        /// </summary>
        protected void Walk(Vector2 direction, Func<bool> until)
        {
            var pad = GameFixture.WaitFor(() => ((VirtualGamePad)InputManager.Instance.GamePad).ScreenRect is var r && !r.IsEmpty ? (Rectangle?)r : null).Value;
            var at = pad.Center.ToVector2() + direction * (pad.Width / 4);
            _game.OnGameThread(() => Touch(at, TouchLocationState.Pressed));
            GameFixture.WaitFor(until);
            _game.OnGameThread(() => Touch(at, TouchLocationState.Released));
            GameFixture.WaitFor(() => !Account.Instance.Player.IsMoving);
        }

        /// <summary>
        /// From the town's start, north through its exit to the Field, among its monsters.
        /// </summary>
        protected void WalkToField()
        {
            Walk(new Vector2(0, -1), () => Account.Instance.Player.MapId == 14);
            GameFixture.WaitFor(() => GameConfig.IsInitialized && Monsters("Slime").Any());
        }

        /// <summary>
        /// The living monsters of that name the game shows.
        /// </summary>
        protected IEnumerable<Monster> Monsters(string name)
        {
            var renderer = _game.Game.Services.GetService<EntityRenderer>();
            return renderer.World.EntityManager.Entities.Select(e => e.Tag).OfType<Monster>().Where(m => m.Name == name && m.IsAlive && !m.CanDestroy).ToList();
        }

        /// <summary>
        /// A finger on the middle of the map tile whose corner is at that world position (a character's or a
        /// map object's).
        /// </summary>
        protected void TapTile(Vector2 corner)
        {
            var at = OnWindow(corner);
            _game.OnGameThread(() => Touch(at, TouchLocationState.Pressed));
            _game.OnGameThread(() => Touch(at, TouchLocationState.Released));
            _game.OnGameThread(() => { });
        }

        /// <summary>
        /// Where the middle of the map tile whose corner is at that world position shows in the window, as the
        /// main screen shows the world now: the camera's place and zoom, the back buffer's place in the window.
        /// </summary>
        protected Vector2 OnWindow(Vector2 corner)
        {
            Vector2 at = default;
            _game.OnGameThread(() =>
            {
                var camera = _game.Game.Services.GetService<Camera>();
                var target = ((MainScreen)_game.Screen(ScreenIndex.MainScreen.ToString())).MainTarget.DestinationRectangle;
                var world = corner + new Vector2(GameConfig.PixelSize / 2);
                var gui = (world - new Vector2((int)camera.Position.X, (int)camera.Position.Y) + target.Location.ToVector2() / (GameConfig.ScreenScale * GameConfig.VirtualScale)) * camera.ViewportScale;
                var window = _game.Game.Window.ClientBounds;
                at = gui * new Vector2(window.Width / (float)GameConfig.GuiWidth, window.Height / (float)GameConfig.GuiHeight);
            });
            return at;
        }

        /// <summary>
        /// The colour the last frame shows at that point of the window.
        /// </summary>
        protected Color Pixel(Vector2 at)
        {
            return Pixels(new Rectangle(at.ToPoint(), new Point(1, 1)))[0];
        }

        /// <summary>
        /// The colours the last frame shows over the control.
        /// </summary>
        protected Color[] Pixels(Control control)
        {
            var window = _game.Game.Window.ClientBounds;
            var scale = new Vector2(window.Width / (float)GameConfig.GuiWidth, window.Height / (float)GameConfig.GuiHeight);
            var bounds = control.BoundingRectangle;
            return Pixels(new Rectangle((bounds.Location.ToVector2() * scale).ToPoint(), (bounds.Size.ToVector2() * scale).ToPoint()));
        }

        Color[] Pixels(Rectangle area)
        {
            var colours = new Color[area.Width * area.Height];
            _game.OnGameThread(() => _game.Game.GraphicsDevice.GetBackBufferData(area, colours, 0, colours.Length));
            return colours;
        }

        /// <summary>
        /// The colour of the atlas region's art (a flat placeholder).
        /// </summary>
        protected Color Colour(string region)
        {
            var image = GameConfig.Atlas.GetRegion(region);
            var colour = new Color[1];
            _game.OnGameThread(() => image.Texture.GetData(0, new Rectangle(image.Bounds.Location, new Point(1, 1)), colour, 0, 1));
            return colour[0];
        }

        protected void Swipe(Vector2 from, Vector2 to)
        {
            _game.OnGameThread(() => Touch(from, TouchLocationState.Pressed));
            for (int i = 1; i <= 4; i++)
                _game.OnGameThread(() => Touch(Vector2.Lerp(from, to, i / 4f), TouchLocationState.Moved));
            _game.OnGameThread(() => Touch(to, TouchLocationState.Released));
            _game.OnGameThread(() => { });
        }

        protected void Touch(Vector2 position, TouchLocationState state, int finger = 2)
        {
            typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) })
                .Invoke(null, new object[] { finger, state, position });
        }

        protected InputMethodManager Keyboard => (InputMethodManager)_game.Activity.Application.GetSystemService(Context.InputMethodService);

        /// <summary>
        /// Taps the box, types on the soft keyboard and ends with its Done key.
        /// </summary>
        protected void Enter(TextBox box, string text)
        {
            _game.Tap(box);
            GameFixture.WaitFor(() => _game.Activity.CurrentFocus is CustomEditText && Keyboard.IsShown);
            _game.OnGameThread(() => _game.Activity.Type(text + "\r"));
            GameFixture.WaitFor(() => !Keyboard.IsShown);
        }

        /// <summary>
        /// Deletes what the box holds (a tap puts the caret at its end), then types the text.
        /// </summary>
        protected void Retype(TextBox box, string text)
        {
            Enter(box, new string('\b', box.Text.Length) + text);
        }

        protected void Press(string key)
        {
            _game.Tap(Find(DbManager.FindMessage(key)));
        }

        /// <summary>
        /// Waits for a shown control of the active screen with this text.
        /// </summary>
        protected Control Find(string text)
        {
            return Shown(c => (c as Label)?.Text == text || (c as Button)?.Text == text);
        }

        protected T Box<T>(string name) where T : Control => (T)Shown(c => c is T && c.Name == name);

        protected TextBox Box(string name) => Box<TextBox>(name);

        protected Control Shown(Func<Control, bool> match)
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

        protected static IEnumerable<Control> Controls(Control control)
        {
            return control == null || !control.IsVisible ? Enumerable.Empty<Control>() : control.Children.SelectMany(Controls).Prepend(control);
        }
    }
}
