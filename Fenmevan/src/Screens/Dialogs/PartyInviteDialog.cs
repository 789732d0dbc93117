/*
 * Shows the party invites the local player has received, one row each with accept and reject
 * buttons. Every row and button carries the invite's dictionary key in its Tag, and the handlers
 * read it back to address the server request. Accepting sends the accept request and removes the
 * dialog with an OK result. Rejecting sends the reject request, drops the invite locally, marks
 * the party dirty and rebuilds the list in place. Closing by button or Escape goes through Hide,
 * which sets Cancel and detaches the screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.WorldContent;

namespace Fenmevan.Screens.Dialogs
{
    class PartyInviteDialog : DialogScreen
    {

        private Game _game;
        /// <summary>
        /// Key of the invite last acted on, copied from the clicked button's Tag.
        /// </summary>
        private int _partyhandle;
        public PartyInviteDialog(Game game)
        {
            _game = game;
        }

        /// <summary>
        /// Rebuilds Content from ReceivedInvites, so it runs on every Show and again after each
        /// rejection.
        /// </summary>
        private void LoadDialog()
        {

            TextureRegion2D checkImage = GameConfig.Atlas.GetRegion("checked-30");
            TextureRegion2D cancelImage = GameConfig.Atlas.GetRegion("cancel-30");

            StackPanel closenPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items = {

                    Skin.Default.Create<Button>("square-button", d =>
                    {
                        d.Text = DbManager.FindMessage("Close");
                        d.Size = new Size(75, 48);
                        d.Clicked += new EventHandler((object sender, EventArgs args) => CancelClicked());
                    })
                }
            };


            StackPanel message = new StackPanel()
            {
                Name = "PartyPanel",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 120,
                Height = Account.Instance.Player.Party.ReceivedInvites.Count * 44
            };

            // add each party invite
            foreach (KeyValuePair<int, PartyInvite> kv in Account.Instance.Player.Party.ReceivedInvites)
            {
                StackPanel panel = Skin.Default.Create<StackPanel>("stack-panel", c =>
                {
                    c.Size = new Size(GameConfig.GuiWidth - 120, 44);
                    c.Tag = kv.Key;
                    c.Orientation = Orientation.Horizontal;
                    c.HorizontalAlignment = HorizontalAlignment.Left;
                    c.VerticalAlignment = VerticalAlignment.Top;
                    c.Padding = new MonoGame.Extended.Thickness(4, 0);
                });
                // add client name
                Label l = new Label(kv.Value.Name) { Width = GameConfig.GuiWidth - 260 };


                Button b1 = Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Size = new Size(40, 40);
                    c.Clicked += PartyAccept;
                    c.Image = checkImage;
                    c.ImageSize = new MonoGame.Extended.Size2(36, 36);
                    c.Tag = kv.Key;

                });
                Button b2 = Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Size = new Size(40, 40);
                    c.Clicked += PartyReject;
                    c.Image = cancelImage;
                    c.ImageSize = new MonoGame.Extended.Size2(36, 36);
                    c.Tag = kv.Key;

                });


                panel.Items.Add(l);
                // Reject is placed before accept, with a spacer between them to keep them apart.
                panel.Items.Add(b2);
                panel.Items.Add(new Label() { Width = 50 });
                panel.Items.Add(b1);

                message.Items.Add(panel);

            }

            SliderPanel scrollPanel = new SliderPanel
            {
                Orientation = Orientation.Vertical,
                Items = { message },
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Centre,
                Size = new Size(GameConfig.GuiWidth - 120, GameConfig.GuiHeight - 180)
            };



            StackPanel panel2 = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth - 100, GameConfig.GuiHeight - 100);
                c.Items.Add(new Label(DbManager.FindMessage("PartyInvites")) { TextColor = Color.White });
                c.Items.Add(scrollPanel);
                c.Items.Add(closenPanel);
            });

            this.Content = panel2;

        }

        /// <summary>
        /// Removes the screen directly rather than through Hide, so DialogResult stays OK instead
        /// of being reset to Cancel.
        /// </summary>
        private void PartyAccept(object sender, EventArgs e)
        {
            Button obj = sender as Button;
            _partyhandle = (int)obj.Tag;

            Fenmevan.Network.Send.CP_ACCEPT_PARTY_INVITE(_partyhandle);

            DialogResult = DialogResult.OK;

            if (this.Parent != null)
                this.Parent.Screens.Remove(this);
        }

        private void PartyReject(object sender, EventArgs e)
        {
            Button obj = sender as Button;
            _partyhandle = (int)obj.Tag;

            Fenmevan.Network.Send.CP_REJECT_PARTY_INVITE(_partyhandle);
            // The invite is removed locally right away, so the rebuild below no longer shows it;
            // IsDirty flags the party data as changed.
            Account.Instance.Player.Party.RemoveReceivedInvite(_partyhandle);
            Account.Instance.Player.Party.IsDirty = true;

            LoadDialog();
        }

        private void CancelClicked()
        {
            Hide();
        }

        /// <summary>
        /// DialogResult is set to Cancel after base.Hide, and the Parent check lets Hide run safely
        /// on a screen that was never added.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            DialogResult = DialogResult.Cancel;

            if (this.Parent != null)
                this.Parent.Screens.Remove(this);
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Escape cancels the dialog, and keys are not passed on to the base handler.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Keys.Escape)
                CancelClicked();
        }

    }
}
