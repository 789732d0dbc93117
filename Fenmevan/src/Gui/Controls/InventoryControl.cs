/*
 * Builds an inventory panel with a description pane on the left and a scrollable grid of item
 * toggle buttons on the right, filled from an Inventory according to the current inventory type
 * and category. LoadControls builds the layout and PopulateItems fills it. Because PopulateItems
 * returns early until the items panel exists, the Inventory assignment in the constructor draws
 * nothing, and buttons first appear after Show, ShowInventory or a later Inventory or Category
 * change. A button click unchecks the other buttons, puts the clicked item into the description
 * pane and raises OnItemClicked. SetItem sets a second item for comparison, and UpdateTimers turns
 * buttons into countdowns while potion or equip cooldowns run.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class InventoryControl : StackPanel
    {
        /// <summary>
        /// Replaced on every LoadControls; Item1 holds the selected item and Item2 the item
        /// compared with it.
        /// </summary>
        private ItemDescriptorControl _itemDesc;
        private readonly bool _includeMoney;
        private Inventory _inventory;
        private bool _showSellPrice;
        private InventoryCategory _category;
        private Microsoft.Xna.Framework.Game _game;
        /// <summary>
        /// Kept in the same order as the buttons in _itemsPanel and rebuilt together with them in
        /// PopulateItems.
        /// </summary>
        private readonly List<Item> _items;
        private StackPanel _itemsPanel;
        private InventoryType _inventoryType;
        /// <summary>
        /// Set while a click is handled, so the CheckedStateChanged events raised by unchecking
        /// other buttons, and any SetItem call, return at once.
        /// </summary>
        private bool _isChecking;

        public event EventHandler<ItemClickedEventArgs> OnItemClicked;

        /// <summary>
        /// The setter repopulates, which does nothing until LoadControls has created the items
        /// panel.
        /// </summary>
        public Inventory Inventory { get { return _inventory; } set { _inventory = value; PopulateItems(); } }
        /// <summary>
        /// Relies on _itemDesc existing, which holds once the constructor's LoadControls has run.
        /// </summary>
        public bool ShowSellPrice { get { return _showSellPrice; } set { _showSellPrice = value; _itemDesc.ShowSellPrice = value; } }
        public InventoryCategory Category { get { return _category; } set { _category = value; PopulateItems(); } }
        public bool ShowNonTradable { get; internal set; }

        public InventoryControl(bool includeMoney, Inventory inventory)
        {
            _includeMoney = includeMoney;
            _game = inventory.GetGame();
            _items = new List<Item>();
            _inventoryType = InventoryType.Equip;
            Inventory = inventory;
            // Set after the Inventory assignment; this costs nothing because that assignment's
            // PopulateItems returns early.
            ShowNonTradable = true;
            LoadControls();
        }

        public void LoadControls()
        {
            Items.Clear();
            // Without money the panel is 110 pixels narrower; a Size already set on the control
            // overrides this default.
            var size = new MonoGame.Extended.Size(_includeMoney ? GameConfig.GuiWidth : GameConfig.GuiWidth - 110, GameConfig.GuiHeight / 2 - 50);
            if (!Size.IsEmpty)
                size = Size;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            var stackPanel = new StackPanel() { Orientation = Orientation.Horizontal, Size = size, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };

            // The pane is 140 wide and the slider gets the width minus 150, leaving 10 pixels
            // between them.
            _itemDesc = new ItemDescriptorControl(_game) { Size = new MonoGame.Extended.Size(140, stackPanel.Height), HorizontalAlignment = HorizontalAlignment.Left, ShowSellPrice = _showSellPrice };

            _itemsPanel = new StackPanel { Name = "InventoryPanel", Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Width = stackPanel.Width - 150 };
            // The slider wraps the items panel so a grid taller than the slider can scroll; its
            // name is how PopulateItems and ItemClicked find it.
            var sliderPanel = new SliderPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                Name = "ItemSlider",
                Orientation = Orientation.Vertical,
                Items = { _itemsPanel },
                Size = new MonoGame.Extended.Size(stackPanel.Width - 150, GameConfig.GuiHeight / 2 - 50)
            };

            stackPanel.Items.Add(_itemDesc);
            stackPanel.Items.Add(sliderPanel);
            Items.Add(stackPanel);
        }

        public void ShowInventory(InventoryType invTyp)
        {
            _inventoryType = invTyp;
            PopulateItems();
        }


        public void PopulateItems()
        {
            if (_itemsPanel == null)
                return;

            // Buttons and the _items list are both cleared here so they stay parallel.
            _itemsPanel.Items.Clear();
            _items.Clear();
            var items = new Item[] { };
            // Equip with category 0 shows everything except Quest and Collection items, a nonzero
            // category shows only that category, Quest type shows Quest and Collection, and any
            // other type shows nothing.
            if (_inventoryType == InventoryType.Equip)
            {
                if (_category != 0)
                    items = Inventory.GetItems(f => f.Category == _category).Values.ToArray();
                else
                    items = Inventory.GetItems(f => f.Category != InventoryCategory.Quest && f.Category != InventoryCategory.Collection).Values.ToArray();
            }
            else if (_inventoryType == InventoryType.Quest)
                items = Inventory.GetItems(f => f.Category == InventoryCategory.Quest || f.Category == InventoryCategory.Collection).Values.ToArray();
            foreach (var item in items)
            {
                // With ShowNonTradable off, items that are either non-tradable or not
                // tier-upgradable are hidden.
                if ((!item.IsTradable || !item.CanUpgradeTier) && !ShowNonTradable)
                    continue;
                // The bounds are strict, so only ids 32001 and 32002 are skipped, and only when
                // money is excluded.
                if (item.Id > 32000 && item.Id < 32003 && _includeMoney == false)
                    continue;
                if (item.Id == 2006)
                    continue;

                var btn = new ItemButton(item);
                btn.CheckedStateChanged += ItemClicked;
                _itemsPanel.Items.Add(btn);
                _items.Add(item);
            }
            var sliderPanel = FindControl<SliderPanel>("ItemSlider");
            // Despite its name this counts buttons per row at 50 pixels each; for a width of 540
            // and no padding it is 10, so 23 items give Ceiling(2.3) = 3 rows and a height of 150.
            var rows = (int)Math.Floor((_itemsPanel.Width - _itemsPanel.Padding.Width) / 50f);
            _itemsPanel.Height = (int)Math.Ceiling((double)_itemsPanel.Items.Count / rows) * 50;
            sliderPanel.Height = Size.Height;

            InvalidateMeasure();
        }

        private void ItemClicked(object sender, EventArgs e)
        {
            if (_isChecking)
                return;
            _isChecking = true;

            var btn = (ToggleButton)sender;
            var slider = FindControl<SliderPanel>("ItemSlider");
            // A click that ends a slider drag is undone and raises no event.
            if (slider.IsSliding)
            {
                btn.IsChecked = false;
                _isChecking = false;
                return;
            }
            // Buttons are named by item WorldId, so this unchecks every button except the clicked
            // one.
            foreach (ToggleButton child in _itemsPanel.Items)
                if (child.Name != btn.Name)
                    child.IsChecked = false;

            // Unchecking the selected button clears the description pane.
            if (btn.IsChecked)
                _itemDesc.Item1 = (Item)btn.Tag;
            else _itemDesc.Item1 = null;

            OnItemClicked.Invoke(this, new ItemClickedEventArgs((Item)btn.Tag, btn.IsChecked));
            _isChecking = false;
        }

        /// <summary>
        /// Returns true only when the whole stack was removed. Money is removed from the inventory
        /// directly and returns false; other items are located by WorldId among the buttons.
        /// </summary>
        internal bool RemoveItem(Item selectedItem)
        {
            bool removed = false;
            if (!selectedItem.IsMoney)
            {
                var selected = (ToggleButton)_itemsPanel.Items.Where(f => ((Item)f.Tag).WorldId == selectedItem.WorldId).FirstOrDefault();
                if (selected != null)
                {
                    selected.IsChecked = false;
                    var item = selected.Tag as Item;
                    // Equal amounts remove the button and the stack. Otherwise only the tagged
                    // item's Amount is lowered and its label updated: a stack of 5 minus 2 shows
                    // "3".
                    if (item.Amount == selectedItem.Amount)
                    {
                        _itemsPanel.Items.Remove(selected);
                        removed = true;
                        _inventory.Remove(item.WorldId, item.Amount);
                    }
                    else
                    {
                        item.Amount -= selectedItem.Amount;
                        selected.Text = item.Amount.ToString();
                    }
                    _itemsPanel.InvalidateMeasure();
                }
            }
            else
                _inventory.Remove(selectedItem.WorldId, selectedItem.Amount);
            return removed;
        }

        public void DeselectAll()
        {
            foreach (ToggleButton child in _itemsPanel.Items)
                child.IsChecked = false;
        }

        /// <summary>
        /// Sets the comparison item. A null argument, or no selected item, clears both description
        /// slots and unchecks every button.
        /// </summary>
        internal void SetItem(Item e)
        {
            if (_isChecking)
                return;

            if (_itemDesc.Item1 == null || e == null)
            {
                _itemDesc.Item1 = null;
                _itemDesc.Item2 = null;
                var coll = _itemsPanel.Items;
                foreach (ToggleButton child in coll)
                    child.IsChecked = false;
                return;
            }
            _itemDesc.Item2 = e;
            // For weapon or secondary items the comparison is kept only when the equipped weapon
            // has the selected item's EquipType, and a sword must carry rune 10029; otherwise the
            // recursive call with null clears the comparison.
            if (_itemDesc.Item2.Category == InventoryCategory.Secondary || _itemDesc.Item2.Category == InventoryCategory.Weapon)
            {
                var it = Account.Instance.Player.Inventory.GetEquip()[EquipSlot.Weapon];
                if (it.EquipType == _itemDesc.Item1.EquipType)
                {
                    if ((it.EquipType == EquipType.Sword && !it.HasRune(10029)) || (it.EquipType == EquipType.Gloves && _itemDesc.Item1.EquipType != EquipType.Gloves))
                        SetItem(null);
                }
                else
                    SetItem(null);
            }
        }

        internal void UpdateTimers()
        {
            // Iterates over a copy of the button collection.
            var btns = _itemsPanel.Items.Clone();
            if (btns.Count == 0)
                return;
            // The potion timer takes priority over the equip cooldown. Only items with a Time are
            // disabled, and milliseconds are shown as whole seconds rounded up, so 2300 becomes
            // "3".
            if (Account.Instance.Player?.PotTime > 0)
            {
                foreach (ToggleButton btn in btns)
                {
                    var item = (Item)btn.Tag;
                    if (item.Time > 0)
                    {
                        btn.IsEnabled = false;
                        btn.TextOffset = new Microsoft.Xna.Framework.Vector2(0, 0);
                        btn.Text = Math.Ceiling(Account.Instance.Player.PotTime / 1000d).ToString();

                        btn.TextScale = new Microsoft.Xna.Framework.Vector2(3, 3);
                    }
                }
            }
            else if (Account.Instance.Player?.EquipCoolTime > 0)
            {
                foreach (ToggleButton btn in btns)
                {
                    var item = (Item)btn.Tag;
                    // The equip cooldown disables only items that map to an equip slot.
                    EquipSlot equipslot = item.GetEquipSlot(item.Category);
                    if (equipslot == EquipSlot.Null)
                        continue;

                    btn.IsEnabled = false;
                    btn.TextOffset = new Microsoft.Xna.Framework.Vector2(0, 0);
                    btn.Text = Math.Ceiling(Account.Instance.Player.EquipCoolTime / 1000d).ToString();

                    btn.TextScale = new Microsoft.Xna.Framework.Vector2(3, 3);
                }
            }
            else
                foreach (ToggleButton btn in btns)
                    if (!btn.IsEnabled)
                    {
                        var item = (Item)btn.Tag;
                        btn.IsEnabled = true;
                        btn.Text = item.Amount > 1 ? item.Amount.ToString() : "";
                        btn.TextOffset = new Microsoft.Xna.Framework.Vector2(-15, 15);
                        btn.TextScale = Microsoft.Xna.Framework.Vector2.One;
                    }
        }

        internal IEnumerable<Item> GetItems()
        {
            // Returns a copy, so callers cannot change the list.
            return _items.ToArray();
        }

        public void Show()
        {
            // Rebuilds the layout before repopulating, because PopulateItems fills whatever
            // _itemsPanel currently is.
            LoadControls();
            PopulateItems();
            _itemDesc.Item1 = _itemDesc.Item1;
            _itemDesc.Item2 = _itemDesc.Item2;
        }
    }
}
