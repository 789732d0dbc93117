/*
 * Shows the room name, a localized player count and a scrolling list of player entries, where
 * developer and GM entries carry a coloured prefix and sit at the top. AddUserToList records each
 * nick with its auth level in a sorted dictionary, works out a panel slot from the sorted order,
 * builds the entry and wires click handlers on it and on every nested label. RemoveUserFromList
 * drops both the entry and the record. A click that is not part of a slide asks the server for
 * that player's appearance, using the clicked control's Name, which is the nick.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Network;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class CharListControl : StackPanel
    {
        private SliderPanel _charPanel;

        /// <summary>
        /// Maps each nick to its auth level in sorted key order; it drives the slot positions and
        /// the player count.
        /// </summary>
        private SortedDictionary<string, int> _charNames;

        private Label _roomLabel;

        private Label _playerLabel;
        public string RoomName { get; set; }

        public bool PreventUpdate { get; internal set; }

        public GuiSystem GuiSystem { get; internal set; }

        public CharListControl()
        {
            Orientation = Orientation.Vertical;
            BackgroundColor = Color.White;
            HorizontalAlignment = HorizontalAlignment.Left;
            RoomName = "Local";

            _roomLabel = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = RoomName;
                c.Name = "Room";
                c.Padding = new Thickness(4);
            });

            _playerLabel = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "0" + DbManager.FindMessage("Players");
                c.Name = "Players";
                c.TextColor = Color.CornflowerBlue;
                Width = 120;
            });

            Items.Add(_roomLabel);
            Items.Add(_playerLabel);
            Items.Add(new Label { Height = 4 });
                
            Items.Add(new LineControl { BackgroundColor = Color.Gray, Width = 100 });

            _charPanel = new SliderPanel { Size = new Size(150, GameConfig.GuiHeight - 120), Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };

            Items.Add(_charPanel);
            Margin = new Thickness(0);

            _charNames = new SortedDictionary<string, int>();
        }

        public void SetRoomName(string roomName)
        {
            RoomName = roomName;

            // The raw room name is looked up in the message table for a display string, and the
            // raw name is shown when there is none; RoomName keeps the raw name either way.
            if (DbManager.Messages.TryGetValue(roomName, out var displayString))
                _roomLabel.Text = displayString;
            else
                _roomLabel.Text = RoomName;
        }

        public void AddUserToList(string nick, int auth)
        {
            Control newLabel;

            // Add throws on a nick that is already listed, so each nick can be added once until it
            // is removed.
            _charNames.Add(nick, auth);

            // Sorted position of the nick among all listed nicks, the starting slot for a plain
            // player.
            int index = _charNames.Keys.ToList().IndexOf(nick);

            // For a plain player, the slot moves down one for each staff entry (auth below 2)
            // whose sorted position is not before the current slot. Example: keys Aaron(3),
            // Alice(0), Bob(3), Carl(1) with Aaron new: the slot starts at 0, Alice at position 1
            // raises it to 1, and Carl at position 3 raises it to 2.
            if (auth > 1)
            {
                for (int ix = 0; ix < _charNames.Count; ix++)
                {
                    if (_charNames.ElementAt(ix).Value < 2)
                    {
                        if (index > ix)
                            continue;

                        index++;
                    }
                }
            }

            string playername = nick;

            // Staff entries are a horizontal pair of a coloured rank prefix and the nick, all
            // named with the nick so a click on either part resolves to the same player; their
            // slot is forced to 0, so the newest staff entry comes first.
            if (auth == 0)
            {
                var devCtrl = new StackPanel() { Orientation = Orientation.Horizontal };
                devCtrl.Items.Add(new Label() { Text = "DEV ", Name = nick, TextColor = Color.Yellow });
                devCtrl.Items.Add(new Label() { Text = nick, Name = nick });
                devCtrl.Name = nick;
                newLabel = devCtrl;
                index = 0;
            }
            else if (auth == 1)
            {
                var gmCtrl = new StackPanel() { Orientation = Orientation.Horizontal };
                gmCtrl.Items.Add(new Label() { Text = "GM ", Name = nick, TextColor = Color.MonoGameOrange });
                gmCtrl.Items.Add(new Label() { Text = nick, Name = nick });
                gmCtrl.Name = nick;
                newLabel = gmCtrl;
                index = 0;
            }
            else
                newLabel = new Label() { Text = playername, Name = nick, HorizontalAlignment = HorizontalAlignment.Right };

            // The entry gets its handler here and, through AddEvents, so does every nested label,
            // so a click anywhere on a staff entry reaches PlayerClicked.
            newLabel.PointerUp += (s, e) => PlayerClicked(newLabel, e);
            AddEvents(newLabel);
            _charPanel.Items.Insert(index, newLabel);
            // The count text is the number joined directly to the localized singular or plural
            // word.
            _playerLabel.Text =_charNames.Count + (_charNames.Count == 1 ? DbManager.FindMessage("Player") : DbManager.FindMessage("Players"));

            // Near the top (Y above -180) the slider snaps back to 0, or, when it is already at 0,
            // SetSlide runs for each of this control's own children; further down, the slider
            // moves a further 22 in negative Y.
            if (_charPanel.SliderPosition.Y > -180)
            {
                if (_charPanel.SliderPosition.Y != 0)
                    _charPanel.SliderPosition = new Point(0, 0);
                else
                {
                    foreach (var item in Children)
                        _charPanel.SetSlide(item);
                }
            }
            else
                _charPanel.SliderPosition = _charPanel.SliderPosition - new Point(0, 22);

            InvalidateMeasure();
        }

        /// <summary>
        /// Recurses through all descendants and gives each one its own handler with itself as
        /// sender; the top control's handler is attached by the caller.
        /// </summary>
        void AddEvents(Control parentCtrl)
        {
            foreach (var ctrl in parentCtrl.Children)
            {
                ctrl.PointerUp += (s, e) => PlayerClicked(ctrl, e);
                AddEvents(ctrl);
            }

        }
        public void RemoveUserFromList(string nick)
        {
            // Iterates a copy because items are removed during the loop; every top-level entry
            // named with the nick is removed, and an unknown nick removes nothing.
            foreach (var item in _charPanel.Children.ToList())
                if (item.Name == nick)
                    _charPanel.Items.Remove(item);

            _charNames.Remove(nick);

            // With PreventUpdate set, the layout pass and the count text are skipped, but the
            // dictionary and panel still change. Without it, GuiSystem must already be set for the
            // Layout call.
            if (!PreventUpdate)
            {
                Layout(GuiSystem, BoundingRectangle);

                _playerLabel.Text = _charNames.Count + (_charNames.Count == 1 ? DbManager.FindMessage("Player") : DbManager.FindMessage("Players"));
            }

            InvalidateMeasure();
        }

        private void PlayerClicked(object sender, MonoGame.Extended.Gui.PointerEventArgs e)
        {
            // Clicks that end a drag-scroll of the panel are ignored.
            if (_charPanel.IsSliding)
                return;

            var player = (Control)sender;

            Send.CP_GET_PLAYER_APPEARANCE(player.Name);
        }

        /// <summary>
        /// Keeps the panel 120 shorter than the GUI height, as the constructor does, after the GUI
        /// height changes.
        /// </summary>
        internal void Resize()
        {
            _charPanel.Size = new Size(150, GameConfig.GuiHeight - 120);
        }
    }
}
