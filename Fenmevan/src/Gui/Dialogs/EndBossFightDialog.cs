/*
 * Shows the summary screen after a boss fight: the boss, the fight time, the tank, damage and
 * support rows with their ranks and bars, and the loot. LoadPacket reads a packet in a fixed order
 * into the fields. Show then builds the controls from those fields, so LoadPacket must run first,
 * or `_items` is still null when the loot panel is sized. Pressing OK or Escape hides the dialog
 * and removes it from its parent. It then sets DialogResult according to the player's current map
 * id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Color = Microsoft.Xna.Framework.Color;
using DateTime = System.DateTime;
using Orientation = MonoGame.Extended.Gui.Orientation;

namespace Fenmevan.Gui.Dialogs {
    internal class EndBossFightDialog : DialogScreen {

        /// <summary>
        /// Loot built by LoadPacket; it stays null until a packet has been loaded.
        /// </summary>
        private Item[] _items;
        private string _target;
        /// <summary>
        /// Each of the three byte arrays is handed unchanged to a BossBarControl in its row.
        /// </summary>
        private byte[] _targetArray;
        private string _dps;
        private byte[] _dmgArray;
        private string _support;
        private byte[] _supportArray;

        private string _bossName;
        private short _bossLevel;
        private byte _tankRank, _dpsRank, _supportRank;
        private int _bossTime;

        private Game _game;

        public EndBossFightDialog(Game game) {
            Name = "EndBossFightDialog";
            _game = game;
        }

        /// <summary>
        /// Reads fields strictly in the order below, so this layout must match the sender byte for
        /// byte; any misread shifts every later value.
        /// </summary>
        public void LoadPacket(Packet packet) {
            _bossName = packet.GetString(12);
            _bossLevel = packet.GetShort();
            _bossTime = packet.GetInt();

            // The tank section always reads its name and rank, whatever the length byte holds.
            byte targetLength = packet.GetByte();
            _target = packet.GetString(12);
            _tankRank = packet.GetByte();
            _targetArray = new byte[targetLength];
            for (int i = 0; i < targetLength; i++)
                _targetArray[i] = packet.GetByte();

            // The damage name is read only when the length is above zero, but its rank byte is
            // read in every case. With a length of zero, `_dps` keeps whatever it held before.
            var dpsLength = packet.GetByte();
            if (dpsLength > 0)
                _dps = packet.GetString(12);
            _dpsRank = packet.GetByte();
            _dmgArray = new byte[dpsLength];
            for (int i = 0; i < dpsLength; i++)
                _dmgArray[i] = packet.GetByte();

            // With a length of zero, no support name, rank or array bytes are read at all, and the
            // earlier support fields are left unchanged.
            var supportLength = packet.GetByte();
            if (supportLength > 0) {
                _support = packet.GetString(12);
                _supportRank = packet.GetByte();
                _supportArray = new byte[supportLength];
                for (int i = 0; i < supportLength; i++)
                    _supportArray[i] = packet.GetByte();
            }

            // Each loot entry takes two shorts and a byte. The byte must be read even though it
            // does not reach the Item, or the next entry would be read at the wrong position.
            var itemsCount = packet.GetByte();
            _items = new Item[itemsCount];
            for (int i = 0; i < itemsCount; i++) {
                var itemId = packet.GetShort();
                var amount = packet.GetShort();
                var bind = packet.GetByte();
                ItemData data = DbManager.FindItem(itemId);
                _items[i] = new Item(_game, 0, itemId, amount, 5, null);
            }
        }

        /// <summary>
        /// Rebuilds the whole control tree from the current fields and replaces Content with it.
        /// </summary>
        private void LoadDialog() {
            StackPanel itemsPanel = new StackPanel();
            itemsPanel.Name = "ItemsPanel";
            itemsPanel.Orientation = Orientation.Horizontal;
            itemsPanel.HorizontalAlignment = HorizontalAlignment.Centre;
            itemsPanel.VerticalAlignment = VerticalAlignment.Top;
            // The panel is 40 pixels per item, so 3 items give 120. With no items it is 200 wide,
            // to fit the placeholder label.
            itemsPanel.Width = _items.Length == 0 ? 200 : _items.Length * 40;
            itemsPanel.Height = 40;
            foreach (Item item in _items) {
                itemsPanel.Items.Add(Skin.Default.Create<Button>("square-button", b => {
                    b.Name = item.WorldId.ToString();
                    b.Size = new Size(40, 40);
                    // The Tag holds a new Item made from the loot entry. The text shows the amount
                    // only when it is more than one, so single items show no number.
                    b.Tag = new Item(item, item.Amount, item.IsTradable);
                    b.Text = item.Amount > 1 ? item.Amount.ToString() : "";
                    b.Image = item.GetImage();
                    b.Font = GameConfig.Fonts["smallFont"];
                    b.TextOffset = new Vector2(-15, 15);
                    b.VerticalAlignment = VerticalAlignment.Top;
                    b.TextClipping = false;
                }));
            }

            // Checked after the loop, so the placeholder appears only when the packet carried no
            // loot.
            if (itemsPanel.Items.Count == 0)
                itemsPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => {
                    c.Text = "No loot :(";
                    c.VerticalTextAlignment = VerticalAlignment.Top;
                }));

            // The support row is built only when a support name was read. It stays null otherwise
            // and is skipped when rows are added below.
            StackPanel supportPanel = null;
            if (!String.IsNullOrEmpty(_support)) {
                supportPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                supportPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                    c.Text = DbManager.FindMessage("Support") + _support));
                supportPanel.Items.Add(new BossBarControl(_supportArray));
                supportPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                    c.Text = "   " + DbManager.FindMessage("Rank") + _supportRank.ToString()));
            }

            TimeSpan bossTime = TimeSpan.FromSeconds(_bossTime);

            StackPanel sp = new StackPanel() { Orientation = Orientation.Vertical };
            sp.VerticalAlignment = VerticalAlignment.Top;
            sp.HorizontalAlignment = HorizontalAlignment.Centre;

            sp.Items.Add(Skin.Default.Create<Label>("white-label", c => {
                c.Text = "End Boss Fight";
                c.TextColor = Color.Black;
            }));

            StackPanel bossPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            bossPanel.Items.Add(Skin.Default.Create<Label>("white-label", l => l.Text = _bossName));
            bossPanel.Items.Add(new Label { Width = 10 });
            bossPanel.Items.Add(Skin.Default.Create<Label>("white-label", l => l.Text = DbManager.FindMessage("Level") + _bossLevel.ToString()));
            sp.Items.Add(bossPanel);

            // The seconds are turned into ticks and formatted as minutes and seconds, so 125 shows
            // as 02:05. Hours are not shown, so 3700 seconds shows as 01:40.
            sp.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                c.Text = DbManager.FindMessage("Time") + new DateTime(bossTime.Ticks).ToString("mm:ss")));

            StackPanel tankPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            tankPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = DbManager.FindMessage("Tank") + _target));
            tankPanel.Items.Add(new BossBarControl(_targetArray));
            tankPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = "   " + DbManager.FindMessage("Rank") + _tankRank.ToString()));
            sp.Items.Add(tankPanel);

            StackPanel dpsPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            dpsPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = DbManager.FindMessage("DPS") + _dps));
            dpsPanel.Items.Add(new BossBarControl(_dmgArray));
            dpsPanel.Items.Add(Skin.Default.Create<Label>("white-label", c => c.Text = "   " + DbManager.FindMessage("Rank") + _dpsRank.ToString()));
            sp.Items.Add(dpsPanel);

            if (supportPanel != null)
                sp.Items.Add(supportPanel);
            sp.Items.Add(new Label { Height = 0 });
            sp.Items.Add(new Label("Loot"));
            sp.Items.Add(itemsPanel);
            // The spacer is 40 pixels shorter when the support row is present, taking up the
            // height of that extra row.
            sp.Items.Add(new Label { Height = String.IsNullOrEmpty(_support) ? (GameConfig.GuiHeight-260) : (GameConfig.GuiHeight-300) });
            sp.Items.Add(Skin.Default.Create<Button>("square-button", c => {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);
                c.Clicked += (sender, args) => OKClicked();
            }));

            // The outer panel takes the full GUI width and height, and the centred stack sits
            // inside it.
            StackPanel dialogPanel = Skin.Default.Create<StackPanel>("dialog", c => c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight));
            dialogPanel.Items.Add(sp);
            Content = dialogPanel;
        }

        /// <summary>
        /// Escape also leads here. The dialog is hidden first, then the result is OK for a map id
        /// above 1000 and Cancel otherwise.
        /// </summary>
        private void OKClicked() {
            Hide();
            if(Account.Instance.Player.MapId > 1000)
                DialogResult = DialogResult.OK;
            else DialogResult = DialogResult.Cancel;
        }
        /// <summary>
        /// Content is rebuilt on every show, so it always reflects the latest loaded packet.
        /// </summary>
        public override void Show() {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// After the base hide, the dialog is also taken out of its parent's screen list. With no
        /// parent, only the base hide runs.
        /// </summary>
        public override void Hide() {
	        base.Hide();
	        Parent?.Screens.Remove(this);
        }

        /// <summary>
        /// Escape closes the dialog the same way OK does, and every key, Escape included, still
        /// reaches the base handler.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs args) {
            if (args.Key == Keys.Escape)
                OKClicked();
            base.OnKeyPressed(args);
        }
    }
}
