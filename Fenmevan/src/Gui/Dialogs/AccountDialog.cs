/*
 * Builds an account dialog that shows the player's name and verification state and lets them
 * request a verification e-mail or change their e-mail or password. LoadDialog assembles the main
 * view into _mainDialog and makes it the Content. ChangeAccountInfo swaps in an entry form, and OK
 * validates the two entries, keeps the new value in _tempInfo and sends the update request. The
 * reply handlers OnEmailUpdated and OnPasswordUpdated apply _tempInfo to the account and the saved
 * settings, rebuild the view and clear _tempInfo. Show calls LoadDialog before the base Show, so
 * the view is built fresh each time the dialog opens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Network.Crypto;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.IO;

namespace Fenmevan.Gui.Dialogs
{
    /// <summary>
    /// Every view change works by replacing Content with a newly built panel, so no control state
    /// survives from one view to the next.
    /// </summary>
    internal class AccountDialog : DialogScreen
    {
        /// <summary>
        /// Used only to open the on-screen keyboard when a text box is pressed.
        /// </summary>
        readonly FenmevanGame _game;
        /// <summary>
        /// LoadDialog replaces this panel on each call, and OK clears and reuses it to show the
        /// update notice while the reply is pending.
        /// </summary>
        StackPanel _mainDialog;

        //Temporary to confirm update
        string _tempInfo;

        public AccountDialog(FenmevanGame game) 
        {
            _game = game;
            Name = "AccountDialog";
        }

        public void LoadDialog()
        {
            // Spans the whole GUI area; the scrolling contents below are GuiHeight - 70 tall,
            // leaving 70 for the Back row.
            _mainDialog = Skin.Default.Create<StackPanel>("dialog", c => c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight));

            // The empty start value is always overwritten by one of the two branches.
            string verificationText = "";
            if (Account.Instance.Verified)
                verificationText = DbManager.FindMessage("AccountVerified");
            else
                verificationText = DbManager.FindMessage("AccountNotVerified2");


            // A single row holding the account name, a 20-wide empty label as a gap, and the
            // status in green when verified or red when not.
            var infoPanel = new StackPanel { Orientation = Orientation.Horizontal };
            infoPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => {
                c.Text = Account.Instance.Name;                
                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                c.Height = 50;
            }));
            infoPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => {                
                c.Width = 20;
            }));
            infoPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => {
                c.Text = Account.Instance.Verified ? DbManager.FindMessage("VERIFIED") : DbManager.FindMessage("NOTVERIFIED");
                c.TextColor = Account.Instance.Verified ? Color.LimeGreen : Color.Red;
                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                c.Height = 50;
            }));

            var infoPanelStack = infoPanel;

            // Holds everything except the Back row and is sized to fit above it, with 100 for a
            // GuiHeight of 800.
            var infos = new SliderPanel { Orientation = Orientation.Vertical };

            infos.HorizontalAlignment = HorizontalAlignment.Left;
            infos.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 70);

            //Info 1
            infos.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Account");
                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                c.Height = 50;
            }));

            // Labels with only a height set and no text act as vertical spacers between sections.
            infos.Items.Add(Skin.Default.Create<Label>("white-label", c => {

                c.Height = 20;
            }));

            infos.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = verificationText;
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.AutoFit = true;
                c.Width = GameConfig.GuiWidth - 100;
            }));

            infos.Items.Add(Skin.Default.Create<Label>("white-label", c => {

                c.Height = 20;
            }));


            infos.Items.Add(infoPanelStack);

            infos.Items.Add(Skin.Default.Create<Label>("white-label", c => {

                c.Height = 20;
            }));




            var changeDetails = new StackPanel { Orientation = Orientation.Vertical };

            changeDetails.Items.Add(Skin.Default.Create<Button>("square-button", d =>
            {
                d.Text = DbManager.FindMessage("ChangeEmail");
                d.Size = new Size(150, 48);
                d.Margin = new Thickness(1);
                d.Clicked += (sender, args) => ChangeEmail();
            }));

            changeDetails.Items.Add(Skin.Default.Create<Label>("white-label", c => {
                c.Width = 50;
            }));

            changeDetails.Items.Add(Skin.Default.Create<Button>("square-button", d =>
            {
                d.Text = DbManager.FindMessage("ChangePassword");
                d.Size = new Size(150, 48);
                d.Margin = new Thickness(1);
                d.Clicked += (sender, args) => ChangePassword();
            }));

            infos.Items.Add(changeDetails);

            infos.Items.Add(Skin.Default.Create<Label>("white-label", c => {

                c.Height = 30;
            }));

            // This text and the resend button stay in the panel when the account is verified, but
            // they are hidden.
            infos.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("RequestEmail");
                c.AutoFit = true;
                c.Width = GameConfig.GuiWidth - 50;
                c.IsVisible = !Account.Instance.Verified;
            }));

            infos.Items.Add(Skin.Default.Create<Button>("square-button", d =>
            {
                d.Text = DbManager.FindMessage("ResendEmail");
                // VerificationEmail finds the button by this name, so the two must stay the same.
                d.Name = "Verify";
                d.Size = new Size(200, 48);
                d.Margin = new Thickness(1);
                d.Clicked += (sender, args) => VerificationEmail();
                d.IsVisible = !Account.Instance.Verified;
            }));

            var contents = infos;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Items.Add(Skin.Default.Create<Button>("square-button", c => {
                c.Text = DbManager.FindMessage("Back");
                c.Name = "Back";
                c.Size = new Size(75, 48);
                c.HorizontalAlignment = HorizontalAlignment.Left;
                // Back closes the whole dialog rather than returning to an earlier view.
                c.Clicked += (sender, args) => Close();
                c.BackgroundColor = Color.Red;
             }
            ));

            buttons.VerticalAlignment = VerticalAlignment.Bottom;

            var buttonsStack = buttons;

            _mainDialog.Items.Add(contents);
            _mainDialog.Items.Add(buttonsStack);

            Content = _mainDialog;
        }

        /// <summary>
        /// The button is disabled before the request is sent so repeated clicks send nothing more.
        /// It stays disabled until LoadDialog builds a new button.
        /// </summary>
        private void VerificationEmail()
        {
            var button = FindControl<Button>("Verify");

            button.IsEnabled = false;

            Send.CP_VERIFICATION_EMAIL();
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
        /// The info word both selects the validation rules in OK and is joined into the labels, so
        /// "Password" gives the New message, then "Password", then a colon. _mainDialog is left
        /// untouched; Cancel rebuilds it with LoadDialog.
        /// </summary>
        public void ChangeAccountInfo(string info)
        {
            var backGround = Skin.Default.Create<StackPanel>("dialog", c => {
                // Moves the form up by a quarter of the GUI height, so a GuiHeight of 800 gives an
                // offset of -200.
                c.Offset = new Vector2(0, -GameConfig.GuiHeight / 4);
            });

            var changePanel = new StackPanel { Orientation = Orientation.Vertical };

            changePanel.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = DbManager.FindMessage("New") + info + ":"));
            changePanel.Items.Add(Skin.Default.Create<TextBox>("text-box", c => {
                // OK reads the entries back through the names Info1 and Info2.
                c.Name = "Info1";
                c.Size = new Size(250, 36);
                c.MaxLength = 64;
                // A password needs at least 4 characters, the same limit OK checks. An e-mail has
                // no minimum here.
                c.MinLength = info == "Password" ? 4 : 0;
                c.TextColor = Color.White;
                c.PointerDown += (sender, args) => _game.OnShowKeyboard(c,args);
            }));

            changePanel.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = DbManager.FindMessage("Confirm") + info + ":"));
            changePanel.Items.Add(Skin.Default.Create<TextBox>("text-box", c => {
                c.Name = "Info2";
                c.Size = new Size(250, 36);
                c.MaxLength = 64;
                c.MinLength = info == "Password" ? 4 : 0;
                c.TextColor = Color.White;
                c.PointerDown += (sender, args) => _game.OnShowKeyboard(c, args);
            }));


            var confirm = new StackPanel { Orientation = Orientation.Horizontal };

            confirm.Items.Add(Skin.Default.Create<Button>("square-button", c => {
                c.Content = DbManager.FindMessage("Cancel");
                c.Width = 75;
                c.Height = 48;
                c.Margin = new Thickness(1);
                c.BackgroundColor = Color.Red;
                c.Clicked += (sender, args) => Cancel();
            }
            ));

            confirm.Items.Add(Skin.Default.Create<Label>("white-label", c => {
                c.Width = 50;
            }));

            confirm.Items.Add(Skin.Default.Create<Button>("square-button", c => {
                c.Content = DbManager.FindMessage("OK");
                c.Width = 75;
                c.Height = 48;
                c.BackgroundColor = Color.Green;
                c.Margin = new Thickness(1);
                // The lambda captures info, so OK knows which field this form was opened for.
                c.Clicked += (sender, args) => OK(info); ;
            }
            ));

            changePanel.Items.Add(confirm);

            var changePanelStack = changePanel;

            backGround.Items.Add(changePanelStack);

            Content = backGround;
        }

        /// <summary>
        /// Each failed check shows a message and returns, which leaves the form and its entries in
        /// place so the user can correct them.
        /// </summary>
        async void OK(string info)
        {
            var txtBox1 = FindControl<TextBox>("Info1");
            var txtBox2 = FindControl<TextBox>("Info2");

            // info is the "Email" or "Password" key the panel was opened with. If it is neither,
            // nothing is sent, yet the panel below still switches to the update notice.
            if (info == "Email")
            {
                string email1 = txtBox1.Text;
                string email2 = txtBox2.Text;

                email1 = email1.RemoveLineEndings();
                email2 = email2.RemoveLineEndings();

                //Also check for empty characters
                email1 = email1.Replace("\0", string.Empty);
                email2 = email2.Replace("\0", string.Empty);

                // Only the first entry is checked for format. The second must match it exactly, so
                // it cannot pass with a different value.
                if (!email1.IsValidEmail())
                {
                    await Parent.ShowDialog(DbManager.FindMessage("ValidEmail"), DialogType.OK);
                    return;
                }

                //Check to see if email is the same
                if (email1 != email2)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("EmailMatch"), DialogType.OK);
                    return;
                }

                // The value is held until the server confirms the change. While it is non-empty,
                // OnKeyPressed ignores Escape.
                _tempInfo = email1;

                Send.CP_UPDATE_EMAIL(email1);
            }
            else if (info == "Password")
            {
                string password1 = txtBox1.Text;
                string password2 = txtBox2.Text;

                password1 = password1.RemoveLineEndings();
                password2 = password2.RemoveLineEndings();

                //Also check for empty characters
                password1 = password1.Replace("\0", string.Empty);
                password2 = password2.Replace("\0", string.Empty);

                // The length is measured after stripping, so "abc" followed by a null character
                // counts as 3 and is rejected.
                if (password1.Length < 4)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("PasswordLonger"), DialogType.OK);
                    return;
                }
                else if (password1 != password2)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("PasswordsMatch"), DialogType.OK);
                    return;
                }

                // Kept so OnPasswordUpdated can apply it to the account once the change is
                // confirmed.
                _tempInfo = password1;

                //Send request
                Send.CP_UPDATE_PASSWORD(password1);
            }

            // The main panel is cleared to show only the update notice until a reply handler calls
            // LoadDialog to rebuild it.
            _mainDialog.Items.Clear();
            _mainDialog.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = DbManager.FindMessage("AccountUpdate")));

            Content = _mainDialog;
        }

        /// <summary>
        /// When saving credentials is on, writes the account name and an encrypted password to
        /// settings.json in the local folder, replacing whatever the file held.
        /// </summary>
        void UpdateSettings()
        {
            if (GameConfig.SaveCredentials == false) return;

            string email = Account.Instance.Name;
            string pass = Account.Instance.Password;

            string folderPath = GameConfig.LocalFolder;
            string loginSettingsPath = Path.Combine(folderPath, "settings.json");

            var crypto = new Crypto(6);

            // The e-mail is written as plain text and only the password passes through Encrypt.
            var settings = new UserSettings {
                Email = email,
                Password = crypto.Encrypt(pass),
                SaveCredentials = true
            };

            JsonManager<UserSettings> jsonManager = new JsonManager<UserSettings>();
            jsonManager.Save(loginSettingsPath, settings);
        }

        /// <summary>
        /// Called once the server confirms the e-mail change. The saved file is found by the old
        /// address, so it is updated before the account name is replaced. LoadDialog then rebuilds
        /// the screen with the new name.
        /// </summary>
        public void OnEmailUpdated()
        {
            AccountScreen.UpdateSettings("Email", _tempInfo);
            Account.Instance.Name = _tempInfo;

            LoadDialog();

            _tempInfo = "";           
        }

        /// <summary>
        /// Applies the confirmed password to the account and the saved settings, then rebuilds the
        /// view. _tempInfo is cleared last so both calls still see the new value.
        /// </summary>
        public void OnPasswordUpdated()
        {
            Account.Instance.Password = _tempInfo;
            AccountScreen.UpdateSettings("Password", _tempInfo);

            LoadDialog();

            _tempInfo = "";
        }

        /// <summary>
        /// Reopens the e-mail form and clears the pending value, which also lets Escape close the
        /// dialog again.
        /// </summary>
        public void OnCancel()
        {
            ChangeAccountInfo("Email");
            _tempInfo = "";
        }

        /// <summary>
        /// Rebuilds the main view from scratch, dropping anything typed into the form.
        /// </summary>
        void Cancel()
        {
            LoadDialog();
        }

        /// <summary>
        /// Sets a Cancel result and removes the dialog from its parent's screens. Without a parent,
        /// only the result is set.
        /// </summary>
        void Close()
        {
            DialogResult = DialogResult.Cancel;

            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {     
            // prevent exiting if you're in the middle of editing a value
            if (!string.IsNullOrEmpty(_tempInfo)) return;

            // Escape is ignored from the moment OK stores a value until a reply handler or
            // OnCancel clears it.
            if (e.Key == Keys.Escape) Close();
        }
    }
}
