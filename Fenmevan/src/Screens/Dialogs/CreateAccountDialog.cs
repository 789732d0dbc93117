/*
 * An account-creation screen. Show builds its controls, and the user types an email and a password
 * twice each, then accepts the privacy policy and the rules. Changing either checkbox hides this
 * screen, opens an AcceptDialog on the parent, waits for the answer, then brings this screen back
 * and enables the create button only when both items are accepted. CreateAccount checks the four
 * fields, sets Email and Password, may save them to a new settings slot file, sets DialogResult to
 * OK and removes the screen from its parent. Controls are later found by Name, so the names given
 * in LoadDialog must match the FindControl lookups.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network.Crypto;
using Fenmevan.Utils;

namespace Fenmevan.Screens.Dialogs
{
    internal class CreateAccountDialog : DialogScreen
    {
        /// <summary>
        /// Set when CreateAccount starts and cleared only after every check passes. After a failed
        /// check it stays true, so later Show calls skip LoadDialog and keep the existing controls
        /// and their typed text.
        /// </summary>
        private bool _isCreating;
        private FenmevanGame _game;
        /// <summary>
        /// Guard shared by both checkbox handlers. While one handler waits on its accept dialog, or
        /// sets IsChecked itself, any further CheckedStateChanged call returns at once instead of
        /// opening a second dialog.
        /// </summary>
        private bool _ischecking = false;

        public DialogType DialogType { get; set; }

        /// <summary>
        /// Filled only after CreateAccount's checks pass, so a caller can read it once DialogResult
        /// is OK.
        /// </summary>
        public string Email { get; internal set; }

        public string Password { get; internal set; }

        public CreateAccountDialog(FenmevanGame game)
        {
            _game = game;
        }

        /// <summary>
        /// Builds a fresh control tree on each call and replaces Content, unless a creation attempt
        /// is still marked in progress.
        /// </summary>
        private void LoadDialog()
        {
            if (_isCreating)
                return;


            var title = new HeaderControl(DbManager.FindMessage("Account"));

            var stack = Skin.Default.Create<StackPanel>("dialog", c => c.Width = 256);


            var policyCb = new CheckBox()
            {
                Text = DbManager.FindMessage("PrivacyPolicy"),
                Name = "policyCb",
                Size = new Size(250, 24),
                TextColor = Color.White
            };

            var rulesCb = new CheckBox()
            {
                Text = DbManager.FindMessage("Rules"),
                Name = "rulesCb",
                Size = new Size(250, 24),
                TextColor = Color.White
            };

            var saveCb = new CheckBox()
            {
                Text = DbManager.FindMessage("SaveCredentials"),
                Name = "saveCb",
                Size = new Size(250, 24),
                TextColor = Color.White
            };

            // Only policy and rules open accept dialogs. The save checkbox is read directly when
            // the account is created.
            policyCb.CheckedStateChanged += OnPolicyChecked;
            rulesCb.CheckedStateChanged += OnRulesChecked;

            var buttonsPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Cancel");
                        c.Width = 120;
                        c.Height = 48;
                        c.Margin = new Thickness(1);
                        c.BackgroundColor = Color.Red;
                        c.Clicked += (object sender, EventArgs args) => Cancel();
                    }),
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Name = "createBtn";
                        // The button starts disabled. Only the checkbox handlers enable it, once
                        // both policy and rules are checked. The Enter shortcut checks the same
                        // flag.
                        c.IsEnabled = false;
                        c.Content = DbManager.FindMessage("Create");
                        c.Width = 120;
                        c.Height = 48;
                        c.BackgroundColor = Color.Green;
                        c.Margin = new Thickness(1);
                        c.Clicked += (object sender, EventArgs args) => CreateAccount();
                    })
                }
            };

            var mainPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    // Email

                    Skin.Default.Create<Label>("white-label", c =>
                        {
                            c.Text = DbManager.FindMessage("Email2");
                        }),
                    Skin.Default.Create<TextBox>("text-box", c =>
                    {
                        c.Name = "Email1";
                        c.Size = new Size(250, 36);
                        c.TextColor = Color.White;
                        c.MaxLength = 64;
                        // Tapping a field passes that text box to the game so it can show a
                        // keyboard for it.
                        c.PointerDown += (object sender, PointerEventArgs args) => _game.OnShowKeyboard(c, args);
                    }),
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = DbManager.FindMessage("ConfirmEmail");
                    }),
                    Skin.Default.Create<TextBox>("text-box", c =>
                    {
                        c.Name = "Email2";
                        c.Size = new Size(250, 36);
                        c.TextColor = Color.White;
                        c.MaxLength = 64;
                         c.PointerDown += (object sender, PointerEventArgs args) => _game.OnShowKeyboard(c, args);
                   }),

                    // Password

                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = DbManager.FindMessage("Password2");
                    }),
                    Skin.Default.Create<TextBox>("text-box", c =>
                    {
                        c.Name = "Password1";
                        c.Size = new Size(250, 36);
                        c.PasswordCharacter = ".".ToCharArray()[0];
                        c.TextColor = Color.White;
                        c.MaxLength = 64;
                        // CreateAccount checks the length of at least 4 again itself after
                        // stripping characters, so the message there covers input shorter than
                        // this limit.
                        c.MinLength = 4;
                        c.PointerDown += (object sender, PointerEventArgs args) => _game.OnShowKeyboard(c, args);
                    }),
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = DbManager.FindMessage("ConfirmPassword");
                    }),
                    Skin.Default.Create<TextBox>("text-box", c =>
                    {
                        c.Name = "Password2";
                        c.Size = new Size(250, 36);
                        c.PasswordCharacter = ".".ToCharArray()[0];
                        c.TextColor = Color.White;
                        c.MaxLength = 64;
                        c.MinLength = 4;
                        c.PointerDown += (object sender, PointerEventArgs args) => _game.OnShowKeyboard(c, args);
                    }),

                    policyCb,
                    rulesCb,
                    saveCb
                }
            };

            stack.Items.Add(title);
            stack.Items.Add(mainPanel);
            stack.Items.Add(buttonsPanel);

            Content = stack;
        }

        /// <summary>
        /// Runs on any change to the rules checkbox, including unchecking it. The final checked
        /// state comes from the dialog result, not from the click, so accepting always leaves the
        /// box checked and any other result clears it.
        /// </summary>
        private async void OnRulesChecked(object sender, EventArgs e)
        {
            if (_ischecking)
                return;

            _ischecking = true;
            var policyCb = FindControl<CheckBox>("policyCb");
            var rulesCb = FindControl<CheckBox>("rulesCb");
            var createBtn = FindControl<Button>("createBtn");
            // The parent is kept in a local so the dialog is added to, and this screen is
            // reactivated on, the same screen collection even though this screen is hidden in
            // between.
            var gs = Parent;
            Hide();
            string rules = DbManager.GetRules();
            var dlg = new AcceptDialog(rules, true, Policy.Rules);
            gs.Screens.Add(dlg);
            var res = await dlg.ShowDialog();
            if (res != DialogResult.OK)
                rulesCb.IsChecked = false;
            else
                rulesCb.IsChecked = true;

            // Restores this dialog after the accept dialog closes, so it becomes visible and
            // receives input again.
            IsVisible = true;
            gs.ActiveScreen = this;

            if (rulesCb.IsChecked && policyCb.IsChecked)
                createBtn.IsEnabled = true;
            else
                createBtn.IsEnabled = false;

            // Only this handler also sets the green color when the button becomes enabled.
            if (createBtn.IsEnabled)
                createBtn.BackgroundColor = Color.Green;

            _ischecking = false;
        }

        /// <summary>
        /// Mirrors OnRulesChecked but shows the privacy policy text and drives policyCb. Either
        /// handler can complete the pair that enables the create button.
        /// </summary>
        private async void OnPolicyChecked(object sender, EventArgs e)
        {
            if (_ischecking)
                return;

            _ischecking = true;
            var policyCb = FindControl<CheckBox>("policyCb");
            var rulesCb = FindControl<CheckBox>("rulesCb");
            var createBtn = FindControl<Button>("createBtn");
            var gs = Parent;
            Hide();
            string rules = DbManager.GetPrivacyPolicy();
            var dlg = new AcceptDialog(rules, true, Policy.Privacy);
            gs.Screens.Add(dlg);
            var res = await dlg.ShowDialog();
            if (res != DialogResult.OK)
                policyCb.IsChecked = false;
            else
                policyCb.IsChecked = true;

            IsVisible = true;
            gs.ActiveScreen = this;

            if (rulesCb.IsChecked && policyCb.IsChecked)
                createBtn.IsEnabled = true;
            else
                createBtn.IsEnabled = false;

            _ischecking = false;
        }

        /// <summary>
        /// Line endings are removed from all fields, and null characters from the passwords, before
        /// the checks run. The checks then run in a fixed order: valid email, emails match,
        /// password at least 4 characters, passwords match. The first failure shows a message and
        /// returns with the dialog still open.
        /// </summary>
        private async void CreateAccount()
        {
            _isCreating = true;
            var email1 = FindControl<TextBox>("Email1").Text;
            var email2 = FindControl<TextBox>("Email2").Text;
            var password1 = FindControl<TextBox>("Password1").Text;
            var password2 = FindControl<TextBox>("Password2").Text;

            email1 = Utility.RemoveLineEndings(email1);
            email2 = Utility.RemoveLineEndings(email2);
            password1 = Utility.RemoveLineEndings(password1);
            password2 = Utility.RemoveLineEndings(password2);
            password1 = password1.Replace("\0", string.Empty);
            password2 = password2.Replace("\0", string.Empty);

            if (!email1.IsValidEmail())
            {
                // The rejected email is added to the message. For example, "a@b" would be shown
                // after the ValidEmail text if IsValidEmail rejects it.
                await Parent.ShowDialog(DbManager.FindMessage("ValidEmail") + email1.ToString(), DialogType.OK);
                return;
            }

            if (email1 != email2)
            {
                await Parent.ShowDialog(DbManager.FindMessage("EmailMatch"), DialogType.OK);
                return;
            }

            if (password1.Length < 4)
            {
                await Parent.ShowDialog(DbManager.FindMessage("PasswordLonger"), DialogType.OK);
                return;
            }

            if (password1 != password2)
            {
                await Parent.ShowDialog(DbManager.FindMessage("PasswordsMatch"), DialogType.OK);
                return;
            }

            _isCreating = false;

            // These must be set before SaveAccount, because it reads the Email and Password
            // properties rather than the local values.
            Email = email1;
            Password = password1;

            var saveCb = FindControl<CheckBox>("saveCb");
            
            if (saveCb.IsChecked)
                SaveAccount();

            Hide();

            // Set after Hide and before removal from the parent, so whoever waits on this dialog
            // sees OK.
            DialogResult = DialogResult.OK;

            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        /// <summary>
        /// Writes a new UserSettings record as JSON to the next free slot file. The password is
        /// stored as returned by Crypto.Encrypt. Both acceptance flags are written as true, which
        /// matches the create button needing both checkboxes. LoginDate holds the current local
        /// time in ticks.
        /// </summary>
        private void SaveAccount()
        {
            GameConfig.SaveCredentials = true;
            var file = GetFileName();

            var crypto = new Crypto(6);
            var settings = new UserSettings()
            {
                Email = Email,
                Password = crypto.Encrypt(Password),
                SaveCredentials = true,
                LoginDate = DateTime.Now.Ticks,
                Keyboard = 0,
                AcceptedRules = true,
                AcceptedPrivacy = true
            };

            var jsonMan = new JsonManager<UserSettings>();
            jsonMan.Save(file, settings);
        }

        /// <summary>
        /// Creates the settings folder if it is missing, then tries settings_Slot_0.json,
        /// settings_Slot_1.json and so on, and returns the first name that does not exist. If slots
        /// 0 and 1 exist it returns slot 2; if only slot 1 exists it returns slot 0.
        /// </summary>
        private string GetFileName()
        {
            string settingsFolder = GameConfig.LocalFolder;
            if (!Directory.Exists(settingsFolder))
                Directory.CreateDirectory(settingsFolder);

            var files = Directory.EnumerateFiles(settingsFolder).ToList();

            int slotNum = 0;
            string fileName = Path.Combine(settingsFolder, $"settings_Slot_{slotNum}.json");
            while (File.Exists(fileName))
            {
                slotNum++;
                fileName = Path.Combine(settingsFolder, $"settings_Slot_{slotNum}.json");
            }

            return fileName;
        }

        /// <summary>
        /// Sets DialogResult to Cancel and removes the screen in the same order CreateAccount uses
        /// for OK. Email and Password stay unset.
        /// </summary>
        private void Cancel()
        {
            Hide();

            DialogResult = DialogResult.Cancel;

            if (Parent != null)
                Parent.Screens.Remove(this);
            
        }

        /// <summary>
        /// Controls are built before base.Show, so they exist when the screen first appears.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Enter runs CreateAccount only while the create button exists and is enabled, giving the
        /// same gate as a click. Escape always cancels.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Enter && FindControl<Button>("createBtn")?.IsEnabled == true)
                CreateAccount();
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
        }
    }
}
