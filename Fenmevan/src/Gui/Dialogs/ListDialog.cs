/*
 * Shows a scrollable list decoded from a server packet: a name, an account id and entries, each
 * built from a short and an int and shown by its PacketName and Time. The constructor decodes the
 * packet into fields once. LoadDialog turns those fields into label rows plus a Close button and a
 * button labelled with the name. Show calls LoadDialog again, so each showing rebuilds the
 * controls from the same stored data. The name button hides this dialog, opens a RapSheetDialog
 * that returns here and requests that account's rap sheet; Close or Escape removes this dialog and
 * shows its return screen, if any.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    class ListDialog : DialogScreen
    {
        private Game _game;
        /// <summary>
        /// Entries in packet order; LoadDialog shows them in a wrapped order starting from the one
        /// with the largest Time.
        /// </summary>
        private PacketData[] _data;
        private string _name;
        private long _accountId;


        public ListDialog(Game game, Packet packet)
        {
            _game = game;

            // Order matters: LoadDialog reads _name, _accountId and _data, so the packet must be
            // decoded first.
            ProcessPacket(packet);
            
            LoadDialog();
        }

        /// <summary>
        /// Reads in a fixed order: the name via GetString(12), a long account id, a byte count,
        /// then count pairs of short and int. A change to the sender's layout must change these
        /// reads in step. The byte count caps the list at 255 entries, and a count of 0 leaves an
        /// empty array.
        /// </summary>
        private void ProcessPacket(Packet packet)
        {
            _name = packet.GetString(12);
            _accountId = packet.GetLong();
            byte count = packet.GetByte();
            _data = new PacketData[count];
            for (int i = 0; i < count; i++)
            {
                PacketData data = new PacketData(packet.GetShort(), packet.GetInt());
                _data[i] = data;
            }
        }

        private void LoadDialog()
        {
            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });
            var scrollPanel = new SliderPanel()
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Vertical,
                Margin = 2,
                Height = GameConfig.GuiHeight-106,
                Width = 400,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // Finds the entry with the largest Time. The entries are read from that index down to
            // 0, then from the last entry down to just past it. With no entries, index stays 0 and
            // the loop below adds no rows.
            var index = 0;
            // Starts below any int, so the first entry always replaces it; the strict > keeps the
            // first index when several entries share the largest time.
            var max = int.MinValue;
            for (int i = 0; i < _data.Length; i++)
            {
                TimeSpan t = TimeSpan.FromSeconds(_data[i].Time);
                if (t.TotalSeconds > max)
                {
                    index = i;
                    max = (int) t.TotalSeconds;
                }
            }

            // Worked example with times [10, 20, 30, 5, 8]: index is 2, so the Sec values are row
            // 2 NaN, row 1 30-20=10, row 0 20-10=10, then in the next loop row 4 10-8=2 and row 3
            // 8-5=3.
            for (int i = index; i >= 0 && i < _data.Length; i--)
            {
                double diff = 0;
                // The largest-time row has no entry after it to subtract from, so its Sec text
                // prints NaN.
                if (i == index)
                    diff = Double.NaN;
                else if (index < _data.Length - 2)
                {
                    // This branch is chosen by where index sits, not by i: when index is more than
                    // two below the end, every row here shows entry i+1's time minus its own.
                    var t = TimeSpan.FromSeconds(_data[i + 1].Time);
                    t = t.Subtract(TimeSpan.FromSeconds(_data[i].Time));
                    diff = t.TotalSeconds;
                }
                else
                {
                    // When index is one of the last two entries, each row shows its time minus
                    // entry 0's; for times [1, 2, 3, 9] index is 3, so rows 2, 1 and 0 show 2, 1
                    // and 0.
                    var t = TimeSpan.FromSeconds(_data[i].Time);
                    t = t.Subtract(TimeSpan.FromSeconds(_data[0].Time));
                    diff = t.TotalSeconds;
                }

                var label = new Label("Pkt: " + _data[i].PacketName + "   Sec: " + diff);
                scrollPanel.Items.Add(label);
            }

            // Only runs when entries remain after index; they are read from the last one back to
            // index+1.
            if (index < _data.Length - 1)
            {
                for (int i = _data.Length - 1; i > index; i--)
                {
                    double diff = 0;
                    if (i == _data.Length - 1)
                    {
                        // The last entry is followed by entry 0 in the wrapped order, so its value
                        // is entry 0's time minus its own.
                        var t = TimeSpan.FromSeconds(_data[0].Time);
                        t = t.Subtract(TimeSpan.FromSeconds(_data[i].Time));
                        diff = t.TotalSeconds;
                    }
                    else
                    {
                        // Other rows take the next entry's time minus their own, as in the first
                        // loop.
                        var t = TimeSpan.FromSeconds(_data[i + 1].Time);
                        t = t.Subtract(TimeSpan.FromSeconds(_data[i].Time));
                        diff = t.TotalSeconds;
                    }

                    var labl = new Label("Pkt: " + _data[i].PacketName + "   Sec: " + diff);
                    scrollPanel.Items.Add(labl);
                }
            }
            var stackPanel = new StackPanel { Orientation = Orientation.Horizontal};
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "Close";
                c.Name = "Close";
                c.Size = new Size(75, 48);
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Clicked += (sender, args) => Close();
                c.BackgroundColor = Color.Red;
            }));
            // An empty label of width 100 acts as a spacer between the two buttons.
            stackPanel.Items.Add(new Label{Width = 100});
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = _name;
                c.Size = new Size(80, 48);
                c.Clicked += (sender, args) => Moderate(_name, _accountId);
            }));
            stackPanel.VerticalAlignment = VerticalAlignment.Bottom;
            panel.Items.Add(scrollPanel);
            panel.Items.Add(stackPanel);
            this.Content = panel;
        }

        /// <summary>
        /// Hides this dialog and adds a RapSheetDialog whose ReturnScreen is this one to Parent's
        /// screens. It then sends CP_GET_RAP_SHEET for the account and waits for the new dialog;
        /// the dialog is in place before the request goes out.
        /// </summary>
        private async void Moderate(string name, long accountId)
        {
            var modDlg = new RapSheetDialog(_game, name, 2);
            modDlg.ReturnScreen = this;
            Hide();
            Parent.Screens.Add(modDlg);
            Send.CP_GET_RAP_SHEET(accountId);
            await modDlg.ShowDialog();
        }

        /// <summary>
        /// Keeps any result already set and otherwise records Cancel, removes this screen from its
        /// parent if it has one, then shows the return screen if one was assigned.
        /// </summary>
        private void Close()
        {
            if (DialogResult == DialogResult.None)
                DialogResult = DialogResult.Cancel;
            if (Parent != null)
                Parent.Screens.Remove(this);
            if (ReturnScreen != null)
                ReturnScreen.Show();

        }

        /// <summary>
        /// Rebuilds Content from the stored fields before each showing, replacing the controls
        /// built in the constructor.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Only Escape is handled here; other keys do nothing and the base handler is not called.
        /// </summary>
        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs args)
        {
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Close();
            
        }

        /// <summary>
        /// Plain data holder grouping a name, account id, ability, timestamp and map id.
        /// </summary>
        public class BotData
        {
            public string Name { get; set; }
            public long AccountId { get; set; }
            public AbilityData Ability { get; set; }
            public DateTime DateTime { get; set; }
            public short MapId { get; set; }
        }
    }
}
