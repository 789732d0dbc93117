/*
 * Lets the player pick a rune to upgrade, either a loose rune from the inventory or one attached
 * to an equippable item, and shows its cost before sending the request. Show calls LoadDialog,
 * which rebuilds the control tree and then either clicks the inventory toggle or restores the
 * previous selection. Toggle clicks go through SwitchInventory, and item clicks go through
 * ItemChecked; both update the shared selection fields (_isInventory, _selectedRune,
 * _selectedEquip) and rebuild the item panels through FillItemsPanel. OK checks weight, currency,
 * materials and tier limits in a fixed order, then asks for confirmation and calls
 * CharacterSend.CP_UPGRADE_RUNE. It also updates the local copies before the dialog removes
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Button = MonoGame.Extended.Gui.Controls.Button;
using Control = MonoGame.Extended.Gui.Controls.Control;
using Label = MonoGame.Extended.Gui.Controls.Label;
using StackPanel = MonoGame.Extended.Gui.Controls.StackPanel;
using TextBox = MonoGame.Extended.Gui.Controls.TextBox;
using ToggleButton = MonoGame.Extended.Gui.Controls.ToggleButton;

namespace Fenmevan.Gui.Dialogs
{
    public class UpgradeRuneDialog : DialogScreen
    {
        /// <summary>
        /// Guards ItemChecked against re-entry. Unchecking sibling buttons, or rebuilding a panel
        /// with a pre-checked button, can raise CheckedStateChanged again while the first call is
        /// still running.
        /// </summary>
        private bool _isChecking;
        private Game _game;
        private Player _player;
        /// <summary>
        /// True while the "Inventory" toggle is active, where the list holds loose runes. False in
        /// "Equipment" mode, where the list holds items that have attached runes.
        /// </summary>
        private bool _isInventory = true;
        /// <summary>
        /// In equipment mode, _selectedEquip is set by the first pick and _selectedRune by a later
        /// pick from the second panel. In inventory mode only _selectedRune is used.
        /// </summary>
        private Item _selectedRune, _selectedEquip;
        private WeightControl _weightCtrl;
        private StackPanel _runeLabel;
        private Button _backButton;
        /// <summary>
        /// _slider1 hosts ItemsPanel1, the main list. _slider2 hosts ItemsPanel2, which lists the
        /// runes of the chosen equipment and is only added to the layout while an equipment item is
        /// selected.
        /// </summary>
        private SliderPanel _slider1, _slider2;
        private MoneyControl _priceLabel;
        private MatControl _matLabel, _legLabel;
        private RuneControl _runeControl;
        /// <summary>
        /// Holds the price and material labels. FillItemsPanel inserts it into MainPanel at index
        /// 2, right after the header and the item/description row, and removes it when equipment
        /// mode has nothing selected.
        /// </summary>
        private StackPanel _pricePanel;
        private ItemDescriptorControl _itemDesc;

        /// <summary>
        /// Source for ItemsPanel1. It is reassigned on each mode switch and, in equipment mode,
        /// narrowed to the single selected item.
        /// </summary>
        public List<Item> Items { get; private set; }
        /// <summary>
        /// Holds rune items built from _selectedEquip.AttachedRunes. SwitchInventory resets it to
        /// empty, so ItemsPanel2 stays empty until equipment is picked.
        /// </summary>
        public List<Item> Runes { get; private set; }

        public UpgradeRuneDialog(Game game)
        {
            _game = game;
            _player = Account.Instance.Player;
            Name = "UpgradeRuneDialog";
        }

        private void LoadDialog()
        {
            // ori1 is computed here but not passed to any control.
            var ori1 = GameConfig.GuiWidth > GameConfig.GuiHeight ? Orientation.Horizontal : Orientation.Vertical;
            var ori2 = Orientation.Vertical;
            _itemDesc = new ItemDescriptorControl(_game) { Size = new Size(200, GameConfig.GuiHeight - 150) };
            var stack = new StackPanel()
            {
                Name = "ItemsPanel1",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 210
            };
            _slider1 = new SliderPanel()
            {
                Name = "ItemSlider",
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = ori2,
                Items = { stack },
                Size = new Size(GameConfig.GuiWidth - 200, GameConfig.GuiHeight - 170)
            };

            var stack2 = new StackPanel()
            {
                Name = "ItemsPanel2",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 210
            };
            _slider2 = new SliderPanel()
            {
                Name = "ItemSlider2",
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = ori2,
                Items = { stack2 },
                Size = new Size(GameConfig.GuiWidth - 200, GameConfig.GuiHeight - 120)
            };

            // The two toggles share the SwitchInventory handler, which tells them apart by Name.
            // Because of that, both names must stay "btnInv" and "btnEquip".
            var typesStack = new StackPanel { Orientation = Orientation.Horizontal, Size = new Size(GameConfig.GuiWidth - 200, 30), Items =
            {
                Skin.Default.Create<ToggleButton>("toggle-button", c => {
                    c.Text = DbManager.FindMessage("Inventory");
                    c.Name = "btnInv";
                    c.Clicked += SwitchInventory;
                    c.Size = new Size(100, 30);
                    c.IsChecked = true;
                }),
                Skin.Default.Create<ToggleButton>("toggle-button", c => {
                    c.Text = DbManager.FindMessage("Equipment");
                    c.Name = "btnEquip";
                    c.Clicked += SwitchInventory;
                    c.Size = new Size(100, 30);
                })
            }};
            var okButton = Skin.Default.Create<Button>("square-button", c => {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new Size(110, 48);
                c.Clicked += (object s, EventArgs e) => OK();
                c.Name = "OKbtn";
                // OK starts disabled. EndableDisableOKButton enables it once a rune is selected.
                c.IsEnabled = false;
            });
            _backButton = Skin.Default.Create<Button>("square-button", c => {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new Size(75, 30);
                c.Clicked += Back;
            });
            var headerCtrl = new HeaderControl(DbManager.FindMessage("UpgradeRune"));
            _weightCtrl = new WeightControl(0) { Size = new Size(150, 20) };
            var money = new MoneyControl(_game, Account.Instance.Player.Inventory.GetMoney(), Const.CurrencyType.aurum);

            _runeLabel = Skin.Default.Create<StackPanel>("stack-panel", c =>
            {
                c.Items.Add(Skin.Default.Create<Label>("white-label", d => { d.Text = DbManager.FindMessage("Runes"); d.Width = 200; }));
                c.Size = new Size(GameConfig.GuiWidth / 2 - 40, 24);
            });

            // The amounts held of item ids 20001 and 20002 fill the read-only material counters in
            // the bottom row. A missing entry shows as 0.
            var found = _player.Inventory.GetItemById(20001);
            var found2 = _player.Inventory.GetItemById(20002);
            // Each of these cost labels starts at 0. They are refreshed from GetPrice, GetMats and
            // GetLegMats whenever the selection changes.
            _matLabel = new MatControl(_game, 0, false) { Margin = new Thickness(10, 0), Size = new Size(85, 24), Clickable = true };
            _legLabel = new MatControl(_game, 0, true) { Size = new Size(75, 24), Clickable = true };
            _priceLabel = new MoneyControl(_game, 0, Const.CurrencyType.aurum) { HorizontalAlignment = HorizontalAlignment.Right, Size = new Size(75, 24), Clickable = true };
            _runeControl = new RuneControl(_game) { Margin = new Thickness(5, 0, 0, 0), Size = new Size(75, 24), Clickable = true };
            _pricePanel = Skin.Default.Create<StackPanel>("stack-panel", c => {
                c.Orientation = Orientation.Horizontal;c.Size = new Size(GameConfig.GuiWidth - 15, 24); });
            _pricePanel.Items.Add(_priceLabel, _matLabel, _legLabel, _runeControl);

            var mainPanel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Name = "MainPanel", Items =
            {
                headerCtrl,
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Items =
                {
                    new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Name = "ItemContainer", Items = { typesStack, _slider1 }},
                    _itemDesc
                }},
                new StackPanel() { Orientation = Orientation.Horizontal, Size = new Size(GameConfig.GuiWidth, 26), Items = { _weightCtrl, money,
                    new MatControl(_game, found == null ? 0 : found.Amount, false) { Margin = new Thickness(10, 0)},
                    new MatControl(_game, found2 == null ? 0 : found2.Amount, true)}}, new StackPanel { Orientation = Orientation.Horizontal, Items =
                {
                    Skin.Default.Create<Button>("square-button", c=> {
                        c.Text = DbManager.FindMessage("Cancel");
                        c.Size = new Size(110, 48);
                        c.BackgroundColor = Color.Red;
                        c.Clicked += (object sender, EventArgs args) => Cancel();
                    }), new Label() { Width = 100}, okButton }}
            }};

            // Content is assigned before the FindControl calls below, because those look controls
            // up by name in the tree that has just been built.
            var mainCtrl = Skin.Default.Create<StackPanel>("dialog", c => {c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight); });
            mainCtrl.Items.Add(mainPanel);
            Content = mainCtrl;
            var invBtn = FindControl<ToggleButton>("btnInv");
            var equBtn = FindControl<ToggleButton>("btnEquip");
            // With no previous selection, the Click call runs SwitchInventory for the inventory
            // button, which loads Items and fills the panel. Otherwise the earlier selection is
            // kept, and only the toggle states are restored before refilling.
            if (_selectedRune == null && _selectedEquip == null)
            {
                invBtn.Click(); // switch to first inventory
            }
            else 
            {
                if(_selectedEquip != null)
                {
                    invBtn.IsChecked = false;
                    equBtn.IsChecked = true;
                }
                else invBtn.IsChecked = true;

                FillItemsPanel();
                EndableDisableOKButton();
            }
        }

        private void SwitchInventory(object sender, EventArgs e)
        {
            // Switching mode clears both selections and zeroes the weight and cost labels.
            // GetPrice, GetMats and GetLegMats all return 0 when _selectedRune is null.
            var itemsPanel = FindControl<StackPanel>("MainPanel");
            Runes = new List<Item>();
            _selectedRune = null;
            _selectedEquip = null;
            _weightCtrl.Weight = 0;
            _priceLabel.Amount = GetPrice();
            _matLabel.Amount = GetMats();
            _legLabel.Amount = GetLegMats();
            _runeControl.SetItem(_selectedRune);
            _pricePanel.InvalidateMeasure();
            var toggleButton = (ToggleButton)sender;
            if (toggleButton.Name == "btnInv")
            {
                _isInventory = true;
                // Inventory mode lists only runes with Upgrade below 25, so a rune at level 25
                // never appears here.
                Items = _player.Inventory.GetItems(f => f.Category == Const.InventoryCategory.Runes && f.Upgrade < 25).Values.ToList();
                var btn = FindControl<ToggleButton>("btnEquip");
                btn.IsChecked = false;
            }
            else if (toggleButton.Name == "btnEquip")
            {
                _isInventory = false;
                // Equipment mode collects equippable items that have at least one attached rune,
                // first from the inventory and then from what is currently equipped.
                Items = _player.Inventory.GetItems(f => f.IsEquippable && f.AttachedRunes.Count > 0).Values.ToList();
                Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable && f.AttachedRunes.Count > 0));
                var btn = FindControl<ToggleButton>("btnInv");
                btn.IsChecked = false;
            }
            // The description is cleared because the previously described item may no longer be in
            // the list.
            _itemDesc.Item1 = null;
            FillItemsPanel();
            EndableDisableOKButton();
        }

        private void Back(object sender, EventArgs e)
        {
            // Clears both selections and the description, then refills with the current mode's
            // Items. Runes is not reset here.
            var panel = FindControl<StackPanel>("ItemsPanel1");
            _selectedEquip = null;
            _selectedRune = null;
            _itemDesc.Item1 = null;
            _weightCtrl.Weight = 0;
            FillItemsPanel();
            EndableDisableOKButton();
        }

        /// <summary>
        /// Rebuilds the button lists from Items and Runes. In equipment mode it also adds or
        /// removes the rune row, the second slider and the price panel, depending on whether
        /// equipment is selected. Every button's CheckedStateChanged is routed to ItemChecked
        /// together with the panel the button belongs to.
        /// </summary>
        private void FillItemsPanel()
        {
            var itemsPanel1 = FindControl<StackPanel>("ItemsPanel1");
            var itemsPanel2 = _slider2.FindControl<StackPanel>("ItemsPanel2");
            var itemContainer = FindControl<StackPanel>("ItemContainer");
            var mainPanel = FindControl<StackPanel>("MainPanel");
            itemsPanel1.Items.Clear(); 
            itemsPanel2.Items.Clear();
            List<Item> items = Items;
            var ori1 = GameConfig.GuiWidth > GameConfig.GuiHeight ? Orientation.Horizontal : Orientation.Vertical;
            if (!_isInventory)
            {
                if (_selectedEquip != null)
                {
                    itemContainer.Items.Add(_runeLabel);
                    itemContainer.Items.Add(_slider2);
                    // With equipment selected, the two sliders split the height left after a
                    // 200-pixel reserve. For example, with GuiHeight 600 each slider gets (600 -
                    // 200) / 2 = 200.
                    mainPanel.Items.Insert(2, _pricePanel);
                    _slider2.Height = (GameConfig.GuiHeight - 200) / 2;
                    _slider1.Height = (GameConfig.GuiHeight - 200) / 2;
                    _itemDesc.Height = GameConfig.GuiHeight - 135;
                }
                else
                {
                    itemContainer.Items.Remove(_runeLabel);
                    itemContainer.Items.Remove(_slider2);
                    mainPanel.Items.Remove(_pricePanel);
                    _slider1.Height = GameConfig.GuiHeight - 300;
                    _itemDesc.Height = GameConfig.GuiHeight - 135;
                }

                // Once equipment is chosen, the list collapses to just that item, so clicking it
                // again is the only way back to the full list.
                if(_selectedEquip != null) Items = new List<Item>() {_selectedEquip};
                foreach (var item in Items)
                {
                    var runeBtn = new ItemButton(item);
                    if (item == _selectedEquip) runeBtn.IsChecked = true;
                    runeBtn.CheckedStateChanged += (object sender, EventArgs args) => ItemChecked(runeBtn, itemsPanel1);
                    itemsPanel1.Items.Add(runeBtn);
                }

                foreach (var item in Runes)
                {
                    var runeBtn = new ItemButton(item);
                    if (item == _selectedRune) runeBtn.IsChecked = true;
                    runeBtn.CheckedStateChanged += (object sender, EventArgs args) => ItemChecked(runeBtn, itemsPanel2);
                    itemsPanel2.Items.Add(runeBtn);
                }
            }
            else 
            {
                items = Items;
                itemContainer.Items.Remove(_runeLabel);
                itemContainer.Items.Remove(_slider2);
                // The Contains check keeps a repeated refill in inventory mode from inserting the
                // price panel twice.
                if (!mainPanel.Items.Contains(_pricePanel)) mainPanel.Items.Insert(2, _pricePanel);
                foreach (var rune in items)
                {
                    var btn = new ItemButton(rune);
                    if (rune == _selectedRune) btn.IsChecked = true;
                    btn.CheckedStateChanged += (object sender, EventArgs args) => ItemChecked(btn, itemsPanel1);
                    itemsPanel1.Items.Add(btn);
                }
            }
            // The panel height is the number of rows times 50, assuming 54 pixels per button
            // across the panel width. For example, 12 items in a 590-pixel panel give ceil(648 /
            // 590) = 2 rows, so 100.
            itemsPanel1.Height = (int)Math.Ceiling(Items.Count * 54f / itemsPanel1.Width) * 50;
            itemsPanel1.InvalidateMeasure();
            itemsPanel2.Height = (int)Math.Ceiling(Runes.Count * 54f / itemsPanel2.Width) * 50;
            itemsPanel2.InvalidateMeasure();
        }

        /// <summary>
        /// Keeps one checked button per panel and updates the selection by mode. In inventory mode,
        /// a click toggles _selectedRune. In equipment mode, the first click picks the equipment
        /// and builds Runes. Clicking the same equipment again, matched by WorldId, returns to the
        /// full list. Any other click toggles _selectedRune among that equipment's runes.
        /// Afterwards, the costs, the weight and the description are refreshed.
        /// </summary>
        private void ItemChecked(ItemButton btn, StackPanel itemsPanel)
        {
            if (_isChecking) return; 
            _isChecking = true;
            var item = (Item)btn.Tag;
            foreach (ItemButton eq in itemsPanel.Items)
                if (btn.Name != eq.Name && eq.IsChecked) eq.IsChecked = false;

            if (_isInventory && _selectedRune == item) _selectedRune = null;
            else if(_isInventory) _selectedRune = item;
            else if(!_isInventory)
            {
                if(_selectedEquip == null)
                {
                    _selectedEquip = item;
                    Runes = new List<Item>();
                    int i = 0;
                    foreach(var rune in _selectedEquip.AttachedRunes)
                        Runes.Add(new Item(_game, i++, rune.Id, 1, rune.Upgrade));
                    FillItemsPanel();
                }
                else
                {
                    if(_selectedEquip.WorldId == item.WorldId)
                    {
                        _selectedEquip = null;
                        _selectedRune = null;
                        _itemDesc.Item1 = null;
                        // This rebuilds the same equipment list as SwitchInventory, because
                        // FillItemsPanel had narrowed Items to the single selected item.
                        Items = _player.Inventory.GetItems(f => f.IsEquippable && f.AttachedRunes.Count > 0).Values.ToList();
                        Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable && f.AttachedRunes.Count > 0));
                        FillItemsPanel();
                    }
                    else 
                    {
                        if (_selectedRune?.WorldId == item.WorldId) _selectedRune = null;
                        else _selectedRune = item;
                    }
                    
                }
            }
            
            _priceLabel.Amount = GetPrice();
            _matLabel.Amount = GetMats();
            _legLabel.Amount = GetLegMats();
            _runeControl.SetItem(_selectedRune);
            _pricePanel.InvalidateMeasure();
            _weightCtrl.Weight = GetWeight();
            _itemDesc.Item1 = item;
            _isChecking = false;
            EndableDisableOKButton();
        }

        /// <summary>
        /// The three cost getters share the same arithmetic. They split Upgrade into a tier of
        /// ceil(Upgrade / 5) and a level of 1 to 5 within that tier, then read one slot of the
        /// DbManager upgrade entry. For example, Upgrade 7 gives tier 2 and level 7 - 5 = 2, while
        /// Upgrade 5 gives tier 1 and level 5.
        /// </summary>
        private int GetLegMats()
        {
            if (_selectedRune == null) return 0;
            var tier = (int)Math.Ceiling(_selectedRune.Upgrade / 5f);
            var upgrade = (short)(_selectedRune.Upgrade - ((int)Math.Ceiling(_selectedRune.Upgrade / 5f) - 1) * 5);
            var upgradeData = DbManager.GetUpgrade(tier, upgrade);
            // Slot 1 of mats is the second material count, compared in OK against item 20002.
            return upgradeData.mats[1];
        }

        private int GetMats()
        {
            if (_selectedRune == null) return 0;
            var tier = (int)Math.Ceiling(_selectedRune.Upgrade / 5f);
            var upgrade = (short)(_selectedRune.Upgrade - ((int)Math.Ceiling(_selectedRune.Upgrade / 5f) - 1) * 5);
            var upgradeData = DbManager.GetUpgrade(tier, upgrade);
            // Slot 0 of mats is compared in OK against the amount of item 20001.
            return upgradeData.mats[0];
        }

        private int GetPrice()
        {
            if (_selectedRune == null) return 0;
            var tier = (int)Math.Ceiling(_selectedRune.Upgrade / 5f);
            var upgrade = (short)(_selectedRune.Upgrade - ((int)Math.Ceiling(_selectedRune.Upgrade / 5f) - 1) * 5);
            var upgradeData = DbManager.GetUpgrade(tier, upgrade);
            // Slot 2 of mats is the currency cost, compared in OK against item 32001.
            return upgradeData.mats[2];
        }

        private void ItemClicked(object sender, EventArgs e)
        {
            var itemBtn = (Button)sender;
            _itemDesc.Item1 = (Item)itemBtn.Tag;
        }

        /// <summary>
        /// This is the weight the upgrade adds. It applies only to loose inventory runes below
        /// level 25, and is 0 in equipment mode. It counts up to 2 stacks consumed at the current
        /// level against up to 2 stacks held at the next level. For example, 3 runes at the current
        /// level and none at the next give 2 - 1 = 1. One at the next level makes it 2 - 2 = 0.
        /// </summary>
        private int GetWeight()
        {
            if (_selectedRune == null || !_isInventory) return 0;
            var w = 0;
            if (_selectedRune.Upgrade < 25 && _selectedEquip == null)
            {
                var sameItem = _player.Inventory.GetItems().Values
                    .Where(f => f.Id == _selectedRune.Id && f.Upgrade == _selectedRune.Upgrade && f.CanUpgradeTier == _selectedRune.CanUpgradeTier).FirstOrDefault();
                var otherItem = _player.Inventory.GetItems().Values
                    .Where(f => f.Id == _selectedRune.Id && f.Upgrade == _selectedRune.Upgrade + 1 && f.CanUpgradeTier == _selectedRune.CanUpgradeTier).FirstOrDefault();
                var used = 1;
                var have = 1;
                if (sameItem != null) used = Math.Min(sameItem.Amount, 2);
                if (otherItem != null) have = Math.Min(otherItem.Amount + 1, 2);
                w = used - have; // ha mindkettobol 2 van akkor nem nehezebb
                if (w < 0) w = 0;
            }
            return w;
        }

        /// <summary>
        /// The button is enabled exactly when a rune is selected and either inventory mode is
        /// active or equipment has been picked.
        /// </summary>
        private void EndableDisableOKButton()
        {
            var OKbtn = FindControl<Button>("OKbtn");
            if (_isInventory && _selectedRune != null) OKbtn.IsEnabled = true;
            else if (_selectedEquip != null && _selectedRune != null) OKbtn.IsEnabled = true;
            else OKbtn.IsEnabled = false;
        }

        /// <summary>
        /// Checks run in a fixed order: carrying capacity, currency, first material, second
        /// material, the equipment's maxRune tier limit, CanUpgradeTier, then the rune count at
        /// level 5. Each failure shows a message, unchecks the buttons through ResetDialog and
        /// stops before anything is sent.
        /// </summary>
        private async void OK()
        {
            _weightCtrl.Weight = GetWeight();
            if (_player.Inventory.GetNowWeight() + _weightCtrl.Weight > _player.Inventory.MaxWeight)
            {
                await Parent.ShowDialog(DbManager.FindMessage("BeyondCapacity"), DialogType.OK);
                ResetDialog();
                return;
            }

            var normalMats = _player.Inventory.GetItemById(20001);
            var legendaryMats = _player.Inventory.GetItemById(20002);
            var money = _player.Inventory.GetItemById(32001);

            if (money == null || money.Amount < GetPrice())
            {
                await Parent.ShowDialog(DbManager.FindMessage("NotEnoughMoney"), DialogType.OK);
                ResetDialog();
                return;
            }

            if(normalMats == null || normalMats.Amount < GetMats())
            {
                await Parent.ShowDialog(DbManager.FindMessage("NotEnoughNormMats"), DialogType.OK);
                ResetDialog();
                return;
            }

            var legMatNeeded = GetLegMats();
            // The second material is only checked when the upgrade needs some, so a missing entry
            // passes while the cost is 0.
            if(legMatNeeded > 0 && (legendaryMats == null || legendaryMats.Amount < GetLegMats()))
            {
                await Parent.ShowDialog(DbManager.FindMessage("NotEnoughLegMats"), DialogType.OK);
                ResetDialog();
                return;
            }

            if (_selectedEquip != null)
            {
                // This uses the tier after the upgrade. For example, Upgrade 5 gives ceil(6 / 5) =
                // 2, which must not exceed the equipment's maxRune.
                var nextTier = (int)Math.Ceiling((_selectedRune.Upgrade + 1) / 5f);
                if (nextTier > _selectedEquip.Data.maxRune)
                {
                    await Parent.ShowDialog(DbManager.FindMessage("MaxRuneViolation"), DialogType.OK);
                    ResetDialog();
                    return;
                }
            }

            var tier = (int)Math.Ceiling(_selectedRune.Upgrade / 5f);
            var upgrade = (short)(_selectedRune.Upgrade - ((int)Math.Ceiling(_selectedRune.Upgrade / 5f) - 1) * 5);
            // This finds another inventory rune with the same id and level that can upgrade tier.
            // It may be the selected stack itself, which is why inventory mode requires an Amount
            // of at least 2 at level 5.
            var otherItem = _player.Inventory.GetItems(f => f.Id == _selectedRune.Id && f.Upgrade == _selectedRune.Upgrade && f.CanUpgradeTier ).FirstOrDefault().Value;
            // A rune that cannot upgrade tier is refused once Upgrade reaches 5. Below that it can
            // still raise its level within the first tier.
            if (!_selectedRune.CanUpgradeTier && _selectedRune.Upgrade >= 5)
            {
                var message = DbManager.FindMessage("CannotUpgrade").Replace("[T]", tier.ToString()).Replace("[L]", upgrade.ToString());
                await Parent.ShowDialog(message, DialogType.OK);
                ResetDialog();
                return;
            }
            // Level 5 means the next step crosses into a new tier, and that step needs an extra
            // rune from the inventory as well as the costs.
            if (upgrade == 5)
            {
                if(_selectedEquip != null)
                {
                    if(otherItem == null)
                    {
                        var message = DbManager.FindMessage("NotEnoughRunes")
                                .Replace("[T]", tier.ToString()).Replace("[L]", upgrade.ToString());
                        await Parent.ShowDialog(message, DialogType.OK);
                        ResetDialog();
                        return;
                    }
                }
                else
                {
                    if (otherItem == null || otherItem.Amount < 2)
                    {
                        var message = DbManager.FindMessage("NotEnoughRunes")
                                .Replace("[T]", tier.ToString()).Replace("[L]", upgrade.ToString());
                        await Parent.ShowDialog(message, DialogType.OK);
                        ResetDialog();
                        return;
                    }
                }
                
            }

            // A separate stack already at the next level decides below whether the local Upgrade
            // counter is changed.
            var nextItem = _player.Inventory.GetItems(f => f.Id == _selectedRune.Id && f.WorldId != _selectedRune.WorldId && f.Upgrade == _selectedRune.Upgrade + 1 && f.CanUpgradeTier)
               .FirstOrDefault().Value;

            // This is the target shown in the confirmation. For example, tier 1 level 5 becomes
            // tier 2 level 1, and tier 2 level 3 becomes tier 2 level 4.
            var newTier = upgrade == 5 ? tier + 1 : tier;
            var newUpgrade = upgrade == 5 ? 1 : upgrade + 1;
            var gs = _game.Services.GetService<GuiSystem>();
            var checkMessage = DbManager.FindMessage("UpgradeRuneCheck").Replace("[x]", _selectedRune.Data.className.ToString());
            checkMessage = checkMessage.Replace("[T]", newTier.ToString()).Replace("[L]", newUpgrade.ToString());
            if (await gs.ShowDialog(checkMessage, DialogType.Yes_No) == DialogResult.OK)
            {
                // _selectedEquip is null for a loose inventory rune, and the request is sent with
                // it in that case.
                CharacterSend.CP_UPGRADE_RUNE(_selectedEquip, _selectedRune);
                // csak 1 db van kell a tiernak es nincs belole lepesi tiernak
                if (_selectedRune.Amount == 1 && nextItem == null) _selectedRune.Upgrade += 1;
                if(_selectedEquip != null)
                {
                    // The attached rune is matched by Id only, so the first attached rune of that
                    // kind gets the extra level.
                    var rune = _selectedEquip.AttachedRunes.Where(f => f.Id == _selectedRune.Id).FirstOrDefault();
                    rune.Upgrade += 1;
                }
                // The dialog removes itself before OnEquipChanged runs. OnEquipChanged is only
                // called when the upgraded item is currently equipped.
                DialogResult = DialogResult.OK;
                if (Parent != null ) Parent.Screens.Remove(this);
                if (_selectedEquip != null && _player.Inventory.GetEquipItem(_selectedEquip.WorldId) != null)
                    _player.Inventory.OnEquipChanged();
            }
            else ResetDialog();
        }

        /// <summary>
        /// Unchecks every button in both panels and clears the description. Unchecking goes through
        /// CheckedStateChanged into ItemChecked. It always returns true.
        /// </summary>
        public bool ResetDialog()
        {
            var panel = FindControl<StackPanel>("ItemsPanel1");
            var panel2 = _slider2.FindControl<StackPanel>("ItemsPanel2");
            foreach (ItemButton btn in panel.Items.ToList()) btn.IsChecked = false;
            foreach (ItemButton btn in panel2.Items.ToList()) btn.IsChecked = false;
            _itemDesc.Item1 = null;
            return true;
        }

        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            if(Parent != null) Parent.Screens.Remove(this);
        }

        /// <summary>
        /// LoadDialog runs on every Show, so the whole control tree is rebuilt each time. Any
        /// existing selection fields are kept and restored by LoadDialog.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape is handled like the Cancel button. The key is still passed on to the base
            // handler afterwards.
            if (args.Key == Keys.Escape) Cancel();
            base.OnKeyPressed(args);
        }
    }
}
