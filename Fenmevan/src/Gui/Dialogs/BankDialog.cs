/*
 * A modal bank screen that lets the player move items and money between their inventory and the
 * bank, in either deposit or withdraw mode. The constructor picks the mode and builds the
 * controls; each later Show rebuilds them from the current data. Clicking an item or the money
 * control sets SelectedItem and enables the action button. Offer then asks for an amount when more
 * than one unit is selected, sends the deposit or withdraw request, and updates the list, weight
 * and money display. _prohibitUbdate keeps clicks made during that exchange from changing the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Color = Microsoft.Xna.Framework.Color;
using Game = Microsoft.Xna.Framework.Game;

namespace Fenmevan.Gui.Dialogs;

public class BankDialog : DialogScreen
{
    private InventoryControl _inventoryControl;
    private WeightControl _weightControl;
    /// <summary>
    /// Set while Offer is running, so item and money clicks still toggle the button but leave
    /// SelectedItem unchanged.
    /// </summary>
    private bool _prohibitUbdate;
    private Game _game;
     public Item SelectedItem { get; internal set; }
    private bool _isDeposit;
    /// <summary>
    /// Counts bank slots used by non-money items; Offer lowers it by one when a whole non-money
    /// stack is withdrawn.
    /// </summary>
    private int _bankWeight;
    /// <summary>
    /// Withdraw mode: the bank's items as passed in. Deposit mode with no items passed: the
    /// player's inventory items, assigned after the controls are built.
    /// </summary>
    public List<Item> Items { get; private set; }
    private MoneyControl _moneyControl;
    public BankDialog(Game game, bool isWithdraw, byte bankWeight, List<Item> items)
    {
        _game = game;
        Name = "Bank";
        Items = items;
        _isDeposit = !isWithdraw;
        _bankWeight = bankWeight;
        // With no list, the player's own inventory fills Items. In this case the controls are
        // built before Items is set.
        if (items == null)
        {
            LoadDepositDialog();
            Items = Account.Instance.Player.Inventory.GetItems().Values.ToList();
        }
        else
            LoadWithDrawDialog();
    }

    private void LoadWithDrawDialog()
    {
        LoadDepositDialog();
    }
    private void LoadDepositDialog()
    {
        // Withdraw mode uses this fresh inventory (MaxWeight 100) filled from Items. Deposit mode
        // swaps it for a clone of the player's inventory, so removals here leave the real
        // inventory untouched.
        Inventory inventory = new Inventory(_game);
        inventory.MaxWeight = 100;
        
        if (_isDeposit)
        {
            inventory = Account.Instance.Player.Inventory.Clone();
        }
        else
        {
            foreach (Item item in Items)
            {
                inventory.Add(item);
            }
        }
        _inventoryControl = new InventoryControl(false, inventory)
            {
                Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight - 120),
                ShowNonTradable = !_isDeposit
            };
        _inventoryControl.Show();
        _inventoryControl.OnItemClicked += InventoryItemClicked;
        var offerbtn = Skin.Default.Create<Button>("square-button", c =>
        {
            // Deposit
            c.Text = _isDeposit ? DbManager.FindMessage("Deposit") : DbManager.FindMessage("Withdraw");
            c.Size = new Size(90, 48);
            c.Clicked += Offer;
            c.Name = "btnDeposit";
            // Stays disabled until an item or the money control is selected.
            c.IsEnabled = false;
        });
        _weightControl = new WeightControl(inventory, 0f);
        if (_isDeposit)
        {
            // In deposit mode, equipped items with WorldId above 9 are added to the weight
            // display's count.
            var equippedCount = Account.Instance.Player.Inventory.GetEquip().Where(f => f.Value.WorldId > 9).Count();
            _weightControl.Additional = equippedCount;
        }
        // Money is item id 32001. If the inventory holds none, a placeholder item is built so the
        // money control can still get an amount and currency.
        var moneyItem = inventory.GetItemById(32001);
        if (moneyItem == null)
            moneyItem = new Item(_game,0,32001,0);
        _moneyControl = new MoneyControl(_game) { Name = "MoneyControl", HorizontalAlignment = HorizontalAlignment.Right };
        _moneyControl.Construct(moneyItem.Amount, moneyItem.Data.currency);
        _moneyControl.Click += OnMoneyClicked;
        
        var pnlD2 = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Orientation = Orientation.Vertical
        };

        pnlD2.Items.Add(Skin.Default.Create<StackPanel>("stack-panel", c =>
        {

            c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
            {
                d.Text = _isDeposit ? DbManager.FindMessage("Inventory") : DbManager.FindMessage("Bank");
            }));

            c.Size = new Size(GameConfig.GuiWidth - 20, 20);
        }));
        pnlD2.Items.Add(_inventoryControl);
        pnlD2.Items.Add(_moneyControl);
        pnlD2.Items.Add(_weightControl);
        pnlD2.Items.Add(new StackPanel()
        {
            Orientation = Orientation.Horizontal,
            Items =
            {
                Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = DbManager.FindMessage("Close");
                    c.Size = new Size(90, 48);
                    c.BackgroundColor = Color.Red;
                    c.Clicked += (sender, args) => Cancel();
                }),
                new Label(){Width = 100},
                offerbtn
              
                
            }
        });
        Content = Skin.Default.Create<StackPanel>("dialog", c =>
        {
            c.Items.Add(pnlD2);
            c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
        });
    }

    private void OnMoneyClicked(object sender, EventArgs e)
    {
            // Picking money clears any item selection. The selection only applies when the
            // inventory holds a nonzero money amount.
            _inventoryControl.DeselectAll();
            var item = _inventoryControl.Inventory.GetItemById(32001);
            if (item == null || item.Amount == 0)
                return;
            var btn = FindControl<Button>("btnDeposit");
            btn.IsEnabled = true;
            if (_prohibitUbdate)
                return;

            // btn.IsEnabled was set true just above, so this always takes the else branch and
            // selects the money item.
            if (!btn.IsEnabled)
                SelectedItem = null;
            else
                SelectedItem = item;
            if (item != null)
                _moneyControl.BorderThickness = 1;
    }

    private void InventoryItemClicked(object? sender, ItemClickedEventArgs e)
    {
        var btn = FindControl<Button>("btnDeposit");
        // Selecting enables the action button and deselecting disables it. Either way the money
        // highlight is cleared.
        btn.IsEnabled = e.IsSelected;
        _moneyControl.BorderThickness = 0;
        if (_prohibitUbdate)
            return;

        if (!btn.IsEnabled)
            SelectedItem = null;
        else
            SelectedItem = e.Item;
    }

    private void ItemClicked(object? sender, EventArgs e)
    {
        var elem = (Button) sender;
        // Forwards a click on an item button, whose Tag holds the item, as a deselection. This
        // disables the action button and clears SelectedItem.
        InventoryItemClicked(null, new ItemClickedEventArgs((Item) elem.Tag, false));
    }

    public void RemoveItem(Item item)
    {
        // Every child of the "ItemsPanel" panel is cast to Button with an Item in its Tag; any
        // other child would make the cast throw.
        var pnlD2 = FindControl<StackPanel>("ItemsPanel");
        var isFound = false;
        foreach (Button bth in pnlD2.Items.ToList())
        {
            var itm = (Item) bth.Tag;
            // Matching is by WorldId, so every button for that world item is removed.
            if (itm.WorldId == item.WorldId)
            {
                pnlD2.Items.Remove(bth);
                isFound = true;
            }
        }
        
        if (isFound)
        {
            _inventoryControl.Inventory.Add(item);
            // Assigns the property to itself so its setter runs again with the updated inventory.
            _inventoryControl.Inventory = _inventoryControl.Inventory;
            pnlD2.IsLayoutRequired = true;
            _inventoryControl.SetItem(null);
        }

        // Items is rebuilt from the buttons that remain, so it mirrors the panel after the
        // removal.
        var lst = new List<Item>();
        foreach (Button bth in pnlD2.Items)
            lst.Add((Item)bth.Tag);
        
        Items = lst;
    }
    private async void Offer(object sender, EventArgs e)
    {
            if (SelectedItem == null)
                return;
            // Freezes SelectedItem so clicks made while the amount dialog is open cannot replace
            // it.
            _prohibitUbdate = true;
            // Saved so the full amount can be restored if the amount dialog is cancelled.
            var amount = SelectedItem.Amount;
            if (SelectedItem.Amount > 1)
            {
                var amountDlg = new ItemAmountDialog(SelectedItem, _game, false);
                Parent.ActiveScreen.Hide();
                Parent.Screens.Add(amountDlg);
                var result = await amountDlg.ShowDialog();
                if (result == DialogResult.OK)
                    SelectedItem = amountDlg.Item;
                else
                    SelectedItem.Amount = 0;

                // Show rebuilds the whole dialog, which replaces _inventoryControl, _weightControl
                // and _moneyControl.
                Show();
            }
            if (SelectedItem.Amount > 0)
            {
                if (_isDeposit)
                    CharacterSend.CP_DEPOSIT_ITEM(SelectedItem);
                else
                    CharacterSend.CP_WITHDRAW_ITEM(SelectedItem);

                if (!_isDeposit)
                {
                    // Look for a stackable item of the same kind in the inventory
                    // If not found - then check item weight
                    var prevItem = Account.Instance.Player.Inventory.GetItems()
                        .Where(f => f.Value.IsStackable && f.Value.Id == SelectedItem.Id).FirstOrDefault();
                    // No stackable match in the inventory means the item needs a new slot. Once
                    // the inventory's current weight is 50 or more, the rest of the update is
                    // skipped.
                    if (prevItem.Value == null)
                    {
                        var nowWeight = Account.Instance.Player.Inventory.GetNowWeight();
                        if (nowWeight >= 50)
                        {
                            _prohibitUbdate = false;
                            return;
                        }
                    }
                    // First throws if no bank item has this WorldId. A full withdrawal removes the
                    // entry; for example, withdrawing 5 of a 5-stack removes it, while withdrawing
                    // 3 leaves it.
                    var updatedItem = Items.Where(f => f.WorldId == SelectedItem.WorldId).First();
                    if (SelectedItem.Amount == updatedItem.Amount)
                    {
                        Items.Remove(updatedItem);
                        if (!SelectedItem.IsMoney)
                            _bankWeight--;
                    }
                }
                var removed = _inventoryControl.RemoveItem(SelectedItem);

                if (removed && !SelectedItem.IsMoney)
                    _weightControl.CalculateRatio();
                
                if (SelectedItem.IsMoney)
                    _moneyControl.Construct(_moneyControl.Amount - SelectedItem.Amount, SelectedItem.Data.currency);
            }
            else
            {
                // Cancelled amount dialog: restores the original amount and rebuilds the controls
                // in the current mode.
                SelectedItem.Amount = amount;
                if (_isDeposit)
                    LoadDepositDialog();
                else
                    LoadWithDrawDialog();
                
            }
            
            _prohibitUbdate = false;
            SelectedItem = null;
    }
    
    private void Cancel()
    {
        // Sets the result and removes this screen from its parent's screen list when it has one.
        // Abort does the same with DialogResult.Abort.
        DialogResult = DialogResult.Cancel;
        if (Parent != null)
            Parent.Screens.Remove(this);
    }
    /// <summary>
    ///     To be called when you want to close the dialog screen programmaticaly.
    /// </summary>
    public void Abort()
    {
        DialogResult = DialogResult.Abort;
        if (Parent != null)
            Parent.Screens.Remove(this);
    }
    public override void Show()
    {
        // Rebuild dialog
        if (_isDeposit)
            LoadDepositDialog();
        else
            LoadWithDrawDialog();
        
        base.Show();
    }

    public override void OnKeyPressed(KeyboardEventArgs args)
    {
        // Escape closes the dialog as a cancel, and the key is still passed to the base handler.
        if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
            Cancel();
        
        base.OnKeyPressed(args);
    }
}
