/*
 * Builds a shop screen where the player picks one item from a row of toggle buttons, sees its
 * description and the inventory slot it would need, and confirms a purchase. Show rebuilds the
 * whole control tree through LoadDialog, so every redisplay starts with nothing selected and Buy
 * disabled. ItemChecked keeps at most one toggle checked and stores the choice in Item. Buy may
 * open an ItemAmountDialog, checks capacity and the one-copy rule for items 18025 and 18026, then
 * asks for confirmation. On confirmation the screen removes itself with DialogResult OK, and the
 * caller reads Item and its Amount.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using System.Collections.Generic;
using Fenmevan.Database;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using Fenmevan.Gui.Controls;

using Fenmevan.Screens.Dialogs;
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace Fenmevan.Gui.Dialogs
{
    /// <summary>
    /// Modal screen that reports the outcome through DialogResult and the chosen Item, with its
    /// Amount, once it removes itself from Parent.Screens.
    /// </summary>
    public class BuyItemsDialog : DialogScreen
    {
        ItemDescriptorControl _itemDesc;
        WeightControl _weightCtrl;
        Microsoft.Xna.Framework.Game _game;
        Item[] _items;
        string _shopName;
        /// <summary>
        /// Set while ItemChecked is running, so that state changes it causes on other toggles
        /// return at once instead of re-running the selection logic.
        /// </summary>
        bool _isChecking;

        /// <summary>
        /// The item currently selected for purchase, assigned in ItemChecked and changed in place
        /// by Buy, including its Amount; null until a toggle is checked.
        /// </summary>
        public Item Item
        {
            get;
            set;
        }
        /// <summary>
        /// Stores only its arguments; the controls are built later, on each Show call.
        /// </summary>
        public BuyItemsDialog(Microsoft.Xna.Framework.Game game, Item[] items, string shopname)
        {
            _game = game;
            _items = items;
            _shopName = shopname;
            Name = "BuyItemsDialog";
        }
        /// <summary>
        /// Replaces Content with a freshly built tree each call, so _itemDesc and _weightCtrl are
        /// new objects after every Show and the old selection is lost.
        /// </summary>
        void LoadDialog()
        {
            // The name ItemsPanel is how ItemChecked and Buy find these toggles again through
            // FindControl.
            var itemsPanel = new StackPanel() { Name = "ItemsPanel", Orientation = Orientation.Horizontal, Size = new MonoGame.Extended.Size(GameConfig.GuiWidth - 220, GameConfig.GuiHeight - 100) };
            StackPanel sp = itemsPanel;
            foreach (Item item in _items)
            {
                ToggleButton tb = Skin.Default.Create<ToggleButton>("toggle-button", (c) =>
                {
                    c.Name = item.WorldId.ToString();
                    c.Size = new MonoGame.Extended.Size(40, 40);
                    c.Tag = item;
                    c.CheckedStateChanged += ItemChecked;
                    // A count is shown only for stacks; a single item gets an empty label.
                    c.Text = item.Amount > 1 ? item.Amount.ToString() : "";
                    c.Image = item.GetImage();
                    c.Font = GameConfig.Fonts["smallFont"];
                    c.TextOffset = new Microsoft.Xna.Framework.Vector2(-15, 15);
                    c.VerticalAlignment = VerticalAlignment.Top;
                    c.TextClipping = false;
                });
                sp.Items.Add(tb);
            }

            // The item row sits inside a vertical SliderPanel with the same size as the row.
            SliderPanel serverPanel = new SliderPanel()
            {
                Orientation = Orientation.Vertical
            };
            serverPanel.Items.Add(sp);
            serverPanel.VerticalAlignment = VerticalAlignment.Top;
            serverPanel.HorizontalAlignment = HorizontalAlignment.Left;
            serverPanel.Size = new MonoGame.Extended.Size(GameConfig.GuiWidth - 220, GameConfig.GuiHeight - 100);
            SliderPanel sliderPanel = serverPanel;
            var btnBuy = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.Text = DbManager.FindMessage("Buy");
                c.Size = new MonoGame.Extended.Size(90, 48);
                c.Clicked += Buy;
                c.Name = "btnBuy";
                c.IsEnabled = false; //alway disabled at start
            });
            _itemDesc = new ItemDescriptorControl(_game) { Size = new MonoGame.Extended.Size(210, GameConfig.GuiHeight - 100), HorizontalAlignment = HorizontalAlignment.Left };
            _itemDesc.ShowBuyPrice = true;
            _weightCtrl = new WeightControl(0);

            // For Halloween shops this control is replaced below; the nummus control is always
            // shown.
            var moneyCtrl = new MoneyControl(_game, Account.Instance.Player.Inventory.GetMoney(), Const.CurrencyType.aurum) { Width = GameConfig.GuiWidth - _weightCtrl.Width - 140 };
            var nummusCtrl = new MoneyControl(_game, (int)Account.Instance.Nummus, Const.CurrencyType.nummus);

            // Shops whose name ends with "Halloween Shop" show a candy balance instead of aurum,
            // before rootpanel is built so the layout uses the replacement.
            if (_shopName.EndsWith("Halloween Shop"))
            {
                int candies = 0;

                // With no item 32004 in the inventory, the candy balance stays 0.
                if (Account.Instance.Player.Inventory.GetItemById(32004) != null)
                    candies = Account.Instance.Player.Inventory.GetItemById(32004).Amount;

                moneyCtrl = new MoneyControl(_game, candies, Const.CurrencyType.candy) { Width = GameConfig.GuiWidth - _weightCtrl.Width - 140 };
            }
            // Layout from top to bottom: shop title, description beside the item row, weight and
            // money row, then Cancel, a 100-wide empty spacer label, and Buy.
            var rootpanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Items =
                    {
                        Skin.Default.Create<StackPanel>("stack-panel", c=>
                        {
                            c.Items.Add(Skin.Default.Create<Label>("white-label", (d)=>
                            {
                                d.Text=_shopName;
                            }));
                            c.Size=new MonoGame.Extended.Size(GameConfig.GuiWidth-20,20);
                        }),
                        new StackPanel()
                        {
                            HorizontalAlignment=HorizontalAlignment.Left,
                            Orientation=Orientation.Horizontal,
                            Width=GameConfig.GuiWidth,
                            Items ={
                                _itemDesc,sliderPanel }
                        },
                        new StackPanel()
                        {
                            Orientation=Orientation.Horizontal,
                            Size=new MonoGame.Extended.Size(GameConfig.GuiWidth,26),
                            Items=
                            {
                                _weightCtrl,
                                moneyCtrl,
                                nummusCtrl
                            }
                        },
                        new StackPanel()
                        {
                            Orientation=Orientation.Horizontal,
                            Items=
                            {
                                Skin.Default.Create<Button>("square-button",(c)=>
                                {
                                    c.Text=DbManager.FindMessage("Cancel");
                                    c.Size=new MonoGame.Extended.Size(90, 48);
                                    c.BackgroundColor=Color.Red;
                                    c.Clicked+=(object sender, System.EventArgs args)=> Cancel();
                                }),
                                new Label()
                                {
                                    Width=100
                                },btnBuy
                            }
                        }
                    }
            };
            // The "dialog" skin panel fills the whole GUI area and wraps rootpanel.
            var rootElement = Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight); });
            rootElement.Items.Add(rootpanel);
            Content = rootElement;
        }

        /// <summary>
        /// Changes the tooltip for the item pressed
        /// </summary>
        private void ItemChecked(object sender, EventArgs e)
        {
            if (_isChecking) //prevent accidental checking already checked checkbox
                return;

            // Changing IsChecked on other toggles below can raise CheckedStateChanged again; this
            // flag makes those nested calls return early.
            _isChecking = true;

            ToggleButton btn = (ToggleButton)sender;//may have been toggling on/off
            Item eqItem = (Item)btn.Tag;
            Button btnBuy = FindControl<Button>("btnBuy");
            StackPanel itemsPanel = FindControl<StackPanel>("ItemsPanel");

            if (eqItem.Id == 18025 || eqItem.Id == 18026) //vomit and mugshot price scales with player level
                eqItem.Data.price = 5 * Account.Instance.Player.Level * Account.Instance.Player.Level;

            if (btn.IsChecked) //toggled on, selected to be bought
            {
                // Every child of ItemsPanel is cast to ToggleButton, so the panel may hold only
                // toggles.
                foreach (ToggleButton sw in itemsPanel.Items)
                {
                    if (sw != btn)
                    {
                        sw.IsChecked = false; //deselect other items
                        sw.Content = "";
                    }
                }
                // Amount is reset to 1 on the shared item object, so a quantity left from an
                // earlier Buy does not carry over to the description.
                eqItem.Amount = 1;
                _itemDesc.Item1 = eqItem;
                Item = eqItem;

                btnBuy.IsEnabled = true;

                // The value given to _weightCtrl is the number of new inventory slots needed, not
                // a weight. A stackable item that is already owned needs 0, and any other item
                // needs 1.
                int sumWeight = 0;
                var invItems = Account.Instance.Player.Inventory.GetItems();
                if (eqItem.IsStackable)
                {
                    // GetItems yields key/value pairs, and FirstOrDefault gives a pair whose Value
                    // is null when nothing matches, which marks the item as not yet owned.
                    var prevItem = invItems.Where(f => f.Value.Id == eqItem.Id).FirstOrDefault();
                    if (prevItem.Value == null)
                        sumWeight += 1;
                }
                else
                    sumWeight += 1;

                _weightCtrl.Weight = sumWeight;
            }
            else //toggled off
            {
                // Unchecking the selected toggle clears the description, disables Buy and unchecks
                // every toggle; Item keeps its last value.
                _itemDesc.Item1 = null;
                btnBuy.IsEnabled = false;
                _weightCtrl.Weight = 0;
                foreach (ToggleButton sw in itemsPanel.Items)
                {
                    sw.IsChecked = false;
                    sw.Content = "";
                }
            }
            _isChecking = false;
        }

        /// <summary>
        /// Called only through the Buy button, which is enabled only after ItemChecked has set
        /// Item.
        /// </summary>
        private async void Buy(object sender, EventArgs e)
        {
            if (Item.IsStackable)
            {
                // Before the ItemAmountDialog is built, Amount is 100 when the unit price is above
                // 1 and 10000 otherwise; the chosen amount is read back from amountDlg.Item when
                // it closes.
                Item.Amount = Item.Data.price > 1 ? 100 : 10000;

                var amountDlg = new ItemAmountDialog(Item, _game, false);
                Parent.ActiveScreen.Hide();
                Parent.Screens.Add(amountDlg);

                // The amount dialog opens with a value of 1, while this screen is hidden and the
                // amount dialog is added to Parent.Screens.
                amountDlg.Value = 1;
                var rslt = await amountDlg.ShowDialog();
                if (rslt == DialogResult.OK)
                {
                    Item.Amount = amountDlg.Item.Amount;
                }
                else
                {
                    // On cancel the amount is cleared and this screen is rebuilt by Show, which
                    // leaves no item selected.
                    Item.Amount = 0;
                    Parent.Screens.Remove(amountDlg);
                    Show();
                    _isChecking = false;
                    return;
                }
                Parent.Screens.Remove(amountDlg);
                Show();
            }
            else if (Item.AtlasName.StartsWith("ticket"))
            {
                // Items whose AtlasName starts with "ticket" use an ItemAmountDialog with Amount
                // 24 and true as its third argument, unlike the stackable branch.
                Item.Amount = 24;
                var amountDlg = new ItemAmountDialog(Item, _game, true);
                Parent.ActiveScreen.Hide();
                Parent.Screens.Add(amountDlg);

                amountDlg.Value = 1;
                var rslt = await amountDlg.ShowDialog();
                if (rslt == DialogResult.OK)
                {
                    Item.Amount = amountDlg.Item.Amount;
                }
                else
                {
                    Item.Amount = 0;
                    Parent.Screens.Remove(amountDlg);
                    Show();
                    _isChecking = false;
                    return;
                }
                Parent.Screens.Remove(amountDlg);
                Show();
            }

            // The slot count is recomputed because the amount dialog's Show call rebuilt
            // _weightCtrl.
            int sumWeight = 0;
            var invItems = Account.Instance.Player.Inventory.GetItems();
            if (Item.IsStackable)
            {
                var prevItem = invItems.Where(f => f.Value.Id == Item.Id).FirstOrDefault();
                if (prevItem.Value == null)
                    sumWeight += 1;
            }
            else
                sumWeight += 1;

            _weightCtrl.Weight = sumWeight;
            // When WeightControl reports a ratio above 1, the purchase stops after a message and
            // every toggle is unchecked.
            if (_weightCtrl.Ratio > 1)
            {
                await Parent.ShowDialog(DbManager.FindMessage("BeyondCapacity"), DialogType.OK);
                var itemsPanel = FindControl<StackPanel>("ItemsPanel");
                foreach (ToggleButton btn in itemsPanel.Items)
                    btn.IsChecked = false;

                return;
            }

            // Items 18025 and 18026 can be bought only when not already in the inventory.
            if ((Item.Id == 18025 && Account.Instance.Player.Inventory.HasItem(18025))
                || (Item.Id == 18026 && Account.Instance.Player.Inventory.HasItem(18026)))
            {
                await Parent.ShowDialog(DbManager.FindMessage("MultPurchase"), DialogType.OK);
                Item.Amount = 0;
                Show();
                return;
            }

            if ((Item.Id == 18025 && Item.Amount > 1) || (Item.Id == 18026 && Item.Amount > 1)) //vomit and mugshot unique
            {
                await Parent.ShowDialog(DbManager.FindMessage("MultPurchase"), DialogType.OK);
                Item.Amount = 0;
                Show();
                return;
            }

            // Example: Amount 3 of an item priced 7 with no currency gives "3 <name>" and "21
            // aurum" in the confirmation text.
            string itemDesc = Item.Amount.ToString() + " " + Item.Name;

            // The total is price times amount, rounded up to a whole number for display.
            string price = Math.Ceiling((double)(Item.Data.price * Item.Amount)).ToString();
            if (!string.IsNullOrEmpty(Item.Data.currency))
                price += " " + Item.Data.currency;
            else
                price += " aurum";

            // The message template has [x] and [y] placeholders, which are replaced by the item
            // text and the price text.
            var result = await Parent.ShowDialog(DbManager.FindMessage("ConfirmPurchase").Replace("[x]", itemDesc).Replace("[y]", price), DialogType.OK_Cancel);
            if (result == DialogResult.OK)
            {
                // Hiding and removing the screen before setting DialogResult ends the modal wait
                // with OK and the filled-in Item.
                Hide();
                Parent.Screens.Remove(this);
                DialogResult = DialogResult.OK;
            }
            else
            {
                Item.Amount = 0;
                Show();
            }
        }

        /// <summary>
        /// Safe to call when the screen has no parent; the Parent check lets the dialog be reused.
        /// </summary>
        void Cancel()
        {
            Hide();
            DialogResult = DialogResult.Cancel;
            if (Parent != null) //allow dialog to be reused
                Parent.Screens.Remove(this);//assume when called was modal
        }

        public override void Show()
        {
            // LoadDialog runs before base.Show, so the new controls exist when the screen becomes
            // visible.
            LoadDialog();
            base.Show();
        }
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape behaves like Cancel, and the key is still passed to the base handler
            // afterwards.
            if (args.Key == Keys.Escape)
                Cancel();
            base.OnKeyPressed(args);
        }
    }
}
