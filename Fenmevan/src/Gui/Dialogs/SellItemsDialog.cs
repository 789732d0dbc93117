/*
 * A screen where the player picks inventory items to sell and then confirms the sale. LoadDialog
 * builds the whole control tree, including an inventory control over what
 * Account.Instance.Player.Inventory.Clone() returns and an "ItemsPanel" that holds one ItemButton
 * per picked item. Clicking an inventory item moves it, or part of a stack chosen in an
 * ItemAmountDialog, into that panel. Clicking a panel button moves it back, and each change
 * reprices the total. Sell copies the panel's items into Items and sets DialogResult to OK once
 * the player confirms. The shared _preventReload flag stops LoadDialog and RemoveItem while nested
 * dialogs are awaited.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Dialogs
{
    public class SellItemsDialog : DialogScreen
    {
        /// <summary>
        /// Lists the items the player can still pick; AddItem and RemoveItem adjust its Inventory
        /// as items move in and out of the sell panel.
        /// </summary>
        private InventoryControl _inventoryControl;
        /// <summary>
        /// Passed on to ItemAmountDialog and MoneyControl.
        /// </summary>
        private Microsoft.Xna.Framework.Game _game;
        /// <summary>
        /// The current sort filter, kept across rebuilds; None stands for "All".
        /// </summary>
        private InventoryCategory _category;

        /// <summary>
        /// Filled by Sell from the panel's buttons; read it only after DialogResult is OK.
        /// </summary>
        public List<Item> Items { get; private set; }

        public SellItemsDialog(Microsoft.Xna.Framework.Game game)
        {
            _game = game;
            Name = "SellItemsDialog";
            _category = InventoryCategory.None;
        }

        /// <summary>
        /// Every call replaces Content with a new tree, a new empty ItemsPanel and a new clone of
        /// the player's inventory, so any picks made before a rebuild are dropped.
        /// </summary>
        private void LoadDialog()
        {
            if (_preventReload) return;
            var w1 = new StackPanel
            {
                Name = "ItemsPanel",
                Orientation = Orientation.Horizontal,
                Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight / 2 - 70),
            };
            // The panel that holds the picked-item buttons sits inside a SliderPanel, so a long
            // row of picks can scroll instead of stretching the dialog.
            var itemsPanel = new SliderPanel
            {
                Orientation = Orientation.Vertical,
                Items = { w1 },
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight / 2 - 70),
            };
            // The rebuilt combo box has to show the current filter, and these strings must match
            // the sortables entries exactly.
            var selectedItem = "All";
            if (_category != InventoryCategory.None)
                selectedItem = _category.ToString();
            // Entries after "All" are enum names, because EquipSelected turns them back into
            // categories with Enum.Parse.
            var sortables = new[]
            {
                "All", InventoryCategory.Material.ToString(),
                InventoryCategory.Weapon.ToString(),
                InventoryCategory.Runes.ToString(),
                InventoryCategory.Secondary.ToString(),
                InventoryCategory.Chest.ToString(),
                InventoryCategory.Helmet.ToString(),
                InventoryCategory.Necklace.ToString(),
                InventoryCategory.Rings.ToString(),
                InventoryCategory.Boots.ToString()
            };
            var cbSortable = Skin.Default.Create<ComboBox>("combobox", c =>
            {
                c.Size = new Size(100, 25);
                c.Name = "CbSortable";
                c.SelectedItemColor = Color.White;
                c.Items.AddRange(sortables);
                // SelectedItem is set before the handler is attached, so this first selection does
                // not call EquipSelected and start a recursive LoadDialog.
                c.SelectedItem = selectedItem;
                c.SelectedIndexChanged += EquipSelected;
            });

            var select = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("SelectAll");
                c.Size = new Size(100, 25);
                c.Name = "SelectionButton";
                c.Clicked += SelectionButtonClicked;
            });

            var w = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = DbManager.FindMessage("Sort");
                        c.Name = "SortLabel";
                    }),
                    cbSortable,
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = "";
                        // An empty fixed-width label that keeps the select button away from the
                        // combo box.
                        c.Name = "spacer";
                        c.Width = 50;
                    }),
                    select
                }
            };

            _inventoryControl = new InventoryControl(false, Account.Instance.Player.Inventory.Clone())
            {
                Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight / 2 - 80),
                ShowNonTradable = false
            };
            _inventoryControl.ShowSellPrice = true;
            _inventoryControl.Category = _category;
            _inventoryControl.Show();
            _inventoryControl.OnItemClicked += InventoryItemClicked;

            var btnSell = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Sell");
                c.Size = new Size(90, 48);
                c.Clicked += Sell;
                c.Name = "btnSell";
                // Stays disabled until CalculatePrice finds at least one picked item.
                c.IsEnabled = false;
            });

            // Named so CalculatePrice can re-measure it after the total changes width.
            var priceLbl = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Name = "PricePanel",
                HorizontalAlignment = HorizontalAlignment.Center,
                Size = new Size(GameConfig.GuiWidth, 26),
                Items =
                {
                    new Label(DbManager.FindMessage("TotalSell")),
                    new MoneyControl(_game) { Name = "MoneyControl"}
                }
            };

            var btn = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight),
                Items =
                {
                    Skin.Default.Create< StackPanel>("stack-panel", c =>
                    {
                        c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
                        {
                            d.Text = DbManager.FindMessage("SellItems");
                        }));
                        c.Size = new Size(GameConfig.GuiWidth - 20, 20);
                    }),
                    itemsPanel,
                    Skin.Default.Create<StackPanel>("stack-panel", c=> {
                        c.Items.Add(Skin.Default.Create<Label>("white-label", d=> {
                            d.Text = DbManager.FindMessage("Inventory");
                        }));
                        c.Size = new Size(GameConfig.GuiWidth - 20, 20);
                    }),
                    w,
                    _inventoryControl,
                    priceLbl,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Items =
                        {
                            Skin.Default.Create<Button>("square-button", c =>
                            {
                                c.Text = DbManager.FindMessage("Cancel");
                                c.Size = new Size(90, 48);
                                c.BackgroundColor = Color.Red;
                                c.Clicked += (sender, args) => Cancel();
                            }),
                            new Label { Width = 100 },
                            btnSell
                        }
                    }
                }
            };
            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });
            panel.Items.Add(btn);
            // Replacing Content throws away the previous tree, including its ItemsPanel and
            // MoneyControl.
            this.Content = panel;
        }

        /// <summary>
        /// The button works as a toggle, and its localized caption is the only state. If the
        /// caption reads SelectAll, every item the inventory control returns is added at its full
        /// amount. Otherwise every picked item is returned.
        /// </summary>
        private void SelectionButtonClicked(object sender, System.EventArgs e)
        {
            var btn = FindControl<Button>("SelectionButton");
            var addAll = false;
            if (((string)btn.Content) == DbManager.FindMessage("SelectAll"))
            {
                addAll = true;
                btn.Content = DbManager.FindMessage("SelectNone");
            }
            else
            {
                addAll = false;
                btn.Content = DbManager.FindMessage("SelectAll");
            }

            if (addAll)
            {
                foreach (var item in _inventoryControl.GetItems())
                    AddItem(new Item(item, item.Amount, item.IsTradable));
            }
            else
            {
                var itemsPanel = FindControl<StackPanel>("ItemsPanel");
                // This copies the panel's children first, because RemoveItem removes buttons from
                // the same collection.
                var panelItems = itemsPanel.Items.ToArray();
                foreach (Button item in panelItems)
                    RemoveItem((Item)item.Tag);
            }
            CalculatePrice();
        }

        /// <summary>
        /// "All" maps to None; other entries parse back into the enum. The dialog is then rebuilt
        /// with the new filter, which also clears current picks.
        /// </summary>
        private void EquipSelected(object sender, System.EventArgs e)
        {
            var cbEq = FindControl<ComboBox>("CbSortable");
            var sItem = cbEq.SelectedItem as string;
            InventoryCategory category;
            if (sItem == "All")
                category = InventoryCategory.None;
            else
                category = (InventoryCategory)System.Enum.Parse(typeof(InventoryCategory), sItem);
            _category = category;
            LoadDialog();
        }

        /// <summary>
        /// While true, LoadDialog and RemoveItem return at once.
        /// </summary>
        private bool _preventReload;
        /// <summary>
        /// For a selected stack larger than one, the current screen is hidden and an
        /// ItemAmountDialog is awaited. OK adds the chosen partial Item; any other result deselects
        /// in the inventory control. Single items are added whole as a new Item.
        /// </summary>
        private async void InventoryItemClicked(object sender, ItemClickedEventArgs e)
        {
            _preventReload = true;
            if (e.IsSelected)
            {
                if (e.Item.Amount > 1)
                {
                    var gs = Parent;
                    var amountDlg = new ItemAmountDialog(e.Item, _game, false);
                    // The parent's active screen is hidden while the amount dialog is shown.
                    // Afterwards this screen is made visible and active again, and the amount
                    // dialog is removed.
                    gs.ActiveScreen.Hide();
                    gs.Screens.Add(amountDlg);
                    var dlgResult = await amountDlg.ShowDialog();
                    if (dlgResult == DialogResult.OK)
                        AddItem(amountDlg.Item);
                    else
                        _inventoryControl.SetItem(null);
                    this.IsVisible = true;
                    gs.ActiveScreen = this;
                    gs.Screens.Remove(amountDlg);
                }
                else
                    AddItem(new Item(e.Item, e.Item.Amount, e.Item.IsTradable));
            }
            else
            {
                // The flag is cleared before RemoveItem, since RemoveItem does nothing while it is
                // set.
                _preventReload = false;
                RemoveItem(e.Item);
            }
            CalculatePrice();
            _preventReload = false;
        }

        /// <summary>
        /// A click on a picked-item button is routed through the deselect path. That path has no
        /// await, so the item is back in the inventory before the panel is re-measured.
        /// </summary>
        private void ItemClicked(object sender, System.EventArgs e)
        {
            var btn = (Button)sender;
            InventoryItemClicked(null, new ItemClickedEventArgs((Item)btn.Tag, false));
            var itemsPanel = FindControl<StackPanel>("ItemsPanel");
            itemsPanel.InvalidateMeasure();
        }

        /// <summary>
        /// Each item is worth sellPrice times Amount, multiplied again by Upgrade when Upgrade is
        /// positive. For example, sellPrice 20 and Amount 3 gives 60, or 120 at Upgrade 2, while
        /// Upgrade 0 leaves 60.
        /// </summary>
        private void CalculatePrice()
        {
            var priceLbl = FindControl<MoneyControl>("MoneyControl");
            var price = 0;
            var itemsPanel = FindControl<StackPanel>("ItemsPanel");
            foreach (Button btn in itemsPanel.Items)
            {
                var item = (Item)btn.Tag;
                var itemPrice = item.Data.sellPrice * item.Amount;
                if (item.Upgrade > 0)
                    itemPrice *= item.Upgrade;
                price += itemPrice;
            }
            priceLbl.Amount = price;
            // The MoneyControl's second child is cast to a Label. Its change in width is added to
            // the control, so the centred price panel stays laid out correctly after the text
            // changes.
            var lblPrice = (Label)priceLbl.Items[1];
            var oldWidth = lblPrice.Size.Width;
            lblPrice.IsLayoutRequired = true;
            priceLbl.Width += lblPrice.Width - oldWidth;
            var pricePanel = FindControl<StackPanel>("PricePanel");
            pricePanel.InvalidateMeasure();
            var btnSell = FindControl<Button>("btnSell");
            btnSell.IsEnabled = itemsPanel.Items.Count > 0;
        }

        /// <summary>
        /// Items are matched by WorldId. An existing button for the same item is merged: its amount
        /// goes back to the inventory stack and onto the new item, and the old button is removed.
        /// The new total is then claimed from the inventory. For example, picking 3 of 10 and then
        /// 2 more restores the stack to 10 and leaves one button of 5 before the 5 are taken out.
        /// </summary>
        public void AddItem(Item item)
        {
            if (item == null) return;
            var itemsPanel = FindControl<StackPanel>("ItemsPanel");
            foreach (Button btn in itemsPanel.Items.ToList())
            {
                var contItem = (Item)btn.Tag;
                if (contItem.WorldId == item.WorldId)
                {
                    //return used item
                    var toReturn = _inventoryControl.Inventory.GetItem(item.WorldId);
                    toReturn.Amount += contItem.Amount;
                    item.Amount += contItem.Amount;
                    itemsPanel.Items.Remove(btn);
                }
            }

            var itemBtn = new ItemButton(item);
            itemBtn.Clicked += ItemClicked;
            itemsPanel.Items.Add(itemBtn);
            itemsPanel.InvalidateMeasure();

            // The amount is claimed only when the inventory still holds an item with this WorldId.
            var claimed = _inventoryControl.Inventory.GetItem(item.WorldId);
            if (claimed != null)
            {
                _inventoryControl.Inventory.Remove(claimed, item.Amount);
                _inventoryControl.Inventory = _inventoryControl.Inventory;
            }
        }

        /// <summary>
        /// Removes every button with the item's WorldId. Only when one was found is the item added
        /// back to the inventory and the inventory selection cleared, so a repeated call cannot
        /// return the same item twice.
        /// </summary>
        public void RemoveItem(Item item)
        {
            if (_preventReload) return;
            var itemsPanel = FindControl<StackPanel>("ItemsPanel");
            var removeInventory = false;
            foreach (Button btn in itemsPanel.Items.ToList())
            {
                var contItem = (Item)btn.Tag;
                if (contItem.WorldId == item.WorldId)
                {
                    itemsPanel.Items.Remove(btn);
                    removeInventory = true;
                }
            }
            if (removeInventory)
            {
                _inventoryControl.Inventory.Add(item);
                _inventoryControl.Inventory = _inventoryControl.Inventory;
                itemsPanel.IsLayoutRequired = true;
                _inventoryControl.SetItem(null);
            }
        }

        /// <summary>
        /// Items is rebuilt from the panel in button order. If any item has attached runes, the
        /// player is first asked to confirm, and a Cancel result stops the sale. The total
        /// confirmation then decides whether DialogResult becomes OK. This dialog does not remove
        /// itself here, unlike Cancel.
        /// </summary>
        private async void Sell(object sender, System.EventArgs e)
        {
            Items?.Clear();
            var items = new List<Item>();
            var itemsPanel = FindControl<StackPanel>("ItemsPanel");
            foreach (Button btn in itemsPanel.Items)
                items.Add((Item)btn.Tag);
            Items = items;
            var hasRunesAttached = false;
            foreach (var item in Items)
                if (item.AttachedRunes.Count > 0)
                    hasRunesAttached = true;
            if (hasRunesAttached)
                if (await Extensions.ShowDialog(Parent, DbManager.FindMessage("SellAttachedRunes"), DialogType.Yes_No) == DialogResult.Cancel)
                    return;
            // The flag is held for the confirmation prompt so no rebuild or removal can change the
            // panel while it is awaited.
            _preventReload = true;
            var priceLbl = FindControl<MoneyControl>("MoneyControl");
            if (await Extensions.ShowDialog(Parent, DbManager.FindMessage("ConfirmSale") + priceLbl.Amount.ToString() + " aurum?", DialogType.OK_Cancel) == DialogResult.OK)
            {
                DialogResult = DialogResult.OK;
                Hide();
            }
            _preventReload = false;
        }

        /// <summary>
        /// Also called for Escape. It removes the dialog from its parent's screens only when a
        /// parent is set.
        /// </summary>
        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Hide();
            Parent?.Screens.Remove(this);
        }

        /// <summary>
        /// The tree is built before the base Show, so every showing starts from the current player
        /// inventory unless _preventReload is set.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape cancels, but the key is still passed on to the base handler afterwards.
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
            base.OnKeyPressed(args);
        }
    }
}
