/*
 * Covers the main account flow from the sign-in form: creating an account, signing in with a wrong
 * and then the right password, creating a hero and entering the world, walking with the touch pad,
 * and talking in the local chat room. Each test drives the GUI through ServerTestBase helpers and
 * checks the shared Account.Instance and the active screen, polling with GameFixture.WaitFor where
 * a result comes later.
 */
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
    /// The main flow against the server stand-in on loopback, played as a player plays it. Each test
    /// starts and ends on the sign-in form with a new account.
    /// </summary>
    public class ServerTests : ServerTestBase
    {
        public ServerTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void NewAccountIsSignedInWithItsOwnCredentials()
        {
            CreateAccount();

            Assert.Equal(ScreenIndex.CharacterSelectionScreen.ToString(), _game.Gui.ActiveScreen.Name);
            Assert.Equal(_email, Account.Instance.Name);
            // A positive Id shows the server answered with the new account's record; a new account
            // has no heroes yet.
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
            // A refused sign-in leaves the account without a name.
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
            // The hero is created female in slot 1.
            Assert.Equal((_hero, Utils.Const.Gender.Female, (byte)1), (hero.Name, ((HeroAppearance)hero.Appearance).Gender, hero.Index));
            Assert.True(hero.Id > 0);

            Assert.Same(hero, Account.Instance.Player);
            Assert.Equal(ScreenIndex.MainScreen.ToString(), _game.Gui.ActiveScreen.Name);
            Assert.Equal("TiledMaps/13", _game.Game.Services.GetService<MapRenderer>().Map.Name);
            Assert.NotNull(hero.Entity);
            // A new hero starts on map 13 at tile (10, 10), stored in pixels as tile times
            // GameConfig.PixelSize.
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
            // A quarter of the pad's width right of its centre: for a 200-pixel pad, 50 pixels
            // east.
            var east = pad.Center.ToVector2() + new Vector2(pad.Width / 4, 0);
            _game.OnGameThread(() => Touch(east, TouchLocationState.Pressed));
            GameFixture.WaitFor(() => Account.Instance.Player.Position != start);
            // With a second finger held off the pad, the lifted one no longer steers.
            var away = new Vector2(pad.Right + pad.Width / 2, pad.Top);
            // Touch id 3 marks the second finger, kept apart from the steering one.
            _game.OnGameThread(() => Touch(away, TouchLocationState.Pressed, 3));
            _game.OnGameThread(() => Touch(east, TouchLocationState.Released));
            GameFixture.WaitFor(() => ((VirtualGamePad)InputManager.Instance.GamePad).DPadTouchLocation == null);
            _game.OnGameThread(() => Touch(away, TouchLocationState.Released, 3));
            GameFixture.WaitFor(() => !Account.Instance.Player.IsMoving);
            var end = Account.Instance.Player.Position;
            // Walking only east leaves Y unchanged.
            Assert.Equal(start.Y, end.Y);
            Assert.True(end.X > start.X);

            LogOutAndIn();
            // The hero comes back where the server stored its last step.
            Assert.Equal(end, Account.Instance.Player.Position);
        }

        [Fact]
        public void ChatLineComesBackToTheRoomFromTheHero()
        {
            CreateAccount();
            CreateHero();

            OpenChat();
            Enter(Box("Message"), "hello room");
            Shown(c => c is ChatLabel l && l.Name == _hero && l.Text == "hello room");
        }
    }
}
