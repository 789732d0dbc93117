/*
 * Shows one offense record in a dialog and lets the user revoke it. The constructor puts up a
 * waiting label, and Show calls LoadContent, which builds the detail view and swaps it into
 * Content only once Offense has been assigned. Checking the Revoked box toggles the reason box and
 * the Revoke button together. Revoke checks the reason length, sends the revoke request (plus an
 * unmute for mute punishments) and then closes. Close, also reached through Cancel and Escape,
 * removes the dialog from its parent and shows the return screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Gui.Dialogs
{
    internal class OffenseDialog : DialogScreen
    {
        /// <summary>
        /// Must be assigned before Show; while it is null, LoadContent returns at once and the
        /// waiting label stays as the content.
        /// </summary>
        public Offense Offense{get; internal set;}
        Game _game;
        /// <summary>
        /// Used only to address the unmute request sent when a mute is revoked.
        /// </summary>
        string _playerName;
        TextBox _revokeReason;
        Button _revokeBtn;

        public OffenseDialog(Game game, string playerName)
        {
            _game = game;
            _playerName = playerName;
            Name = "OffenseDialog";
            Content = new Label(DbManager.FindMessage("PleaseWait"));
        }

        public void LoadContent()
        {
            if (Offense == null) return;
            var pgame = (FenmevanGame)_game;
            // Duration counts minutes, so 1500 becomes "1 D, 1 Hr, and 0 Min"; the value
            // int.MaxValue is shown as "Forever" instead.
            var ts = new TimeSpan(0, Offense.Duration, 0);
            var duration = string.Format("{0} D, {1} Hr, and {2} Min", ts.Days, ts.Hours, ts.Minutes);
            if (Offense.Duration == int.MaxValue) duration = "Forever";

            var name = Skin.Default.Create<Label>("white-label", c =>
                        { c.Text = Offense.CharacterName;});
            var infraction = Skin.Default.Create<Label>("white-label", c =>
                        { c.Text = DbManager.FindMessage("Offense") + Offense.Infraction.ToString();});
            var date = Skin.Default.Create<Label>("white-label", c =>
                        { c.Text = "Date: " + Offense.Date.ToString("g");});
            var dur = Skin.Default.Create<Label>("white-label", c => 
                        { c.Text = "Duration: " + duration.ToString();});
            var createdBy = Skin.Default.Create<Label>("white-label", c =>
                        { c.Text = "Created by: " + Offense.CreatedBy.ToString();});
            var cReason = Skin.Default.Create<Label>("white-label", c =>
                        { c.Text = "Reason: " + Offense.Reason.ToString();
                        c.Width = GameConfig.GuiWidth - 20; c.AutoFit = true;});

            // Namelock offenses hide the checkbox; an offense that is already revoked shows it
            // checked and disabled, so it cannot be unrevoked here.
            var isRevoked = new CheckBox() { Text = "Revoked", Size=new Size(250, 24), TextColor = Color.Black,
                IsVisible = Offense.Infraction != Fenmevan.Utils.Const.Infraction.Namelock, IsChecked = Offense.IsRevoked,
                IsEnabled = !Offense.IsRevoked && Offense.Infraction != Fenmevan.Utils.Const.Infraction.Namelock
            };
            isRevoked.CheckedStateChanged += RevokeChecked;
            
            _revokeReason = Skin.Default.Create<TextBox>("text-box", c => 
                        { c.Name = "textBox"; c.Size = new Size(GameConfig.GuiWidth-10, 48); c.MinLength = 12; c.TextColor = Color.White; 
                        c.PointerDown += (sender, args) => pgame.OnShowKeyboard(c, args);
                        // The reason box starts enabled only when the checkbox is disabled, so for
                        // an open offense it stays locked until RevokeChecked turns it on.
                        c.IsEnabled = !isRevoked.IsEnabled; c.IsVisible = isRevoked.IsVisible; c.MinLength=12;c.MaxLength=256;
                        c.VerticalTextAlignment = VerticalAlignment.Top;});
            var revokedBy = Skin.Default.Create<Label>("white-label", c =>
                        { c.Text = "Revoked by: " + Offense.RevokedBy;});
            // Starts disabled and is only enabled through RevokeChecked, so a revoke always
            // requires ticking the checkbox first.
            _revokeBtn = Skin.Default.Create<Button>("square-button", c =>
                        { c.Text = "Revoke"; c.Name = "Revoke"; c.IsEnabled = false; c.IsVisible = isRevoked.IsVisible;
                        c.Margin = new Thickness(0, 4); c.Size = new Size(80,48);
                        c.Clicked += (sender, args) => Revoke();});
            var scrollPanel = new SliderPanel {
                HorizontalAlignment = HorizontalAlignment.Left, Orientation=Orientation.Vertical,
                Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight-80), Name ="ScrollPanel"
            };
            
            scrollPanel.Items.Add(infraction);
            scrollPanel.Items.Add(date);
            scrollPanel.Items.Add(dur);
            scrollPanel.Items.Add(createdBy);
            scrollPanel.Items.Add(cReason);
            scrollPanel.Items.Add(isRevoked);
            scrollPanel.Items.Add(_revokeReason);
            // A revoked offense shows who revoked it and fills the box with the stored reason in
            // place of the Revoke button.
            if (Offense.IsRevoked)
            {
                scrollPanel.Items.Add(revokedBy);
                _revokeReason.Text = Offense.RevokeReason;
            }
            else scrollPanel.Items.Add(_revokeBtn);
            var grid = new StackPanel {
                Orientation = Orientation.Vertical,
                Items = {
                    name,
                    scrollPanel,
                    Skin.Default.Create<Button>("square-button", x => {
                        x.Text = "Cancel"; x.Size = new Size(80,48);
                        x.Clicked += (sender, args) => Close();
                    })
                }
            };

            var stackPanel = Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight); });
            stackPanel.Items.Add(grid);
            Content = stackPanel;
        }

        async void Revoke()
        {
            // Matches the MinLength of 12 set on the box; a shorter reason shows a message and
            // keeps the dialog open.
            if (_revokeReason.Text.Length < 12)
            {
                await this.Parent.ShowDialog("Please provide a revoke reason.", DialogType.OK);
                return;
            }
            Send.CP_REVOKE_OFFENSE(Offense, Offense.CharacterName, _revokeReason.Text);
            // The unmute goes to the name passed to the constructor, not to Offense.CharacterName.
            if (Offense.Punishment == Fenmevan.Utils.Const.Punishment.Mute) Send.CP_UNMUTE(_playerName);
            Close();
        }

        void RevokeChecked(object sender, EventArgs e)
        {
            // Flips the current state rather than reading the checkbox, so the box and button stay
            // in step with the tick only because they start disabled for an open offense.
            _revokeReason.IsEnabled = !_revokeReason.IsEnabled;
            _revokeBtn.IsEnabled = _revokeReason.IsEnabled;
            if (_revokeReason.IsEnabled)
            {
                // Focus is set on the control, through its OnFocus call, and on the GuiSystem, and
                // the on-screen keyboard is opened, so typing lands in the reason box at once.
                _revokeReason.Focus();
                var game = ((FenmevanGame)_game);
                game.OnShowKeyboard(_revokeReason, null);
                var guiSystem = game.Services.GetService<GuiSystem>();
                _revokeReason.OnFocus(guiSystem);
                guiSystem.FocusedControl = _revokeReason;
            }
        }

        void Close()
        {
            // The result is Cancel on every path, including after a successful revoke.
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            ReturnScreen.Show();
        }

        public override void Show()
        {
            // The content is rebuilt on each Show, so it reflects the Offense assigned at that
            // moment.
            LoadContent();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            // Escape closes the dialog the same way Cancel does; other keys are ignored.
            if (e.Key == Keys.Escape) Close();
        }
    }
}
