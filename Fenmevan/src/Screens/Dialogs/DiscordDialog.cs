/*
 * Message box with an OK button and a Discord icon button. OK or Enter closes it with an OK
 * result. The icon button asks the game to open the Discord invite in a browser and then closes
 * the dialog through Hide, which gives a Cancel result. The controls are rebuilt on each Show.
 */
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using System;

namespace Fenmevan.Screens.Dialogs
{
    class DiscordDialog : DialogScreen
    {
        string _message;
        Microsoft.Xna.Framework.Game _game;

        public DiscordDialog(Microsoft.Xna.Framework.Game game, string message = "")
        {
            _game = game;
            _message = message;
        }

        private void LoadDialog()
        {
            Button discord = new Button
            {
                Image = GameConfig.Atlas.GetRegion("discord-icon"),
                Size = new Size(75, 48),
                Margin = new MonoGame.Extended.Thickness(1),
            };
            discord.Clicked += (object sender, EventArgs args) => DiscordClicked();

            Button ok = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new Size(75, 48);
                c.Margin = new MonoGame.Extended.Thickness(1);
                c.Clicked += (object sender, EventArgs args) => OKClicked();
            });

            StackPanel h = new StackPanel { Orientation = Orientation.Horizontal };
            h.Items.Add(discord);
            // Empty fixed-width label that serves as a gap between the two buttons.
            h.Items.Add(Skin.Default.Create<Label>("white-label", (c) =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Width = 50;
            }));
            h.Items.Add(ok);

            StackPanel v = new StackPanel { Orientation = Orientation.Vertical };
            v.HorizontalAlignment = HorizontalAlignment.Left;
            v.Items.Add(Skin.Default.Create<Label>("white-label", (c) =>
            {
                // The message column is fixed at a width of 350.
                c.Text = _message;
                c.AutoFit = true;
                c.Width = 350;
                c.Name = "Label";
            }));
            v.Items.Add(h);

            StackPanel panel = Skin.Default.Create<StackPanel>("dialog", (c) =>
            {
            });

            panel.Items.Add(v);

            Content = panel;
        }

        /// <summary>
        /// Casts the stored game to FenmevanGame, so the game passed to the constructor must be of
        /// that type.
        /// </summary>
        private void DiscordClicked()
        {
            ((FenmevanGame)_game).OnOpenBrowser("https://discord.gg/EXAMPLE");
            Hide();
        }

        private void OKClicked()
        {
            // OK is assigned before removal so the awaiting ShowDialog completes with OK; Hide is
            // not called here, so its Cancel never runs on this path.
            this.DialogResult = DialogResult.OK;
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void Hide()
        {
            base.Hide();
            // The task completes only once, so this Cancel becomes the awaited result only if no
            // result was set earlier.
            this.DialogResult = DialogResult.Cancel;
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
            if (e.Key == Keys.Enter)
                OKClicked();
        }
    }
}
