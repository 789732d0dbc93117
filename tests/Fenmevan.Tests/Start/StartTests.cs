using Android.Content;
using Android.Views.InputMethods;
using Fenmevan.Database;
using Fenmevan.Map;
using Fenmevan.Utils.Const;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Start
{
    /// <summary>
    /// The start as the program makes it: the host starts Activity1, Game1 loads its content and
    /// shows the sign-in form.
    /// </summary>
    [Collection(GameFixture.Name)]
    public class StartTests
    {
        readonly GameFixture _game;

        public StartTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void ContentLoaderLoadsWhatTheGameNeedsAndASecondStartReadsTheCopiedData()
        {
            // The fixture waited for the sign-in form, which ContentLoader builds after every other
            // step of its try; the screen manager took the GUI on ContentLoaded.
            Assert.NotNull(_game.Gui);
            Assert.All(new[] { "smallFont", "defaultFont", "boldFont" }, f => Assert.NotNull(GameConfig.Fonts[f]));
            Assert.NotNull(GameConfig.Atlas.GetRegion("revive"));
            Assert.All(new[] { "white-label", "black-label", "square-button", "button-highlight", "circle-button-main",
                "circle-button-transparent", "color-button", "toggle-button", "toggle-circle-button", "dialog", "stack-panel",
                "stack-panel-highlight", "stack-panel-disable", "text-box", "combobox", "healthbar", "healthbar-frame" },
                s => Assert.NotNull(Skin.Default.GetStyle(s)));
            Assert.Equal("TiledMaps/13", _game.Game.Services.GetService<MapRenderer>().Map.Name);
            Assert.All(new object[] { DbManager.Items, DbManager.Spells, DbManager.Abilities, DbManager.ChatCommands,
                DbManager.Achievements, DbManager.Dialogues, DbManager.Maps, DbManager.Conditions, DbManager.Upgrades,
                DbManager.Messages, DbManager.Exp }, t => Assert.NotEmpty((System.Collections.IEnumerable)t));
            Assert.All(new[] { "ChangeKeyboard", "ChangeLanguage", "CheckingForUpdates", "CheckingVersion", "Connecting",
                "Email2", "FenmevanLogin", "ForgotPassword", "Language", "Login", "NewAccount", "OutOfDate", "Password2",
                "SaveCredentials", "SetKeyboard", "SetLanguage", "SigningIn", "ValidEmail" },
                k => Assert.NotEmpty(DbManager.FindMessage(k)));

            // A second start finds the copies of the first and reads their version lines.
            var messages = Path.Combine(GameConfig.LocalFolder, "Data", "messages-en.txt");
            File.WriteAllText(messages, File.ReadAllText(messages).Replace("// version 1", "// version 2"));
            DbManager.LoadFiles(p => true);
            Assert.Equal(2, DbManager.FenmevanFiles[DatabaseFileTypes.Messages].Version);
            Assert.StartsWith("// version 2", File.ReadAllText(messages));
            Assert.NotEmpty(DbManager.FindMessage("Login"));
        }

        [Fact]
        public void HostStartsTheLauncherAndTheSoftKeyboardTypesIntoTheSignInForm()
        {
            // The splash is the launcher's drawable (the width in its PNG header).
            var splash = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "splash_screen.png"));
            Assert.Equal(splash[19] | splash[18] << 8, _game.Game.GetSplashScreen().Width);

            var email = _game.Screen("SignInScreen").FindControl<TextBox>("Email");
            var keyboard = (InputMethodManager)_game.Activity.Application.GetSystemService(Context.InputMethodService);
            _game.Tap(email);
            GameFixture.WaitFor(() => _game.Activity.CurrentFocus is Fenmevan.Droid.CustomEditText && keyboard.IsShown);
            _game.OnGameThread(() => _game.Activity.Type("player@fenmevan.test"));
            GameFixture.WaitFor(() => email.Text == "player@fenmevan.test");

            // The action key (Done) closes the keyboard; the form drops the line ending it sends.
            _game.OnGameThread(() => _game.Activity.Type("\r"));
            GameFixture.WaitFor(() => !keyboard.IsShown);
            Assert.Equal("player@fenmevan.test", email.Text);
        }
    }
}
