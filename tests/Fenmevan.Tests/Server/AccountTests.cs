using Fenmevan.Database;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using System.Text.Json.Nodes;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// Account upkeep against the stand-in: password recovery, e-mail and password changes, the
    /// verification e-mail, and a language pack downloaded at the sign-in form.
    /// </summary>
    public class AccountTests : ServerTestBase
    {
        public AccountTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void EnterCreatesNoAccountBeforeTheRulesAreAccepted()
        {
            Press("NewAccount");
            foreach (var name in new[] { "Email1", "Email2" })
                Enter(Box(name), _email);
            foreach (var name in new[] { "Password1", "Password2" })
                Enter(Box(name), Password);
            _game.OnGameThread(() => _game.Gui.ActiveScreen.OnKeyPressed(new KeyboardEventArgs(Keys.Enter, new KeyboardState())));
            Assert.False(Box<Button>("createBtn").IsEnabled);
        }

        [Fact]
        public void ForgottenPasswordOfAKnownEmailIsMailed()
        {
            CreateAccount();
            Press("Logout");
            // A player who forgot the password has none in the form.
            Retype(Box("Password"), "");
            Press("ForgotPassword");

            Find(DbManager.FindMessage("PasswordEmailSent"));
            Press("OK");

            // With the password the mail tells, the player signs in.
            Retype(Box("Password"), Password);
            Press("Login");
            GameFixture.WaitFor(() => Account.Instance.Name == _email);
        }

        [Fact]
        public void LanguageIsDownloadedAfterARecovery()
        {
            CreateAccount();
            Press("Logout");
            Press("ForgotPassword");
            Find(DbManager.FindMessage("PasswordEmailSent"));
            Press("OK");

            DbManager.LanguageManager.DeleteLanguages();
            ChooseLanguage("Português");
            try
            {
                Find("Entrar");
            }
            finally
            {
                ChooseLanguage("English");
                GameFixture.WaitFor(() => GameConfig.Language == Languages.en);
            }
        }

        [Fact]
        public void RecoveryOfAnUnknownEmailIsRefused()
        {
            using var login = new SecondClient.Connection(GameConfig.LoginPort);
            login.Send(Op.CP_RECOVER_PASSWORD, p => p.PutString("nobody-" + _email, 56));

            Assert.Equal((byte)MsgType.AccountNotFound, login.Expect(Op.SP_MESSAGE).GetByte());
        }

        [Fact]
        public void EmailAndPasswordChangeOnTheAccountScreenAndTheNextSignInTakesThem()
        {
            SignInToAnAccountWithAHero();
            Press("Account");

            foreach (var (change, value, answer) in new[] { ("ChangeEmail", _email, "EmailChanged"), ("ChangePassword", Password, "PasswordChanged") })
            {
                Press(change);
                foreach (var name in new[] { "Info1", "Info2" })
                    Enter(Box(name), value);
                Press("OK");
                Find(DbManager.FindMessage(answer));
                Press("OK");
            }

            Press("ResendEmail");
            Find(DbManager.FindMessage("EmailSent"));
            Press("OK");

            // The old password is refused, the new one signs in.
            FenmevanClient.Login.Disconnect();
            Retype(Box("Email"), _email);
            Retype(Box("Password"), SecondClient.Password);
            Press("Login");
            Find(DbManager.FindMessage("UsernameOrPasswordIncorrect1"));
            Press("OK");
            Retype(Box("Password"), Password);
            Press("Login");
            GameFixture.WaitFor(() => Account.Instance.Name == _email);
            Find(DbManager.FindMessage("Play"));
        }

        [Fact]
        public void AccountDialogInGameRefusesATakenEmailAndChangesEmailAndPassword()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            CreateAccount();
            CreateHero();
            _game.Tap(AccountMenu("Account"));

            // A refused e-mail opens the e-mail form again.
            Press("ChangeEmail");
            var email = "new-" + _email;
            foreach (var (value, answer) in new[] { (other.Email, "AccountAlreadyExists"), (email, "EmailChanged") })
            {
                foreach (var name in new[] { "Info1", "Info2" })
                    Enter(Box(name), value);
                Press("OK");
                Find(DbManager.FindMessage(answer));
                Press("OK");
            }
            Assert.Equal(email, Account.Instance.Name);

            ChangePassword("secret9");
            Assert.Equal("secret9", Account.Instance.Password);
        }

        [Fact]
        public void PasswordChangedInGameSignsInAtSwapHero()
        {
            CreateAccount();
            CreateHero();
            // Signed in on the form, which saves the account for the next sign-ins.
            LogOutAndIn();
            _game.Tap(AccountMenu("Account"));
            ChangePassword("secret9");
            Press("Back");
            Press("Back");

            _game.Tap(AccountMenu("SwapHero"));
            Find(_hero);
        }

        [Fact]
        public void PortugueseIsDownloadedAndKeptAndEnglishComesBack()
        {
            // As at a first start, no pack is installed.
            DbManager.LanguageManager.DeleteLanguages();
            ChooseLanguage("Português");

            Find("Idioma : Português");
            Find("Entrar");
            Assert.Contains("Bola de fogo", DbManager.Spells.Select(s => s.name));
            // The next start reads the pack kept on disk.
            DbManager.LoadFiles(p => true);
            Assert.Equal((Languages.pt, "Entrar"), (GameConfig.Language, DbManager.FindMessage("Login")));

            // English is installed: the switch back stays local.
            ChooseLanguage("English");
            GameFixture.WaitFor(() => GameConfig.Language == Languages.en);
            Find(DbManager.FindMessage("Login"));
        }

        [Fact]
        public void PortuguesePackHoldsEveryRowOfTheEnglishData()
        {
            // In Portuguese a row the pack lacks is missing, and a message key missing throws.
            foreach (var name in new[] { "messages", "items", "abilities", "spells", "achievements", "dialogues", "conditions" })
                Assert.Equal(Rows(name, "en"), Rows(name, "pt"));
        }

        [Fact]
        public void AccountScreenChangesThePasswordInAnotherLanguage()
        {
            ChooseLanguage("Português");
            GameFixture.WaitFor(() => GameConfig.Language == Languages.pt);
            try
            {
                SignInToAnAccountWithAHero();
                Press("Account");
                ChangePassword(Password);
            }
            finally
            {
                FenmevanClient.Login.Disconnect();
                ChooseLanguage("English");
                GameFixture.WaitFor(() => GameConfig.Language == Languages.en);
            }
        }

        /// <summary>
        /// The keys of a data file beside the stand-in: the message keys, or each row's id (its first
        /// field).
        /// </summary>
        static IEnumerable<string> Rows(string name, string language)
        {
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name + "-" + language + ".txt"));
            var data = JsonNode.Parse(text.Substring(text.IndexOf('\n') + 1));
            return data is JsonObject messages ? messages.Select(m => m.Key) : data.AsArray().Select(r => r.AsObject().First().Value.ToString());
        }

        /// <summary>
        /// The sign-in form's language label, the language picked and confirmed.
        /// </summary>
        void ChooseLanguage(string name)
        {
            _game.Tap(Shown(c => c.Name == "LanguageLabel"));
            _game.Tap(Find(name));
            Press("OK");
        }

        /// <summary>
        /// The account form's new password, typed twice and taken.
        /// </summary>
        void ChangePassword(string password)
        {
            Press("ChangePassword");
            foreach (var name in new[] { "Info1", "Info2" })
                Enter(Box(name), password);
            Press("OK");
            Find(DbManager.FindMessage("PasswordChanged"));
            Press("OK");
        }

        /// <summary>
        /// Signs in on the form to an account made by the script, whose hero is out of the world
        /// again: the home screen opens.
        /// </summary>
        void SignInToAnAccountWithAHero()
        {
            var account = new SecondClient(GameConfig.LoginPort);
            account.Dispose();
            Enter(Box("Email"), account.Email);
            Enter(Box("Password"), SecondClient.Password);
            Press("Login");
            Find(DbManager.FindMessage("Play"));
        }
    }
}
