/*
 * Lets the player pick an equippable item that has runes attached, pick one of its runes, and pay
 * to detach that rune. The constructor collects candidate items from the inventory and from worn
 * equipment. Show builds the layout through LoadDialog, which ends by filling the item panels.
 * Every check on an item button goes through ItemChecked, which treats _selectedEquip as a
 * two-stage state: the first check picks the equipment and builds temporary rune items, and later
 * checks pick or drop a rune or return to the full list. OK checks capacity and money, asks for
 * confirmation, sends the removal and updates the item's attached runes locally before closing.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Dialogs
{
    public class RemoveRuneDialog : DialogScreen
    {
        /// <summary>
        /// Candidate equipment shown in the top panel; while an equipment is selected this is
        /// replaced by a one-element list holding it, and it is rebuilt from the inventory when
        /// that equipment is unchecked again.
        /// </summary>
        public List<Item> Items { get; private set; }
        /// <summary>
        /// Temporary Item objects built from the selected equipment's AttachedRunes, numbered from
        /// 0 by a local counter, each with quantity 1 and the rune's upgrade level.
        /// </summary>
        public List<Item> Runes { get; private set; }
        Game _game;
        Player _player;
        /// <summary>
        /// Null until a rune is checked; together with _selectedEquip it decides whether OK is
        /// enabled.
        /// </summary>
        Item _selectedRune;
        Item _selectedEquip;
        WeightControl _weightCtrl;
        StackPanel _runeLabel;
        Button _backButton;
        MoneyControl _priceLabel;
        ItemDescriptorControl _itemDesc;
        SliderPanel _slider2;
        /// <summary>
        /// Re-entrancy guard: ItemChecked unchecks sibling buttons, which raises
        /// CheckedStateChanged again, and this flag makes those nested calls return at once.
        /// </summary>
        bool _isChecking;


        public RemoveRuneDialog(Game game)
        {
            _game = game;
            _player = Account.Instance.Player;
            Name = "RemoveRuneDialog";
            // Both sources use the same filter, so only equippable items with at least one
            // attached rune are listed, whether carried or worn.
            Items = _player.Inventory.GetItems(f => f.IsEquippable && f.AttachedRunes.Count > 0).Values.ToList();
            Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable && f.AttachedRunes.Count > 0));
            Runes = new List<Item>();
        }

        private void LoadDialog()
        {

            Orientation orientation = GameConfig.GuiWidth > GameConfig.GuiHeight ? Orientation.Horizontal : Orientation.Vertical;
            orientation = Orientation.Vertical;

            // The description column is 200 wide; the item panels use GuiWidth - 210 so both fit
            // side by side.
            _itemDesc = new ItemDescriptorControl(_game)
            {
                Size = new Size(200, GameConfig.GuiHeight - 110)
            };

            var panel1 = new StackPanel
            {
                Name = "ItemsPanel1",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 210,
            };

            // Starts at GuiHeight - 300 tall; FillItemsPanel halves it while the rune list is
            // shown and restores it afterwards.
            var slider1 = new SliderPanel
            {
                Name = "ItemSlider",
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = Orientation.Vertical,
                Items = { panel1 },
                Size = new Size(GameConfig.GuiWidth - 200, GameConfig.GuiHeight - 300)
            };

            var panel2 = new StackPanel
            {
                Name = "ItemsPanel2",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 210,
            };

            // Held in a field because FillItemsPanel adds and removes it from the main panel; its
            // inner panel is looked up through _slider2 itself, since the slider is outside the
            // dialog's tree while no equipment is selected.
            _slider2 = new SliderPanel
            {
                Name = "ItemSlider2",
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = Orientation.Vertical,
                Items = { panel2 },
                Size = new Size(GameConfig.GuiWidth - 200, GameConfig.GuiHeight - 300)
            };

            // Starts disabled and is named so EndableDisableOKButton can find it by name later.
            var okButton = Skin.Default.Create<Button>("square-button",
                   c =>
                   {
                       c.Text = DbManager.FindMessage("OK");
                       c.Size = new Size(110, 48);
                       c.Clicked += OK;
                       c.Name = "OKbtn";
                       c.IsEnabled = false;
                   }
                );

            _backButton = Skin.Default.Create<Button>("square-button",
                   c =>
                   {
                       c.Text = DbManager.FindMessage("Back");
                       c.Size = new Size(75, 30);
                       c.Clicked += Back;
                   });

            var titleLabel = new HeaderControl(DbManager.FindMessage("RemoveRune"));
            _weightCtrl = new WeightControl(0);
            // Shows the player's money as it was when the layout was built.
            MoneyControl moneyLabel = new MoneyControl(_game, Account.Instance.Player.Inventory.GetMoney(), Utils.Const.CurrencyType.aurum) { Width = 100 };

            // Built once and inserted into or removed from the main panel by FillItemsPanel,
            // depending on whether an equipment is selected.
            _runeLabel = Skin.Default.Create<StackPanel>("stack-panel",
                 c =>
                 {
                     c.Items.Add(Skin.Default.Create<Label>("white-label",
                     d =>
                     {
                         d.Text = DbManager.FindMessage("Runes");
                         d.Width = 200;
                     }));
                     c.Size = new Size(GameConfig.GuiWidth / 2 - 40, 24);
                 });

            // Shows the removal cost of the checked rune, or 0 when none is checked.
            _priceLabel = new MoneyControl(_game, 0, Utils.Const.CurrencyType.aurum) { HorizontalAlignment = HorizontalAlignment.Centre, Width = 200 };

            var centerPanel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            centerPanel.Items.Add(titleLabel);

            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            var mainPanel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Name = "ItemContainer" };

            mainPanel.Items.Add(Skin.Default.Create<StackPanel>("stack-panel",
                                    c =>
                                    {
                                        c.Items.Add(Skin.Default.Create<Label>("white-label",
                                                                                d =>
                                                                                {
                                                                                    d.Text = DbManager.FindMessage("Equipment");
                                                                                    d.Width = 200;
                                                                                }));
                                        c.Size = new Size(GameConfig.GuiWidth / 2 - 40, 24);
                                    }));
            mainPanel.Items.Add(slider1);
            panel.Items.Add(mainPanel);
            panel.Items.Add(_itemDesc);
            centerPanel.Items.Add(panel);

            var valuePanel = new StackPanel { Orientation = Orientation.Horizontal, Size = new Size(GameConfig.GuiWidth, 26) };
            valuePanel.Items.Add(_weightCtrl);
            valuePanel.Items.Add(moneyLabel);
            centerPanel.Items.Add(valuePanel);

            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };
            buttonPanel.Items.Add(Skin.Default.Create<Button>("square-button",
                                  c =>
                                  {
                                      c.Text = DbManager.FindMessage("Cancel");
                                      c.Size = new Size(110, 48);
                                      c.BackgroundColor = Microsoft.Xna.Framework.Color.Red;
                                      c.Clicked += (object sender, EventArgs args) => Cancel();
                                  }
                              ));
            buttonPanel.Items.Add(new Label() { Width = 100 });
            buttonPanel.Items.Add(okButton);
            centerPanel.Items.Add(buttonPanel);

            var grid = Skin.Default.Create<StackPanel>("dialog",
               c =>
               {
                   c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
               }
           );
            grid.Items.Add(centerPanel);

            // FillItemsPanel finds its panels by name through the dialog, so it runs only after
            // Content is assigned.
            Content = grid;
            FillItemsPanel();
        }

        /// <summary>
        /// Clears both selections, the description and the weight, then redraws; Items is left as
        /// it is.
        /// </summary>
        private void Back(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var itemsPanel1 = FindControl<StackPanel>("ItemsPanel1");
            _selectedEquip = null;
            _selectedRune = null;
            _itemDesc.Item1 = null;
            _weightCtrl.Weight = 0;
            FillItemsPanel();
            EndableDisableOKButton();
        }

        /// <summary>
        /// Rebuilds the buttons in both panels from the current selection state and resizes them.
        /// </summary>
        private void FillItemsPanel()
        {
            var itemsPanel1 = FindControl<StackPanel>("ItemsPanel1");
            var itemsPanel2 = _slider2.FindControl<StackPanel>("ItemsPanel2");
            var mainPanel = FindControl<StackPanel>("ItemContainer");
            var slider1 = FindControl<SliderPanel>("ItemSlider");

            itemsPanel1.Items.Clear();
            itemsPanel2.Items.Clear();

            var items = Items;
            Orientation orientation = GameConfig.GuiWidth > GameConfig.GuiHeight ? Orientation.Horizontal : Orientation.Vertical;

            // With an equipment selected, the rune label, rune slider and price are added under
            // the equipment list, and only the selected equipment is shown there.
            if (_selectedEquip != null)
            {
                mainPanel.Items.Add(_runeLabel);
                mainPanel.Items.Add(_slider2);
                mainPanel.Items.Add(_priceLabel);

                // Both sliders share the space left after 185 pixels; for example GuiHeight 600
                // gives (600 - 185) / 2 = 207 each.
                _slider2.Height = (GameConfig.GuiHeight - 165 - 20) / 2;
                slider1.Height = (GameConfig.GuiHeight - 165 - 20) / 2;

                if (_selectedEquip != null) Items = new List<Item> { _selectedEquip };
                foreach (var i in Items)
                {
                    // The button for the selected equipment starts checked so the user can see the
                    // current choice and uncheck it to go back.
                    var runeBtn = new ItemButton(i);
                    if (i == _selectedEquip) runeBtn.IsChecked = true;
                    // The lambda captures this iteration's runeBtn, so each handler passes its own
                    // button and panel to ItemChecked.
                    runeBtn.CheckedStateChanged += (object sender, EventArgs args) => ItemChecked(runeBtn, itemsPanel1);
                    itemsPanel1.Items.Add(runeBtn);
                }

                foreach (var i in Runes)
                {
                    var runeBtn = new ItemButton(i);
                    // Keeps the current rune checked when the panels are redrawn.
                    if (i == _selectedRune) runeBtn.IsChecked = true;
                    runeBtn.CheckedStateChanged += (object sender, EventArgs args) => ItemChecked(runeBtn, itemsPanel2);
                    itemsPanel2.Items.Add(runeBtn);
                }


            }
            else
            {
                items = Items;

                // Without a selected equipment, the rune widgets are detached and the equipment
                // list gets its full height back.
                mainPanel.Items.Remove(_runeLabel);
                mainPanel.Items.Remove(_slider2);
                mainPanel.Items.Remove(_priceLabel);
                slider1.Height = GameConfig.GuiHeight - 300;

                foreach (var i in items)
                {
                    var btn = new ItemButton(i);
                    if (i == _selectedEquip) btn.IsChecked = true;
                    btn.CheckedStateChanged += (object sender, EventArgs args) => ItemChecked(btn, itemsPanel1);
                    itemsPanel1.Items.Add(btn);
                }
            }
            // Buttons are taken as 50 pixels square and wrapped into rows; for example 10 items in
            // a 390-wide panel give 500 / 390 = 1.28, rounded up to 2 rows, so 100 pixels. An
            // empty list gives height 0.
            itemsPanel1.Height = (int)Math.Ceiling(((Items.Count * 50) / (float)itemsPanel1.Width)) * 50;
            itemsPanel1.InvalidateMeasure();

            // Same row calculation for the rune panel; with no equipment selected Runes keeps its
            // last contents, but the panel is detached.
            itemsPanel2.Height = (int)Math.Ceiling(((Runes.Count * 50) / (float)itemsPanel2.Width)) * 50;
            itemsPanel2.InvalidateMeasure();

        }

        /// <summary>
        /// Handles a check change on any item button, keeping a single selection within the given
        /// panel and moving between the equipment and rune stages.
        /// </summary>
        private void ItemChecked(ItemButton btn, StackPanel itemsPanel)
        {
            if (_isChecking) return;
            _isChecking = true;

            var item = btn.Tag as Item;

            // Unchecks every other button in the same panel; buttons are told apart by Name.
            foreach (ItemButton tmpBtn in itemsPanel.Items)
            {
                if (btn.Name != tmpBtn.Name)
                    if (tmpBtn.IsChecked) tmpBtn.IsChecked = false;
            }

            // First stage: the checked item becomes the equipment, its attached runes become a new
            // Runes list, and the panels are redrawn with the rune section.
            if (_selectedEquip == null)
            {
                _selectedEquip = item;

                Runes = new List<Item>();
                int tmpId = 0;
                foreach (var runeData in _selectedEquip.AttachedRunes)
                {
                    Runes.Add(new Item(_game, tmpId++, runeData.Id, 1, runeData.Upgrade));
                }

                FillItemsPanel();
            }
            else
            {
                // Checking the selected equipment again clears all selection and reloads the full
                // candidate list from the inventory.
                if (_selectedEquip.WorldId == item.WorldId)
                {
                    _selectedEquip = null;
                    _selectedRune = null;
                    _itemDesc.Item1 = null;
                    _weightCtrl.Weight = 0;

                    Items = _player.Inventory.GetItems(f => f.IsEquippable && f.AttachedRunes.Count > 0).Values.ToList();
                    Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable && f.AttachedRunes.Count > 0));
                    FillItemsPanel();
                }
                else
                {
                    // Checking the current rune again deselects it and zeroes the price and
                    // weight.
                    if (_selectedRune?.WorldId == item.WorldId)
                    {
                        _selectedRune = null;
                        _priceLabel.Amount = 0;
                        _weightCtrl.Weight = 0;
                    }
                    else
                    {
                        _selectedRune = item;
                        // Cost is sellPrice × Upgrade × 2; for example sellPrice 50 and Upgrade 3
                        // give 300. OK uses the same formula.
                        _priceLabel.Amount = _selectedRune.Data.sellPrice * _selectedRune.Upgrade * 2;
                        int sumWeightAdd = 0;

                        // A non-stackable rune always adds 1; a stackable one adds 1 only when the
                        // inventory has no item with the same Id.
                        if (_selectedRune.IsStackable)
                        {
                            Item prevItem = _player.Inventory.GetItems().Values.Where(f => f.Id == _selectedRune.Id).FirstOrDefault();
                            if (prevItem == null) sumWeightAdd += 1;
                        }
                        else
                            sumWeightAdd += 1;

                        _weightCtrl.Weight = sumWeightAdd;
                    }

                }
            }
            // The description shows the item whose button changed last, even when the change was a
            // deselection.
            _itemDesc.Item1 = item;
            _isChecking = false;
            _priceLabel.InvalidateMeasure();

            EndableDisableOKButton();
        }

        /// <summary>
        /// Shows the clicked button's Tag item in the description panel.
        /// </summary>
        private void ItemClicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            _itemDesc.Item1 = (Item)btn.Tag;
        }

        /// <summary>
        /// OK is enabled only when both an equipment and one of its runes are selected.
        /// </summary>
        private void EndableDisableOKButton()
        {
            var okBtn = FindControl<Button>("OKbtn");
            if (_selectedEquip != null && _selectedRune != null )
            {
                okBtn.IsEnabled = true;
            }
            else
            {
                okBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Async event handler: each check that fails shows a message and returns with the dialog
        /// still open.
        /// </summary>
        async void OK(object sender, EventArgs e)
        {
            var btn = sender as Button;

            int sumWeight = 0;

            var invItems = Account.Instance.Player.Inventory.GetItems();

            if (_selectedRune.IsStackable)
            {
                // The stackable check here is narrower than in ItemChecked: it needs a different
                // WorldId, the same Upgrade and CanUpgradeTier. With no match, FirstOrDefault
                // gives a default pair whose Value is null, so 1 is added.
                Item prevItem = _player.Inventory.GetItems(f => f.Id == _selectedRune.Id && f.WorldId != _selectedRune.WorldId && f.Upgrade == _selectedRune.Upgrade && f.CanUpgradeTier).FirstOrDefault().Value; ;
                if (prevItem == null) sumWeight += 1;
            }
            else sumWeight += 1;

            _weightCtrl.Weight = sumWeight;

            // A ratio above 1 means the extra weight would go past capacity.
            if (_weightCtrl.Ratio > 1)
            {
                await Parent.ShowDialog(DbManager.FindMessage("BeyondCapacity"), DialogType.OK);
                return;
            }

            if (_player.Inventory.GetMoney() < _selectedRune.Data.sellPrice * _selectedRune.Upgrade * 2)
            {
                await Parent.ShowDialog(DbManager.FindMessage("NotEnoughMoney"), DialogType.OK);
                return;
            }

            GuiSystem gs = _game.Services.GetService<GuiSystem>();
            // The confirmation text has its "[x]" replaced by the cost, and the removal goes ahead
            // only when the answer is OK.
            if (await gs.ShowDialog(DbManager.FindMessage("RemoveRuneCheck").Replace("[x]", (_selectedRune.Data.sellPrice * _selectedRune.Upgrade * 2).ToString()), DialogType.Yes_No) == DialogResult.OK)
            {
                // Finds the first attached rune with the selected rune's Id; if there is none, the
                // dialog stays open and nothing is sent.
                RuneData rune = _selectedEquip.AttachedRunes.Where(f => f.Id == _selectedRune.Id).FirstOrDefault();
                if(rune == null) return; 

                // The request is sent first, then the rune is removed from the local item and
                // equipment listeners are told of the change.
                CharacterSend.CP_REMOVE_RUNE(_selectedEquip, rune.Id);

                _selectedEquip.AttachedRunes.Remove(rune);
                _player.Inventory.OnEquipChanged();

                DialogResult = DialogResult.OK;
                // Closes by removing itself from the parent's screen list, after setting the
                // result that callers can read.
                if (Parent != null) Parent.Screens.Remove(this);
            }
        }

        /// <summary>
        /// Closes with a Cancel result; used by the Cancel button and the Escape key.
        /// </summary>
        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
        }

        /// <summary>
        /// The layout is built on every Show, before the base class displays the screen.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape cancels the dialog, and the key is still passed to the base handler
            // afterwards.
            if (args.Key == Keys.Escape) Cancel();
            base.OnKeyPressed(args);
        }
    }
}
