/*
 * Builds and runs an account management screen showing the account name and label-buttons for
 * changing email or password, resending verification, viewing the rap sheet, switching account and
 * going back. Load rebuilds the whole control tree into _mainDialog, and it runs again after
 * edits, on cancel and on every Show. ChangeAccountInfo swaps the content for a two-box form, and
 * OK checks the input, sends the request and keeps the new value in _tempInfo until OnEmailUpdated
 * or OnPasswordUpdated applies it. Saved credentials are the settings*.json files in
 * GameConfig.LocalFolder, read and written through JsonManager<UserSettings>.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Network.Crypto;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Fenmevan.Gui.GuiScreens
{
    /// <summary>
    /// Screen subclass that also implements IScreen; _mainDialog is replaced with a fresh panel on
    /// every Load call.
    /// </summary>
    class AccountScreen : Screen, IScreen
    {
        /// <summary>
        /// Set only by ChangeAccount(bool), from the credentials dialog's loaded settings, and by
        /// LoadSettings, from the most recently used settings file with its password already passed
        /// through Decrypt.
        /// </summary>
        private UserSettings _account;
        /// <summary>
        /// Holds the new email or password between OK sending the request and the matching
        /// On...Updated call; reset to an empty string afterwards, and OnCancel also clears it.
        /// </summary>
        private string _tempInfo;
        private StackPanel _mainDialog;

        #region Screen Overrides

        public FenmevanGame Game { get; set; }

        /// <summary>
        /// The getter always yields null and the setter discards its value, so code reading
        /// ReturnScreen from this screen gets no screen to go back to.
        /// </summary>
        public Screen ReturnScreen
        {
            get { return null; }
            set { }
        }


        /// <summary>
        /// The cast requires the passed game to be a FenmevanGame or it throws; the Name comes from
        /// ScreenIndex so GetScreen lookups by that name find this screen, and the UI is built
        /// immediately.
        /// </summary>
        public AccountScreen(Microsoft.Xna.Framework.Game game)
        {
            Game = (FenmevanGame)game;
            Name = ScreenIndex.AccountScreen.ToString();
            Load();
        }

        /// <summary>
        /// Each call creates every control anew, so text typed into the ChangeAccountInfo form is
        /// discarded and the name label re-reads Account.Instance.Name; this is how a changed email
        /// becomes visible after OnEmailUpdated.
        /// </summary>
        public void Load()
        {
            //panel is displayed 
            _mainDialog = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            //header
            var headerLabel = Skin.Default.Create<Label>("white-label", d =>
            {
                d.Text = "Account";
                d.Font = GameConfig.Fonts["smallFont"];
                d.TextScale = new Vector2(3, 3);
                d.Height= 64;
                // Landscape aligns left and any other orientation centres; the buttons below apply
                // the same rule to their HorizontalAlignment.
                d.HorizontalTextAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
                d.VerticalTextAlignment = VerticalAlignment.Top;
                
                d.Width = GameConfig.GuiWidth;
                d.Padding = new Thickness(10);
            });

            //buttons
            var changeEmailButton = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("ChangeEmail");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
            });

            var changePasswordButton = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("ChangePassword");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
            });

            var resendEmailButton = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("ResendEmail");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                // ResendVerification finds this label by the name "VerifyLabel" to disable it
                // after a press.
                c.Name = "VerifyLabel";
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
                // While GameConfig.PreventValidate is true the label is disabled and grey; since
                // ResendVerification sets that flag, every later Load recreates it disabled.
                c.IsEnabled = !GameConfig.PreventValidate;
                c.TextColor = GameConfig.PreventValidate ? Color.Gray : Color.White;

            });
            var rapSheetButton = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("RapSheet");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
            });

            var backButton = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
            });

            //events
            changeEmailButton.Clicked += (sender, args) => ChangeEmail();
            changePasswordButton.Clicked += (sender, args) => ChangePassword();
            resendEmailButton.Clicked += (sender, args) => ResendVerification();
            rapSheetButton.Clicked += (sender, args) => RapSheet();
            backButton.Clicked += (sender, args) => Back();

            //name
            var nameLabel = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = WorldContent.Account.Instance.Name;
                c.Height = 46;
                c.Padding = new Thickness(10);
                c.TextColor = Color.Goldenrod;
                c.TextScale = new Vector2(1.25f, 1.25f);
                c.PressedColor = Color.Goldenrod;
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = GameConfig.Orientation == WindowOrientation.Landscape ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
            });
            // Pressing the account name opens the account switcher rather than editing the name.
            nameLabel.Clicked += (sender, args) => ChangeAccount();


            int width = GameConfig.GuiWidth;
            // Both orientations give GuiHeight - 55, e.g. a GuiHeight of 800 gives a panel 745
            // high.
            int height = GameConfig.Orientation == WindowOrientation.Landscape ? GameConfig.GuiHeight - 55 : GameConfig.GuiHeight - 55;

            // right stack panel is rendered.
            var rightStackPanel = new StackPanel { Orientation = Orientation.Vertical, Size = new (width, height), HorizontalAlignment = HorizontalAlignment.Left };
            rightStackPanel.Items.Add(nameLabel);
            // The spacer pushes the action labels downward; its height is GuiHeight - 350 in
            // landscape and GuiHeight - 405 otherwise, e.g. 450 or 395 for a GuiHeight of 800.
            rightStackPanel.Items.Add(new Label { Height =  GameConfig.Orientation == WindowOrientation.Landscape ? GameConfig.GuiHeight - 350 : GameConfig.GuiHeight - 55 - 350});//spacer
            rightStackPanel.Items.Add(changeEmailButton);
            rightStackPanel.Items.Add(changePasswordButton);
            rightStackPanel.Items.Add(resendEmailButton);
            rightStackPanel.Items.Add(rapSheetButton);
            rightStackPanel.Items.Add(backButton);

            var hero = rightStackPanel;

            //panel is rendered.
            if (GameConfig.Orientation == WindowOrientation.Landscape)
            {
                _mainDialog.Items.Add(headerLabel);
                _mainDialog.Items.Add(hero);
            }
            else
            {
                _mainDialog.Items.Add(headerLabel);
                _mainDialog.Items.Add(hero);
            }
            // Assigning Content replaces whatever the screen showed before, including an open
            // ChangeAccountInfo form.
            Content = _mainDialog;
        }

        /// <summary>
        /// Loads every settings file into allSettings and records each one's path in FileName, so
        /// the chosen entry can be saved back to the same file.
        /// </summary>
        private async void ChangeAccount()
        {
            //changes accounts
            var json = new JsonManager<UserSettings>();
            List<UserSettings> allSettings = new ();
            string folder = GameConfig.LocalFolder;
            foreach (var file in Directory.EnumerateFiles(folder))
            {
                // The test is on the full path's ending and the bare file name's start, e.g.
                // "settings2.json" qualifies but "usersettings.json" and "settings2.txt" do not.
                if (file.EndsWith(".json") && Path.GetFileName(file).StartsWith("settings"))
                {
                    var setting = json.Load(file);
                    setting.FileName = file;
                    allSettings.Add(setting);
                }
            }

            //get all emailaccounts
            var emailList = allSettings.Where(f => !string.IsNullOrEmpty(f.Email)).Select(f => f.Email).ToList();
            
            //show dropdown email selections
            SelectionDialog modDlg = new(emailList, DbManager.FindMessage("Account"), DbManager.FindMessage("SelectAccount") + "?", null) { ReturnScreen = this };
            Hide();
            var screens = Game.Services.GetService<GuiSystem>();

            screens.Screens.Add(modDlg);

            if(await modDlg.ShowDialog() == DialogResult.OK)
            {
                string selection = modDlg.ItemName;

                //get new settings
                UserSettings sel = allSettings.Where(f=>f.Email == selection).First();

                //update login date and save
                sel.LoginDate = DateTime.Now.Ticks;
                json.Save(sel.FileName, sel);

                //disconnect from socket
                if(FenmevanClient.Login.IsConnected)
                    FenmevanClient.Login.Disconnect();

                // Blocks the calling thread for 500 ms between the disconnect and showing the
                // sign-in screen.
                Thread.Sleep(500);
                //set new screen
                var screen = (LoginScreen)screens.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                screen.Initialize();
                screen.Show();
            }
            else
            {
                //back to current screen
                Show();
            }
        }

        private void ChangeEmail()
        {
            ChangeAccountInfo("Email");
        }

        private void ChangePassword()
        {
            ChangeAccountInfo("Password");
        }

        /// <summary>
        /// The info argument is both the word placed in the labels, e.g. "New" + "Email" + ":", and
        /// the key OK branches on, so callers must pass exactly "Email" or "Password" for a request
        /// to be sent.
        /// </summary>
        public void ChangeAccountInfo(string info)
        {
            //panel is displayed 
            var modalPanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                // Moves the form up by a quarter of GuiHeight, e.g. -200 for a GuiHeight of 800.
                c.Offset = new Vector2(0, -GameConfig.GuiHeight / 4);
            });

            var panel = new StackPanel { Orientation = Orientation.Vertical };

            panel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("New") + info + ":";
            }));

            panel.Items.Add(Skin.Default.Create<TextBox>("text-box", c =>
            {
                // OK locates the two boxes by the names "Info1" and "Info2".
                c.Name = "Info1";
                c.Size = new (250, 36);
                c.MaxLength = 64;
                // The minimum of 4 is set only for passwords; OK checks the length again itself.
                c.MinLength = info == "Password" ? 4 : 0;
                c.TextColor = Color.White;
                // Pressing either box asks the game to show the keyboard for that control.
                c.PointerDown += (sender, args) => Game.OnShowKeyboard(c, args);
            }));

            panel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Confirm") + info + ":";
            }));

            panel.Items.Add(Skin.Default.Create<TextBox>("text-box", c =>
            {
                c.Name = "Info2";
                c.Size = new(250, 36);
                c.MaxLength = 64;
                c.MinLength = info == "Password" ? 4 : 0;
                c.TextColor = Color.White;
                c.PointerDown += (sender, args) => Game.OnShowKeyboard(c, args);
            }));

            panel.Items.Add(new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
            Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("Cancel");
                c.Width = 75;
                c.Height = 48;
                c.Margin = new Thickness(1);
                c.BackgroundColor= Color.Red;
                // Cancel just calls Load, throwing away the form and restoring the main view.
                c.Clicked += (sender, args) => Cancel();
            }),
            Skin.Default.Create<Label>("white-label", c =>
            {
                c.Width = 50;
            }),
            Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("OK");
                c.Width = 75;
                c.Height = 48;
                c.BackgroundColor= Color.Green;
                c.Margin = new Thickness(1);
                // The handler captures this call's info, so OK branches on the same key that
                // labelled the form.
                c.Clicked += (sender, args) => OK(info);
            }),
                }
            });

            modalPanel.Items.Add(panel);
            Content = modalPanel;
        }


        private async void OK(string info)
        {

            var _control1 = FindControl<TextBox>("Info1");
            var _control2 = FindControl<TextBox>("Info2");

            // The dialog passes the raw "Email" or "Password" key. When neither branch matches,
            // nothing is sent and the code still falls through to the "AccountUpdate" confirmation.
            if(info == "Email")
            {
                string info1 = _control1.Text.Trim();
                string info2 = _control2.Text.Trim();

                info1 = Utility.RemoveLineEndings(info1);
                info2 = Utility.RemoveLineEndings(info2);
                info1 = info1.Replace("\0", string.Empty);
                info2 = info2.Replace("\0", string.Empty);

                // Only the first box is validated as an email; the second is only compared with
                // it.
                if(!info1.IsValidEmail())
                {
                    await Parent.ShowDialog(DbManager.FindMessage("ValidEmail"), DialogType.OK);
                    return;
                }

                if(info1 != info2)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("EmailMatch"), DialogType.OK);
                    return;
                }

                // Stored before sending so the later OnEmailUpdated call has the value to write.
                _tempInfo = info1;
                Send.CP_UPDATE_EMAIL(info1);
            }
            else if(info == "Password")
            {
                string info1 = _control1.Text.Trim();
                string info2 = _control2.Text.Trim();

                info1 = Utility.RemoveLineEndings(info1);
                info2 = Utility.RemoveLineEndings(info2);
                info1 = info1.Replace("\0", string.Empty);
                info2 = info2.Replace("\0", string.Empty);

                // The length is counted after cleaning, e.g. " ab c " becomes "ab c", length 4,
                // which passes.
                if (info1.Length < 4)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("PasswordLonger"), DialogType.OK);
                    return;
                }
                else if (info1 != info2)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("PasswordsMatch"), DialogType.OK);
                    return;
                }

                _tempInfo = info1;
                Send.CP_UPDATE_PASSWORD(info1);
            }

            // The main panel is emptied down to one AccountUpdate label; the next Load rebuilds
            // the full view.
            _mainDialog.Items.Clear();
            _mainDialog.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("AccountUpdate");
            }));

            Content = _mainDialog;
        }

        /// <summary>
        /// Does nothing unless SaveCredentials is on; every settings file whose Email equals the
        /// current account name is rewritten, so several files with that email all change. Any type
        /// other than "Email" is treated as a password and passed through Encrypt before saving.
        /// </summary>
        internal static void UpdateSettings(string type, string info)
        {
            if(!GameConfig.SaveCredentials) return;

            string folder = GameConfig.LocalFolder;

            var json = new JsonManager<UserSettings>();
            // Uses the same Crypto(6) construction that LoadSettings uses for Decrypt.
            var c = new Crypto(6);

            foreach (var file in Directory.EnumerateFiles(folder))
            {
                if (file.EndsWith(".json") && Path.GetFileName(file).StartsWith("settings"))
                {
                    UserSettings userSettings = json.Load(file);
                    if(userSettings.Email == Account.Instance.Name)
                    {
                        if (type == "Email")
                            userSettings.Email = info;
                        else
                            userSettings.Password = c.Encrypt(info);
                        json.Save(file, userSettings);
                    }
                }
            }
        }

        public void OnEmailUpdated()
        {
            // Order matters: UpdateSettings finds the saved file by the old account name, so the
            // name is changed and _tempInfo cleared only after it runs.
            UpdateSettings("Email", _tempInfo);
            Account.Instance.Name = _tempInfo;
            Load();
            _tempInfo = "";
        }

        /// <summary>
        /// Same sequence as OnEmailUpdated; the files are matched by account name, which this
        /// method leaves unchanged.
        /// </summary>
        public void OnPasswordUpdated()
        {
            UpdateSettings("Password", _tempInfo);
            Account.Instance.Password = _tempInfo;
            Load();
            _tempInfo = "";
        }

        /// <summary>
        /// Reopens the email form and drops any pending value.
        /// </summary>
        public void OnCancel()
        {
            ChangeAccountInfo("Email");
            _tempInfo = "";
        }

        private void Cancel()
        {
            Load();
        }

        /// <summary>
        /// Hands the account's rap sheet and the value 3 to the dialog; this screen is hidden and
        /// the dialog returns to it through ReturnScreen.
        /// </summary>
        private async void RapSheet()
        {
            RapSheetDialog modDlg = new(Game, WorldContent.Account.Instance.RapSheet, 3) { ReturnScreen = this };
            Hide();
            Parent.Screens.Add(modDlg);
            await modDlg.ShowDialog(); 
        }

        /// <summary>
        /// The label is disabled at once and PreventValidate is set so later Load calls keep it
        /// disabled; nothing in this class clears the flag again.
        /// </summary>
        private void ResendVerification()
        {
            Label verifyLabel = FindControl<Label>("VerifyLabel");
            verifyLabel.IsEnabled = false;
            verifyLabel.TextColor= Color.Gray;
            Send.CP_VERIFICATION_EMAIL();
            GameConfig.PreventValidate = true;
        }

        /// <summary>
        /// Creates a new HomeScreen on each call, adds it to the GuiSystem list and shows it; this
        /// screen is not hidden or removed here.
        /// </summary>
        private void Back()
        {
            var screens = Game.Services.GetService<GuiSystem>();
            HomeScreen hs = new (Game);
            screens.Screens.Add(hs);
            hs.Show();
        }

        /// <summary>
        /// Builds a vertical panel of level title, appearance image and player name; with no player
        /// both strings stay empty and the image gets a null region.
        /// </summary>
        private StackPanel CreateHeroPanel()
        {
            string name = "";
            string title = "";
            TextureRegion2D textureRegion = null;
            var player = WorldContent.Account.Instance.Player;
            if(player != null) 
            {
                name = player.Name;
                textureRegion = player.Appearance.GetImage();
                title = DbManager.FindMessage("Level") + player.Level;
            }

            // Landscape uses half of GuiHeight; otherwise the larger of half the width and half of
            // (GuiHeight - 260), e.g. width 480 and height 800 give max(240, 270) = 270 and a
            // 210-square image.
            var size = 200f;
            if(GameConfig.Orientation == WindowOrientation.Landscape)
                size = GameConfig.GuiHeight * 0.5f;
            else
                size = Math.Max(GameConfig.GuiWidth * 0.5f, (GameConfig.GuiHeight - 260) * 0.5f);

            // Landscape narrows the panel to GuiWidth - 160; other orientations use the full
            // width.
            var leftStackPanel = new StackPanel { Orientation = Orientation.Vertical, Size = new (GameConfig.Orientation == WindowOrientation.Landscape ? GameConfig.GuiWidth - 160 : GameConfig.GuiWidth, (int)size)};

            //title
            leftStackPanel.Items.Add(new Label(title)
            {
                TextColor = Color.White,
                Font = GameConfig.Fonts["smallFont"],
                TextScale = new Vector2(1.5f, 1.5f),
                Height = 30,
                Origin = new Point(-10, 0),
            });

            //image
            leftStackPanel.Items.Add(new Image(textureRegion) { Size = new((int)size - 60, (int)size - 60) });

            //name
            leftStackPanel.Items.Add(new Label(name)
            {
                TextColor = Color.White,
                Font = GameConfig.Fonts["smallFont"],
                TextScale = new Vector2(1.5f, 1.5f),
                Height = 30,
                Width = 120,
                Origin = new Point(-10, 0)
            });

            return leftStackPanel;
        }

        /// <summary>
        /// Offers only English; it hides whichever screen is active, which the dialog returns to,
        /// updates the label named "LanguageLabel" on OK, and calls Show whatever the result.
        /// </summary>
        private async void ChangeLanguage(object sender, EventArgs e)
        {
            var languages = new string[] { "English" };
            var gs = Game.Services.GetService<GuiSystem>();
            SelectionDialog langDlg = new(languages.ToList(), DbManager.FindMessage("ChangeLanguage"), DbManager.FindMessage("SetLanguage"), null);
            langDlg.ReturnScreen = gs.ActiveScreen;
            gs.ActiveScreen.Hide();
            gs.Screens.Add(langDlg);

            if(await langDlg.ShowDialog() == DialogResult.OK)
            {
                Label languageLabel = FindControl<Label>("LanguageLabel");
                languageLabel.Text = DbManager.FindMessage("Language") + " : " + DbManager.FindMessage("LanguageSettings");
            }
            Show();
        }

        private void RecoverAccount()
        {
        }

        /// <summary>
        /// Removes screens above index 1 from the GuiSystem list, keeping any named AccountScreen,
        /// and disposes each non-null screen it visits; then rebuilds the controls and shows the
        /// screen.
        /// </summary>
        public override void Show()
        {
            try
            {
                var screens = Game.Services.GetService<GuiSystem>();

                if (screens.Screens.Count > 1)
                {

                    //remove all screens on top of this
                    for (int i = screens.Screens.Count - 1; i > 1; i--)
                    {
                        var s = screens.Screens[i];
                        if (s != null)
                        {
                            if (s.Name != ScreenIndex.AccountScreen.ToString())
                                screens.Screens.Remove(s);
                        }

                        if (s != null)
                            s.Dispose();
                    }

                }

                Load();
                base.Show();
            }
            catch { }
        }

        /// <summary>
        /// When saving, the "Email" and "Password" boxes are read by name, stripped of line endings
        /// without trimming, and wrapped in settings with SaveCredentials true; after the dialog
        /// closes, its LoadedSettings, if not null, replace _account and the screen is shown again.
        /// </summary>
        public async void ChangeAccount(bool isSaving)
        {
            UserSettings userSettings = null;
            if(isSaving)
            {
                string email = FindControl<TextBox>("Email").Text;
                string password = FindControl<TextBox>("Password").Text;

                email = Utility.RemoveLineEndings(email);
                password = Utility.RemoveLineEndings(password);

                userSettings = new UserSettings()
                {
                    Email = email,
                    Password = password,
                    SaveCredentials = true
                };
            }
            
            CredentialsDialog credentialsDialog = new(isSaving, userSettings);
            Parent.Screens.Add(credentialsDialog);
            Hide();
            await credentialsDialog.ShowDialog();
            if (credentialsDialog.LoadedSettings != null)
                _account = credentialsDialog.LoadedSettings;

            Show();
        }

        /// <summary>
        /// If LocalFolder exists its settings files are read; otherwise the folder is created and
        /// the settings files in LocalApplicationData are loaded and then moved into it, their
        /// FileName still holding the old path. With no files at all _account stays unchanged.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                var json = new JsonManager<UserSettings>();
                List<UserSettings> allSettings = new ();
                string folder = GameConfig.LocalFolder;

                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.EnumerateFiles(folder))
                    {
                        if (file.EndsWith(".json") && Path.GetFileName(file).StartsWith("settings"))
                        {
                            var setting = json.Load(file);
                            setting.FileName = file;
                            allSettings.Add(setting);
                        }
                    }
                }
                else
                {
                    //move settings from the old location
                    Directory.CreateDirectory(GameConfig.LocalFolder);
                    string oldFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    foreach (var file in Directory.EnumerateFiles(oldFolder))
                    {
                        if (file.EndsWith(".json") && Path.GetFileName(file).StartsWith("settings"))
                        {
                            var setting = json.Load(file);
                            setting.FileName = file;
                            allSettings.Add(setting);
                            File.Move(file, Path.Combine(GameConfig.LocalFolder, Path.GetFileName(file)));
                        }
                    }
                }

                //most recent login
                UserSettings latest = allSettings.OrderByDescending(f => f.LoginDate).FirstOrDefault();
                if (latest != null)
                {
                    var c = new Crypto(6);
                    latest.Password = c.Decrypt(latest.Password);
                    _account = latest;
                }
            }
            catch { }
        }

        /// <summary>
        /// Closing behaves exactly like pressing Back.
        /// </summary>
        public void Close()
        {
            Back();
        }
        #endregion
    }
}
