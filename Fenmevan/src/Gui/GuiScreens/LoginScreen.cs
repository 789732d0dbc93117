/*
 * Runs the sign-in screen. It builds the email and password form, keeps the player's settings in
 * _account, and takes the client through the steps of signing in. Initialize loads saved settings
 * and then connects or shows the form. The Login button saves settings and calls ConnectToServer.
 * ConnectionOpened, VersionOk and UpdatesOK then move through the version check, the file check
 * and the final login request, in that order. The flags _creatingNewAccount, _changingLanguage and
 * _connecting are shared, and they decide what ConnectionOpened sends and whether Show rebuilds
 * the form.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenmevan.Gui.GuiScreens
{
    /// <summary>
    /// A GUI screen whose Content is swapped between the login form and single-label status panels,
    /// depending on the sign-in step.
    /// </summary>
    class LoginScreen : Screen
    {
        public FenmevanGame Game { get; set; }
        /// <summary>
        /// Current credentials and preferences. TextboxTextChanged, CreateAccount, Login and
        /// ChangeAccount each replace it with a new object, and UpdatesOK sends its Email and
        /// Password.
        /// </summary>
        private UserSettings _account;
        /// <summary>
        /// While true, ConnectionOpened does nothing, so the connections opened for account
        /// creation or password recovery skip the version check.
        /// </summary>
        private bool _creatingNewAccount;
        /// <summary>
        /// True while a background Connect call is running, so Show keeps the status panel instead
        /// of rebuilding the form.
        /// </summary>
        private bool _connecting;
        private string[] _languages;
        /// <summary>
        /// Set when the chosen language is not loaded locally. ConnectionOpened then asks the
        /// server for _newLanguage, and OnChangeLanguage clears it.
        /// </summary>
        private bool _changingLanguage;
        private Const.Languages _newLanguage;
        /// <summary>
        /// Cleared by LoadLogin so the next Update resets the viewport once for the new form.
        /// </summary>
        private bool _hasreload = false;
        public LoginScreen(FenmevanGame game)
        {
            Game = game;
            Name = ScreenIndex.SignInScreen.ToString();
            Content = new StackPanel();

            // Set to true whenever this screen is constructed, before any settings are loaded.
            GameConfig.SaveCredentials = true;

            _languages = new string[] { "English", "Português", "Español", "Deutsch" };
        }

        /// <summary>
        /// Being async void, callers cannot await it or observe its exceptions. The keyboard layout
        /// is applied from saved settings before any connection is made.
        /// </summary>
        public async void Initialize()
        {
            _account = Utility.LoadSettings(Game);

            Utility.ChangeKeyboard(Game, (Const.Keyboards)_account.Keyboard);

            // A missing language takes priority over auto login. The method connects only to fetch
            // the language and returns without building the form.
            if (!DbManager.LanguageManager.HasLanguage(_account.Language))
            {
                _changingLanguage = true;
                _newLanguage = _account.Language;
                await ConnectToServer();
                return;
            }

            // Auto login needs both values to be non-empty. Otherwise the empty or partly filled
            // form is shown.
            if (!string.IsNullOrEmpty(_account.Email) && !string.IsNullOrEmpty(_account.Password))
            {
                //Auto log in
                await ConnectToServer();
            }
            else
                LoadLogin();
        }

        /// <summary>
        /// Rebuilds the whole form and replaces Content on every call. Login, ChangeAccount,
        /// RecoverAccount and ChangeLanguage find the controls named "Email", "Password", "saveCb"
        /// and "LanguageLabel" by these names, so a renamed control breaks them.
        /// </summary>
        public void LoadLogin()
        {
            _hasreload = false;
            var outerPnl = Skin.Default.Create<StackPanel>("dialog",
             c =>
             {               
                 c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
             });

            var pnl2 = Skin.Default.Create<TextBox>("text-box",
                c =>
                {
                   c.Name = "Password";
                   c.Size = new Size(250, 36);
                   // Uses the first character of "." as the mask.
                   c.PasswordCharacter = ".".ToCharArray()[0];
                   c.TextColor = Color.White;
                   c.Text = _account.Password;
                   // Input is limited to between 4 and 16 characters.
                   c.MaxLength = 16;
                   c.MinLength = 4;
                   // A pointer press on the box asks the game to show its on-screen keyboard for
                   // this box.
                   c.PointerDown += (sender, args) => Game.OnShowKeyboard(c, args);
                   c.TextChanged += TextboxTextChanged;
                }
            );

            var pnl3 = Skin.Default.Create<TextBox>("text-box",
                c =>
                {
                    c.Name = "Email";
                    c.Size = new Size(250, 36);
                    c.TextColor = Color.White;
                    c.Text = _account.Email;
                    c.PointerDown += (sender, args) => Game.OnShowKeyboard(c, args);
                    c.TextChanged += TextboxTextChanged;
                });


            // Starts checked only when saved settings hold both an email and a password. Login
            // copies its state into _account.SaveCredentials.
            var saveCb = new CheckBox()
            {
                Text = DbManager.FindMessage("SaveCredentials"),
                Name = "saveCb",
                Size = new Size(250, 24),
                TextColor = Color.White,
                IsChecked = !string.IsNullOrEmpty(_account.Email) && !string.IsNullOrEmpty(_account.Password),
            };

            var forgot = Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Text = DbManager.FindMessage("ForgotPassword");
                    c.PressedColor = Color.Goldenrod;
                    c.UnderLine = true;
                    // RecoverAccount sets PreventRecover after it sends a request, so a form
                    // rebuilt after that shows this link greyed out and disabled.
                    c.IsEnabled = !GameConfig.PreventRecover;
                    c.TextColor = GameConfig.PreventRecover ? Color.Gray : Color.White;
                });

            forgot.Clicked += (sender, args) =>
                RecoverAccount();

            var innerPnl = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Height = GameConfig.GuiHeight,
            };

            // Items are stacked top to bottom in the order added. The empty labels with Height 10
            // act as spacers.
            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                d =>
                {
                    d.Text = DbManager.FindMessage("FenmevanLogin");
                    d.Height = 50;
                    d.TextScale = new Vector2(1.5f, 1.5f);
                }));
            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Text = DbManager.FindMessage("Email2");
                }));
            innerPnl.Items.Add(pnl3);

            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Height = 10;
                }));

            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Text = DbManager.FindMessage("Password2");
                }));

            innerPnl.Items.Add(pnl2);
            innerPnl.Items.Add(saveCb);
            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Height = 10;
                }));

            innerPnl.Items.Add(Skin.Default.Create<Button>("square-button",
                c =>
                {
                    c.Content = DbManager.FindMessage("Login");
                    c.Size = new Size(120, 48);
                    c.BackgroundColor = Color.LimeGreen;
                    c.Clicked += (sender, args) => Login();
                }));

            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Height = 10;
                }));

            innerPnl.Items.Add(Skin.Default.Create<Button>("square-button",
                c =>
                {                  
                    c.Content = DbManager.FindMessage("NewAccount");
                    c.Size = new Size(120, 48);
                    c.Clicked += (sender, args) => CreateAccount();
                }));

            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Height = 10;
                }));

            innerPnl.Items.Add(forgot);

            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    c.Height = 10;
                }));

            innerPnl.Items.Add(Skin.Default.Create<Label>("white-label",
                c =>
                {
                    // Shows the language from GameConfig, and a press opens ChangeLanguage.
                    c.Text = DbManager.FindMessage("Language") + " : " + Utility.GetLanguageString(GameConfig.Language);
                    c.PointerDown += ChangeLanguage;
                    c.Name = "LanguageLabel";
                }));

            outerPnl.Items.Add(innerPnl);

            Content = outerPnl;
        }

        /// <summary>
        /// Hides the active screen and pushes a selection dialog, whose ReturnScreen is that
        /// screen, then waits for the choice. Show is called whatever the result, which removes the
        /// dialog screens and rebuilds the form unless a connection is running.
        /// </summary>
        private async void ChangeLanguage(object sender, EventArgs e)
        {
            var gs = Game.Services.GetService<GuiSystem>();
            var langDlg = new SelectionDialog(_languages.ToList(), DbManager.FindMessage("ChangeLanguage"),
                DbManager.FindMessage("SetLanguage"), null)
            { ReturnScreen = gs.ActiveScreen };
            gs.ActiveScreen.Hide();
            gs.Screens.Add(langDlg);
            if (await langDlg.ShowDialog() == DialogResult.OK)
            {
                var languageLabel = FindControl<Label>("LanguageLabel");
                // The label shows the chosen name right away, even when the language must first be
                // fetched from the server.
                languageLabel.Text = DbManager.FindMessage("Language") + " : " + langDlg.ItemName;
                var language = Utility.GetLanguage(langDlg.ItemName);


                // A language that is not loaded is fetched through a connection, and
                // ConnectionOpened then sends CP_GET_LANGUAGE. A loaded one is applied and saved
                // at once.
                if (!DbManager.LanguageManager.HasLanguage(language))
                {
                    _changingLanguage = true;
                    _newLanguage = language;
                    await ConnectToServer();
                }
                else
                {
                    DbManager.LanguageManager.ChangeLanguage(language);
                    OnChangeLanguage(language);
                }
            }
            Show();
        }
        /// <summary>
        /// Same dialog flow as ChangeLanguage, but for the keyboard layout, which is saved with the
        /// settings.
        /// </summary>
        private async void ChangeKeyboard(object sender, EventArgs e)
        {
            string[] languages = new string[] { "QWERTY", "AZERTY" };
            var gs = Game.Services.GetService<GuiSystem>();
            var keyboardDlg = new SelectionDialog(languages.ToList(), DbManager.FindMessage("ChangeKeyboard"),
                DbManager.FindMessage("SetKeyboard"), null)
            { ReturnScreen = gs.ActiveScreen };
            gs.ActiveScreen.Hide();
            gs.Screens.Add(keyboardDlg);
            if (await keyboardDlg.ShowDialog() == DialogResult.OK)
            {
                // If the name does not parse, kb keeps the enum's zero value, and that value is
                // stored and applied.
                Enum.TryParse(keyboardDlg.ItemName, out Const.Keyboards kb);
                _account.Keyboard = (int)kb;
                Utility.ChangeKeyboard(Game, kb);
                Utility.SaveSettings(_account);

            }

            Show();
        }


        /// <summary>
        /// Strips trailing Enter characters, then mirrors the box into _account. A new UserSettings
        /// is built that carries over Email, Password, SaveCredentials and Keyboard, with the
        /// edited one replaced.
        /// </summary>
        private void TextboxTextChanged(object sender, EventArgs e)
        {
            var tb = (TextBox)sender;

            // Only text that ends in \r or \n is rewritten. Setting Text here raises TextChanged
            // again with the cleaned value.
            if (tb.Text.EndsWith("\r") || tb.Text.EndsWith("\n"))
            {
                tb.Text = Utility.RemoveLineEndings(tb.Text);
            }

            if (tb.Name == "Email")
                _account = new UserSettings { Email = tb.Text, Password = _account.Password, SaveCredentials = _account.SaveCredentials, Keyboard = _account.Keyboard };

            else if (tb.Name == "Password")
                _account = new UserSettings { Email = _account.Email, Password = tb.Text, SaveCredentials = _account.SaveCredentials, Keyboard = _account.Keyboard };
        }

        /// <summary>
        /// Sets _creatingNewAccount before connecting, so ConnectionOpened does not start the
        /// version check on this connection.
        /// </summary>
        private async void RecoverAccount()
        {
            _creatingNewAccount = true;
            var txtBox = FindControl<TextBox>("Email");
            var email = txtBox.Text;
            // Opened here, not through ConnectToServer, which connects only with a password too.
            await Task.Run(() => FenmevanClient.Login.Connect(GameConfig.IPAddress, GameConfig.LoginPort));

            // The email is read from the box before the connection is made. An empty box shows the
            // "ValidEmail" dialog instead of sending a request.
            if (!string.IsNullOrEmpty(email))
            {
                Send.CP_RECOVER_PASSWORD(email);
                _creatingNewAccount = false;
                // Makes the recover link disabled on later rebuilds of the form.
                GameConfig.PreventRecover = true;
            }
            else
                await Parent.ShowDialog(DbManager.FindMessage("ValidEmail"), DialogType.OK);
        }

        /// <summary>
        /// Blocks the caller's thread, polling every 50 ms, until DbManager has loaded. This
        /// happens before the first await, so the wait runs on the calling thread.
        /// </summary>
        private async Task ConnectToServer()
        {
            while (!DbManager.IsLoaded)
                Thread.Sleep(50);

            // A pending language change only opens the connection. There is no status panel and no
            // credentials check, and ConnectionOpened handles the rest.
            if (_changingLanguage)
            {
                await Task.Run(() =>
                {
                    // _connecting is set and cleared inside the task, so it is true only while
                    // Connect runs on the thread pool.
                    _connecting = true;
                    FenmevanClient.Login.Connect(GameConfig.IPAddress, GameConfig.LoginPort);
                    _connecting = false;
                });
                return;
            }

            // With credentials, a "Connecting" panel replaces the form before connecting. Without
            // them, the form is rebuilt and nothing connects.
            if (!string.IsNullOrEmpty(_account.Email) && !string.IsNullOrEmpty(_account.Password))
            {
                var outerPnl = Skin.Default.Create<StackPanel>("dialog", c => { });
                outerPnl.Items.Add(Skin.Default.Create<Label>("white-label", d =>
                {
                    d.Text = DbManager.FindMessage("Connecting");

                }));
                Content = outerPnl;

                await Task.Run(() =>
                {
                    _connecting = true;
                    FenmevanClient.Login.Connect(GameConfig.IPAddress, GameConfig.LoginPort);
                    _connecting = false;
                });
            }
            else
            {
                LoadLogin();
            }
        }

        /// <summary>
        /// Hides this screen.
        /// </summary>
        private void FinishLogin()
        {
            Hide();
        }

        /// <summary>
        /// Once after each LoadLogin, resets the game viewport to the current back buffer size.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (!_hasreload)
            {
                Game.ResetViewport(Game.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                    Game.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight);
                _hasreload = true;
            }
        }

        /// <summary>
        /// Removes and disposes every screen above index 1, from the top down. For example, with 4
        /// screens, indices 3 and 2 go and 0 and 1 stay. Any exception in these steps is caught and
        /// discarded, in which case base.Show may not have run.
        /// </summary>
        public override void Show()
        {
            try
            {
                var gs = Game.Services.GetService<GuiSystem>();
                if (gs.Screens.Count > 1)
                {
                    for (int i = gs.Screens.Count-1; i > 1; i--)
                    {
                        var screen = gs.Screens[i];
                        if (screen != null) gs.Screens.Remove(screen);
                        screen?.Dispose();
                    }
                }

                // During a connection the status panel is kept, and otherwise the form is rebuilt
                // from _account.
                if (!_connecting)
                    LoadLogin();
                base.Show();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Pushes the account dialog and hides this screen. On OK it connects and then sends the
        /// creation request, and Show runs afterwards in every case.
        /// </summary>
        public async void CreateAccount()
        {
            var dlg = new CreateAccountDialog(Game);
            Parent.Screens.Add(dlg);
            Hide();
            if (await dlg.ShowDialog() == DialogResult.OK)
            {
                string email = dlg.Email;
                string password = dlg.Password;
                _creatingNewAccount = true;
                // The new credentials replace _account with SaveCredentials off, so they are not
                // marked for saving. ConnectToServer connects only with credentials in _account.
                _account = new UserSettings { Email = email, Password = password, SaveCredentials = false };
                await ConnectToServer();

                // Sent only after the awaited connect returns, with the email prefixed by "new//".
                // _creatingNewAccount is then cleared.
                Send.CP_CREATEACCOUNT("new//" + email, password);
                _creatingNewAccount = false;
            }
            Show();
        }


        /// <summary>
        /// When isSaving is true, the dialog gets the current box values, stripped of line endings,
        /// and SaveCredentials is set to true. Otherwise it gets null.
        /// </summary>
        public async void ChangeAccount(bool isSaving)
        {
            UserSettings account = null;
            if (isSaving)
            {
                var email = FindControl<TextBox>("Email").Text;
                var password = FindControl<TextBox>("Password").Text;
                email = Utility.RemoveLineEndings(email);
                password = Utility.RemoveLineEndings(password);

                account = new UserSettings
                { Email = email, Password = password, SaveCredentials = true };
            }

            var dlg = new CredentialsDialog(isSaving, account);

            Parent.Screens.Add(dlg);

            Hide();
            await dlg.ShowDialog();

            // Settings loaded by the dialog replace _account, and the following Show rebuilds the
            // form from them, so the boxes display the loaded credentials.
            if (dlg.LoadedSettings != null)
                _account = dlg.LoadedSettings;

            Show();
        }

        /// <summary>
        /// Returns early when no "Email" box exists, for example while a status panel is shown.
        /// </summary>
        private async void Login()
        {
            var txtbx1 = FindControl<TextBox>("Email");
            if (txtbx1 == null) return;
            var email = FindControl<TextBox>("Email").Text;
            var password = FindControl<TextBox>("Password").Text;

            // Any open connection is closed first, so the following connect starts the handshake
            // from ConnectionOpened again.
            if (FenmevanClient.Login.IsConnected) FenmevanClient.Login.Disconnect();
            _creatingNewAccount = false;


            email = Utility.RemoveLineEndings(email);
            password = Utility.RemoveLineEndings(password);

            var savecb = FindControl<CheckBox>("saveCb");
            // The checkbox state is written into _account and saved before connecting.
            _account.SaveCredentials = savecb.IsChecked;
            Utility.SaveSettings(_account);

            // _account is rebuilt from the boxes only when it has no email. Otherwise the values
            // mirrored by TextboxTextChanged are used.
            if (string.IsNullOrEmpty(_account.Email))
                _account = new UserSettings { Email = email, Password = password };

            await ConnectToServer();

        }

        /// <summary>
        /// First handshake step after a connection opens. It does nothing while an account is being
        /// created or recovered. Otherwise it either requests a missing language or sends the
        /// version and device id.
        /// </summary>
        public void ConnectionOpened()
        {
            if (_creatingNewAccount) return;
            // If _newLanguage already equals the current language, the version check runs instead.
            if (_changingLanguage && GameConfig.Language != _newLanguage)
            {
                Send.CP_GET_LANGUAGE(_newLanguage);
            }
            else
            {
                var version = Utility.GetVersion();

                // The device info is built from the login connection and sent with the version.
                byte[] deviceId = Utility.GetDeviceInfo(FenmevanClient.Login);

                Send.CP_VERSION(version, deviceId);

                var outerPnl = Skin.Default.Create<StackPanel>("dialog", c => { });
                outerPnl.Items.Add(Skin.Default.Create<Label>("white-label", d =>
                {
                    d.Text = DbManager.FindMessage("CheckingVersion");
                }));
                Content = outerPnl;
            }
        }

        /// <summary>
        /// Applies the language, stores it in _account and saves the settings. Clearing
        /// _changingLanguage makes the next ConnectionOpened go on to the version check.
        /// </summary>
        public void OnChangeLanguage(Const.Languages newLanguage)
        {
            Utility.ChangeLanguage(newLanguage);
            _account.Language = newLanguage;
            Utility.SaveSettings(_account);
            _changingLanguage = false;
        }

        /// <summary>
        /// A true result moves on to the file check. A false one hides the active screen and shows
        /// the "OutOfDate" message instead of signing in.
        /// </summary>
        public void VersionOk(bool isOk)
        {
            if (isOk)
                CheckForUpdatedFiles();
            else
            {
                Parent.ActiveScreen.Hide();
                Parent.ShowInfoDialog(DbManager.FindMessage("OutOfDate"));
            }
        }

        /// <summary>
        /// Shows a "CheckingForUpdates" panel, then sends the request. UpdatesOK is the step that
        /// follows.
        /// </summary>
        private void CheckForUpdatedFiles()
        {
            var outerPnl = Skin.Default.Create<StackPanel>("dialog", c => { });
            outerPnl.Items.Add(Skin.Default.Create<Label>("white-label", d =>
            {
                d.Text = DbManager.FindMessage("CheckingForUpdates");
            }));
            Content = outerPnl;

            Send.CP_CHECK_UPDATED_FILES();
        }

        public void UpdatesOK()
        {
            // The password is copied to the shared Account before the login request is sent.
            Account.Instance.Password = _account.Password;

            var outerPnl = Skin.Default.Create<StackPanel>("dialog", c => { });
            outerPnl.Items.Add(Skin.Default.Create<Label>("white-label", d =>
            {
                d.Text = DbManager.FindMessage("SigningIn");
            }));
            Content = outerPnl;

            // Final step, which sends the credentials held in _account, not the text currently in
            // the boxes.
            Send.CP_LOGIN(_account.Email, _account.Password);
        }

        /// <summary>
        /// Clears the account-creation flag and shows the form again.
        /// </summary>
        private void Cancel()
        {
            _creatingNewAccount = false;
            LoadLogin();
        }

        /// <summary>
        /// Tab moves focus by name. The checks are separate ifs, so a control picked by one check
        /// is tested again by the later ones. For example, "Email" matches only the last check and
        /// moves to "Password".
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Keys.Tab)
            {
                // With no focused control, Tab does nothing.
                if (Parent.FocusedControl == null) return;

                // The old control loses focus before a new one is chosen. If no name matches, the
                // same control is focused again below.
                Parent.FocusedControl.IsFocused = false;

                if (Parent.FocusedControl.Name == "Password2")
                    Parent.FocusedControl = FindControl<TextBox>("Email1");

                if (Parent.FocusedControl.Name == "Password1")
                    Parent.FocusedControl = FindControl<TextBox>("Password2");

                if (Parent.FocusedControl.Name == "Email2")
                    Parent.FocusedControl = FindControl<TextBox>("Password1");

                if (Parent.FocusedControl.Name == "Email1")
                    Parent.FocusedControl = FindControl<TextBox>("Email2");

                if (Parent.FocusedControl.Name == "Email")
                    Parent.FocusedControl = FindControl<TextBox>("Password");

                (Parent.FocusedControl as TextBox)?.Focus();
            }
        }
    }
}
