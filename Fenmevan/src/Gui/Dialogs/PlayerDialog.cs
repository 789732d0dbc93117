/*
 * Builds a panel of actions on another player: a left column with name, picture, level, optional
 * behavior points and the Stats, Moderate and Purchases buttons, and a right column of message,
 * trade, friend, ignore and party buttons. LoadDialog reads the target player and the global
 * Account state to set each control's text, color, visibility and enabled flag, and Show runs it
 * again so these match the state at that moment. Click handlers change Account lists, restyle
 * their own button looked up by its Name, send network requests and mostly end with Close, which
 * removes the dialog from its parent's screens.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    internal class PlayerDialog : DialogScreen
    {
        /// <summary>
        /// The player this dialog acts on; every handler reads its Name, Id, Handle, MapId or
        /// Position.
        /// </summary>
        private Player _character;
        private Game _game;

        /// <summary>
        /// The content is built here and rebuilt on every Show.
        /// </summary>
        public PlayerDialog(Player character, Game game)
        {
            _game = game;
            _character = character;
            LoadDialog(character);
        }

        private void LoadDialog(Player character)
        {
            var dialog = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });

            var outerStack = new StackPanel();
            var canvas = new Canvas
            {
                Size = new Size(50, 50),
                Image = character.Appearance.GetImage()
            };

            var entityRenderer = _game.Services.GetService<EntityRenderer>();
            // Reads the collision tile under the target player and casts its Flag to TileTypes.
            TileTypes flag = (TileTypes)entityRenderer.CollisionGrid.CollisionWorld.GetTileData(character.Position).Flag;
            // True only when that tile is not WaterCovered and the local player is alive.
            bool isButtonsEnabled = flag != TileTypes.WaterCovered && Account.Instance.Player.IsAlive;

            var buttonStack = new StackPanel { Orientation = Orientation.Vertical };
            buttonStack.Items.Add(Skin.Default.Create<Label>("white-label", c => { c.Text = character.Name; }));
            buttonStack.Items.Add(canvas);
            buttonStack.Items.Add(Skin.Default.Create<Label>("white-label", c => { c.Text = "Level " + character.Level; }));
            buttonStack.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "Behavior: " + character.Settings.PkPoints;
                // Shown only when the target's Handle is nonzero; the Message, Trade and Ignore
                // buttons use the same test for IsEnabled.
                c.IsVisible = _character.Handle != ushort.MinValue;
            }));

            buttonStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "Stats";
                c.Size = new Size(75, 54);
                c.BackgroundColor = Color.Black;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => ShowStats();
            }));

            buttonStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "Moderate";
                c.Size = new Size(100, 54);
                c.BackgroundColor = Color.White;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Moderate();
                c.Name = "Moderate";
                // Visible for Authority 0, 1, 2 or 4 and hidden for 3 or anything above 4.
                c.IsVisible = Account.Instance.Authority < 3 || Account.Instance.Authority == 4;
            }));            

            buttonStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "Purchases";
                c.Size = new Size(100, 54);
                c.BackgroundColor = Color.White;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Purchases();
                c.Name = "Purchases";
                // Visible only for Authority 0 or 1.
                c.IsVisible = Account.Instance.Authority < 2;
            }));

            var isInParty = Account.Instance.Player.Party.HasMember(character.Id);
            bool ptButtonEnabled = false;
            // A captain always gets the button; anyone else gets it only for a target with a
            // nonzero Handle who is not already a party member, so a non-captain looking at a
            // fellow member with Handle 5 sees it disabled.
            if (Account.Instance.Player.Party.IsCaptain) ptButtonEnabled = true;
            else if (_character.Handle != ushort.MinValue && !isInParty) ptButtonEnabled = true;
            else ptButtonEnabled = false;

            var actionStack = new StackPanel { Orientation = Orientation.Vertical };

            actionStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Message");
                c.Size = new Size(150, 54);
                c.BackgroundColor = Color.Cyan;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Whisper();
                c.IsEnabled = _character.Handle != ushort.MinValue;
            }));

            actionStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Trade");
                c.Size = new Size(150, 54);
                c.BackgroundColor = Color.Yellow;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Trade();
                c.IsEnabled = _character.Handle != ushort.MinValue;
            }));

            actionStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                // Text and color both depend on whether the name is a FriendList key, the same
                // test Befriend toggles, so the two stay in step.
                c.Text = Account.Instance.Player.FriendList.ContainsKey(_character.Name) ? DbManager.FindMessage("Unfriend") : DbManager.FindMessage("AddFriend");
                c.Size = new Size(150, 54);
                c.BackgroundColor = Account.Instance.Player.FriendList.ContainsKey(_character.Name) ? Color.Red : Color.Green;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Befriend();
                c.Name = "Friend";
            }));

            actionStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = Account.Instance.Player.IgnoreList.Contains(_character.Name) ? DbManager.FindMessage("Unignore") : DbManager.FindMessage("Ignore");
                c.Size = new Size(150, 54);
                c.BackgroundColor = Account.Instance.Player.IgnoreList.Contains(_character.Name) ? Color.Yellow : Color.Orange;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Mute();
                c.Name = "Ignore";
                c.IsEnabled = _character.Handle != ushort.MinValue;
            }));

            actionStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                // Three cases in order: a party member gets PartyKick on IndianRed, a target with
                // a pending invite keyed by Handle gets RescindInvite on LightSteelBlue, anyone
                // else gets InviteParty on SteelBlue.
                c.Text = isInParty ? DbManager.FindMessage("PartyKick") : Account.Instance.Player.Party.SentInvites.ContainsKey(_character.Handle) ? DbManager.FindMessage("RescindInvite") : DbManager.FindMessage("InviteParty");
                c.Size = new Size(150, 54);
                c.BackgroundColor = isInParty ? Color.IndianRed : Account.Instance.Player.Party.SentInvites.ContainsKey(_character.Handle) ? Color.LightSteelBlue : Color.SteelBlue;
                c.Margin = new Thickness(4, 4, 4, 4);
                c.Clicked += (sender, args) => Party();
                c.Name = "Party";
                c.IsEnabled = ptButtonEnabled;
            }));

            // The two columns sit side by side, with the Close button row added below them.
            var interactionStack = new StackPanel { Orientation = Orientation.Horizontal };
            interactionStack.Items.Add(buttonStack);
            interactionStack.Items.Add(actionStack);

            var exitStack = new StackPanel { Orientation = Orientation.Horizontal };
            exitStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Close");
                c.Name = "Close";
                c.Size = new Size(75, 48);
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Clicked += (sender, args) => Close();
                c.BackgroundColor = Color.Red;
            }));
            exitStack.VerticalAlignment = VerticalAlignment.Bottom;

            outerStack.Items.Add(interactionStack);
            dialog.Items.Add(outerStack);
            dialog.Items.Add(exitStack);
            // Assigning Content replaces the tree built by any earlier LoadDialog call, so
            // reloading on Show does not stack controls.
            Content = dialog;
        }

        /// <summary>
        /// async void, so the awaited message dialogs do not block the caller; Close runs only
        /// after any awaited dialog completes.
        /// </summary>
        private async void Party()
        {
            var guiSystem = Parent;
            // Membership is checked again at click time, not taken from the value computed when
            // the dialog was built.
            var isInParty = Account.Instance.Player.Party.HasMember(_character.Id);
            if (isInParty)
            {
                if (Account.Instance.Player.Party.IsCaptain)
                {
                    Send.CP_KICK_PARTY_MEMBER(_character);
                }
                else await guiSystem.ShowDialog(DbManager.FindMessage("CannotKick"), DialogType.OK);
            }
            else
            {
                if (Account.Instance.Player.Party.IsCaptain)
                {
                    if (!Account.Instance.Player.Party.SentInvites.ContainsKey(_character.Handle))
                    {
                        // The invite goes out only while the party has fewer than 4 members: with
                        // 3 it is sent, with 4 YourPartyFull is shown instead.
                        if (Account.Instance.Player.Party.GetMembers().Count < 4)
                        {
                            // The invite is recorded locally before sending, so a second click
                            // finds it in SentInvites and takes the rescind branch.
                            Account.Instance.Player.Party.SentInvite(_character.Handle, _character.Name);
                            Send.CP_INVITE_PARTY_MEMBER(_character);
                            var btn = FindControl<Button>("Party");
                            btn.BackgroundColor = Color.LightSteelBlue;
                            btn.Text = DbManager.FindMessage("RescindInvite");
                        }
                        else await guiSystem.ShowDialog(DbManager.FindMessage("YourPartyFull"), DialogType.OK);
                    }
                    else
                    {
                        // Undoes the pending invite locally and on the server, and restores the
                        // button to its invite look.
                        Account.Instance.Player.Party.RemoveFromSentInvites(_character.Handle);
                        Send.CP_RESCIND_PARTY_INVITE(_character);
                        var btn = FindControl<Button>("Party");
                        btn.BackgroundColor = Color.SteelBlue;
                        btn.Text = DbManager.FindMessage("InviteParty");
                    }
                }
                else await guiSystem.ShowDialog(DbManager.FindMessage("CannotKick"), DialogType.OK);
            }
            Close();
        }

        private void Moderate()
        {
            // Sends the target's name in a string field of width 12, then closes.
            Packet packet = new Packet((short)3167);
            packet.PutString(_character.Name, 12);
            FenmevanClient.Channel.SendPacket(packet);
            Close();
        }

        private void Purchases()
        {
            // Parent is saved first because Close removes this dialog from the parent's screens.
            var screen = Parent;
            // Setting OK before Close keeps Close from replacing the result with Cancel.
            DialogResult = DialogResult.OK;
            Close();
            // The purchase list screen is added before the request packet goes out, with the
            // target name in a width-12 field.
            var plist = new PurchaseListDialog(_game, _character.Name);
            screen.Screens.Add(plist);
            Packet packet = new Packet((short)13);
            packet.PutString(_character.Name, 12);
            FenmevanClient.Channel.SendPacket(packet);
        }

        private void Befriend()
        {
            var friendBtn = FindControl<Button>("Friend");

            // Toggles on the name key: the local list changes first, then the button, then the
            // server gets an unfriend by Id or a befriend by Id and Name. The dialog stays open.
            if (Account.Instance.Player.FriendList.ContainsKey(_character.Name))
            {
                Account.Instance.Player.FriendList.Remove(_character.Name);
                friendBtn.Text = DbManager.FindMessage("AddFriend");
                friendBtn.BackgroundColor = Color.Green;
                CharacterSend.CP_UNFRIEND(_character.Id);
            }
            else
            {
                Account.Instance.Player.FriendList.Add(_character.Name, true);
                friendBtn.Text = DbManager.FindMessage("Unfriend");
                friendBtn.BackgroundColor = Color.Red;
                CharacterSend.CP_BEFRIEND(_character.Id, _character.Name);
            }
        }

        private async void ShowStats()
        {
            var guiSystem = Parent;
            await guiSystem.ShowDialog(DbManager.FindMessage("NotImplemented"), DialogType.OK);
            Close();
        }

        private void Mute()
        {
            var muteButton = FindControl<Button>("Ignore");
            // Changes only the local IgnoreList and the button; the shown code sends nothing to
            // the server and keeps the dialog open.
            if (Account.Instance.Player.IgnoreList.Contains(_character.Name))
            {
                Account.Instance.Player.IgnoreList.Remove(_character.Name);
                muteButton.Text = DbManager.FindMessage("Ignore");
                muteButton.BackgroundColor = Color.OrangeRed;
            }
            else
            {
                Account.Instance.Player.IgnoreList.Add(_character.Name);
                muteButton.Text = DbManager.FindMessage("Unignore");
                muteButton.BackgroundColor = Color.Yellow;
            }
        }

        private async void Trade()
        {
            // A dead local player gets the CannotTrade message and the dialog stays open.
            if (!Account.Instance.Player.IsAlive)
            {
                await Parent.ShowDialog(DbManager.FindMessage("CannotTrade"), DialogType.OK);
                return;
            }
            // True only when both players share the same MapId.
            var isAdjacentMap = Account.Instance.Player.MapId == _character.MapId;
            // Trading also needs the two positions within distance 100; otherwise TooFarTrade is
            // shown and the dialog stays open.
            if (isAdjacentMap && (Account.Instance.Player.Position.WithinDistance(_character.Position, 100)))
            {
                DialogResult = DialogResult.OK;
                Close();
                // The trade emote and TradeBuddy are set before the request is sent, so later
                // trade handling can find the partner.
                Account.Instance.Player.SetEmote(EmoteType.Trade, true);
                Account.Instance.Player.Trade.TradeBuddy = _character;
                CharacterSend.CP_REQ_TRADE(_character);
            }
            else await Parent.ShowDialog(DbManager.FindMessage("TooFarTrade"), DialogType.OK);
        }

        private void Whisper()
        {
            // If no chat screen is registered under that name, nothing happens and the dialog
            // stays open.
            var chatScreen = (ChatScreen)Parent.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            if (chatScreen != null)
            {
                ReturnScreen = null;
                chatScreen.Show();
                // The chat screen is shown and switched to a private room before this dialog
                // closes and the server is told of the room.
                chatScreen.SetPrivateRoom(_character);
                Close();
                Send.CP_PRIVATE_ROOM(_character.Name);
            }
        }

        private void Close()
        {
            // Only a result still at None becomes Cancel, so the OK set by Purchases or Trade is
            // kept.
            if (DialogResult == DialogResult.None) DialogResult = DialogResult.Cancel;
            // Guards a null Parent, so calling Close on a dialog already removed is harmless.
            if (Parent != null) Parent.Screens.Remove(this);
        }

        private void RevertSkin(Control ctrl)
        {
            // Matches the exact Button type only, so subclasses are skipped, and then recurses
            // into every child control.
            if (ctrl.GetType() == typeof(Button)) Skin.Default.GetStyle("square-button").Revert(ctrl);
            foreach (Control c in ctrl.Children)
                RevertSkin(c);
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            // Escape closes the dialog like the Close button, leaving the result at Cancel.
            if (e.Key == Keys.Escape)
                Close();
        }

        public override void Show()
        {
            // Rebuilds the controls so friend, ignore and party states read the current account
            // data before the screen appears.
            LoadDialog(_character);
            base.Show();
        }
    }
}
