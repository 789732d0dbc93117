/*
 * Lets the user pick a chat room from a scrolling list of buttons, one per eligible ChatRooms
 * value, plus a Cancel button. Selecting a room stores it in Result, sets DialogResult to OK and
 * hides the screen. Cancel sets Cancel and hides without touching Result, so callers should read
 * Result only after an OK result.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Network.Chat;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    public class AddRoomDialog : DialogScreen
    {
        /// <summary>
        /// Holds the selected room; it keeps its default value until a room button is clicked.
        /// </summary>
        public ChatRooms Result { get; set; }
        #region Constructor

        public AddRoomDialog()
        {
            LoadDialog();
        }

        #endregion

        #region Load

        private void LoadDialog()
        {
            // clear prev content
            Content = null;

            var scrollPanel = new SliderPanel()
            {
                Orientation = Orientation.Vertical,
                Size = new Size(100, GameConfig.GuiHeight - 150),
                Name = "scrollPanel",
            };
            // Buttons appear in the order Enum.GetValues returns the values, which is sorted by
            // their underlying numbers.
            foreach (ChatRooms cr in Enum.GetValues(typeof(ChatRooms)))
            {
                switch (cr)
                {
                    // Local, Private and Party never get a button here, so they cannot be chosen
                    // from this dialog.
                    case ChatRooms.Local:
                        break;
                    case ChatRooms.Audit:
                    case ChatRooms.CM:
                        // Audit and CM get a button only when the account's authority ranks below
                        // Moderator or equals Bot; otherwise they are left out.
                        if(Account.Instance.Authority < AuthorityType.Moderator || 
                            Account.Instance.Authority == AuthorityType.Bot) scrollPanel.Items.Add( 
                            Skin.Default.Create<Button>("square-button", c =>
                            {
                                c.Content = cr.ToString();
                                c.Tag = cr;
                                c.Size = new Size(100, 48);
                                // The foreach variable is fresh on each iteration, so each lambda
                                // captures the room of its own iteration rather than the last one.
                                c.Clicked += (sender, args) => OnRoomSelected(sender, args);
                            }
                            ));
                        break;
                    case ChatRooms.Private:
                    case ChatRooms.Party:
                        break;
                    default:
                        var roomName = cr.ToString();
                        // The enum name doubles as a message key: if Messages has an entry for it,
                        // that text becomes the label; otherwise the enum name is shown.
                        if (DbManager.Messages.TryGetValue(roomName, out var m))
                            roomName = m;
                        scrollPanel.Items.Add(
                            Skin.Default.Create<Button>("square-button", c =>
                            {
                                c.Content = roomName;
                                c.Tag = cr;
                                c.Size = new Size(100, 48);
                                c.Clicked += (sender, args) => OnRoomSelected(sender, args);
                            }
                            ));
                        break;
                }
            }

            var sp = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    scrollPanel,
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Content = DbManager.FindMessage("Cancel");
                        c.BackgroundColor = Color.Red;
                        c.Size = new Size(80, 48);
                        c.Clicked += (sender, args) => Cancel();
                    })
                }
            };
            // create our background box in code using code
            var background = Skin.Default.Create<StackPanel>("dialog", c => { });
            background.Items.Add(sp);

            Content = background;
        }

        #endregion

        #region Event Handlers

        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        private void OnRoomSelected(object sender, EventArgs e)
        {

            var scrollPanel = FindControl<SliderPanel>("scrollPanel");
            // Do not select when sliding
            if (scrollPanel.IsSliding) return;
            var btn = (Button)sender;
            // The room comes from the button's Tag rather than its label, so translated text has
            // no effect on the result.
            var room = (ChatRooms)btn.Tag;
            Result = room;
            DialogResult = DialogResult.OK;
            Hide();
        }

        #endregion
    }
}
