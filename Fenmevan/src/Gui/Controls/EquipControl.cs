/*
 * Builds and drives the equipment panel: a description box, a three-by-three grid of slot buttons
 * filled from the player's equipment, and an Unequip button. Checking a slot through SlotChecked
 * or SetInventoryItem unchecks the other slots, shows that slot's item and raises OnItemClicked.
 * EquipItem and Unequip then act on whichever slot is checked. Before sending an equip or unequip
 * request they apply the PkPoints, shield, quiver and secondary-slot rules. LoadControls rebuilds
 * every child from scratch, so Show refreshes the grid from current equipment but drops any
 * selection.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class EquipControl : StackPanel
    {
        /// <summary>
        /// Raised with the described item, or null when the slot was unchecked, each time
        /// SlotChecked or SetInventoryItem changes the selection.
        /// </summary>
        public event EventHandler<Item> OnItemClicked;
        private Player _player;
        private ItemDescriptorControl _itemDesc;
        private Microsoft.Xna.Framework.Game _game;
        private UniformGrid _equipcanvas;
        /// <summary>
        /// Reentrancy guard for SlotChecked: while it unchecks the other buttons, any nested call
        /// returns false and does nothing.
        /// </summary>
        private bool _isChecking = false;

        public EquipControl(Microsoft.Xna.Framework.Game game)
        {
            _game = game;
            // The player is read once here and is what LoadControls uses to fill the slots.
            _player = Account.Instance.Player;
            LoadControls();
        }

        /// <summary>
        /// Clears and rebuilds every child, so calling it again replaces the grid and description
        /// with fresh controls and no checked slot.
        /// </summary>
        public void LoadControls()
        {
            Items.Clear();
            Size = new Size(GameConfig.GuiWidth, 160);
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment= VerticalAlignment.Top;
            Offset = new Microsoft.Xna.Framework.Vector2(0, -4);
            _itemDesc = new ItemDescriptorControl(_game)
            {
                Size = new Size(140, 160),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(4)
            };
            _equipcanvas = new UniformGrid
            {
                Name = "EquipCanvas",
                Columns = 3,
                Rows = 3,
                Size = new Size(150, 150)
            };
            // The grid fills row by row: Accessory, Helmet, Necklace / Weapon, Armor, Secondary /
            // Ring1, Boots, Ring2. Each button's Name is the slot's enum text, which Unequip,
            // EquipItem and SetInventoryItem parse or compare to map a button back to its slot.
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Accessory.ToString(), GetEquipedItem(EquipSlot.Accessory), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Helmet.ToString(), GetEquipedItem(EquipSlot.Helmet), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Necklace.ToString(), GetEquipedItem(EquipSlot.Necklace), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Weapon.ToString(), GetEquipedItem(EquipSlot.Weapon), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Armor.ToString(), GetEquipedItem(EquipSlot.Armor), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Secondary.ToString(), GetEquipedItem(EquipSlot.Secondary), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Ring1.ToString(), GetEquipedItem(EquipSlot.Ring1), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Boots.ToString(), GetEquipedItem(EquipSlot.Boots), SlotChecked));
            _equipcanvas.Items.Add(new ItemButton(EquipSlot.Ring2.ToString(), GetEquipedItem(EquipSlot.Ring2), SlotChecked));
            // Hidden at creation; ButtonPanelVisibility decides when it shows.
            var unequip = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Name = "Unequip";
                c.Text = DbManager.FindMessage("Unequip");
                c.IsVisible = false;
                c.Size = new Size(90, 40);
                c.HorizontalAlignment = HorizontalAlignment.Right;
            });
            unequip.Clicked += Unequip;
            var mainpanel = Skin.Create<StackPanel>("stack-panel", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, 160);
                c.Orientation = Orientation.Horizontal;
                c.HorizontalAlignment = HorizontalAlignment.Left;
            });
            mainpanel.Items.Add(_itemDesc);
            mainpanel.Items.Add(_equipcanvas);
            // Spacer width: 140 (description) + 150 (grid) + 90 (Unequip) = 380, so the rest of
            // GuiWidth sits between the grid and the button, pushing Unequip toward the right
            // edge.
            mainpanel.Items.Add(new Label() { Width = GameConfig.GuiWidth - 380 }); //Spacing
            mainpanel.Items.Add(unequip);
            Items.Add(mainpanel);
        }

        /// <summary>
        /// Sends an unequip request for the checked slot when PkPoints is zero or more; with
        /// negative PkPoints nothing is sent and the CannotUnequip message is shown instead.
        /// </summary>
        private async void Unequip(object sender, EventArgs e)
        {
            if (Account.Instance.Player.Settings.PkPoints >= 0)
            {
                foreach (ToggleButton guiBtn in _equipcanvas.Items)
                    if (guiBtn.IsChecked)
                    {
                        Enum.TryParse<EquipSlot>(guiBtn.Name, out var equipSlot);
                        // A button whose name parses to EquipSlot.Null sends nothing.
                        if (equipSlot != EquipSlot.Null) CharacterSend.CP_UNEQUIP_ITEM(equipSlot);
                    }
            } else
            {
                var gs = _game.Services.GetService<GuiSystem>();
                var dialog = await gs.ShowDialog(DbManager.FindMessage("CannotUnequip"), DialogType.OK);
            }
        }

        /// <summary>
        /// Equips item into the checked slot; consumables skip the slot logic and are used at once.
        /// It refuses with a message when PkPoints is negative and the slot is occupied, or when
        /// the shield or quiver rules below fail. Otherwise it sends only if the checked slot can
        /// take the item.
        /// </summary>
        public async void EquipItem(Item item)
        {
            if (item.Category == InventoryCategory.Consumable)
            {
                item.Consume();
                return;
            }
            var eitems = _equipcanvas.Items.ToArray();
            for (var i = 0; i < eitems.Length; i++)
            {
                var guiBtn = (ToggleButton)eitems[i];
                if (guiBtn.IsChecked)
                {
                    Enum.TryParse<EquipSlot>(guiBtn.Name, out var equipSlot);
                    // A slot counts as occupied when its item's className is not "Empty", matching
                    // the negative-PkPoints rule in Unequip.
                    if (_player.Settings.PkPoints < 0 && _player.Inventory.GetEquip()[equipSlot].Data.className != "Empty")
                    {
                        var gs = _game.Services.GetService<GuiSystem>();
                        var dialog = await gs.ShowDialog(DbManager.FindMessage("CannotUnequip"), DialogType.OK);
                        return;
                    }
                    var weapon = Account.Instance.Player.Inventory.GetEquip()[EquipSlot.Weapon];
                    var secondary = Account.Instance.Player.Inventory.GetEquip()[EquipSlot.Secondary];
                    // A shield is allowed beside a Sword, or beside a Wand, Crossbow or Axe only
                    // if the player has ability 10061; any other weapon type is rejected.
                    if (item.Data.equipType1 == EquipType.Shield.ToString())
                    {
                        if (weapon.Data.equipType1 == EquipType.Sword.ToString()) { /*CONTINUE*/ }
                        else if ((weapon.Data.equipType1 == EquipType.Wand.ToString()
                            || weapon.Data.equipType1 == EquipType.Crossbow.ToString()
                            || weapon.Data.equipType1 == EquipType.Axe.ToString())
                            && Account.Instance.Player.Abilities.Has(10061)) { /*CONTINUE*/ }
                        else
                        {
                            var gs = _game.Services.GetService<GuiSystem>();
                            var dialog = await gs.ShowDialog(DbManager.FindMessage("CannotEquipIncompatible"), DialogType.OK);
                            return;
                        }
                    }
                    else if (secondary.Data.equipType1 == EquipType.Quiver.ToString()
                        && weapon.Data.equipType1 != EquipType.None.ToString()
                        && weapon.Data.equipType1 != EquipType.Bow.ToString()
                        && weapon.Data.equipType1 != EquipType.Crossbow.ToString())
                    {
                        var gs = _game.Services.GetService<GuiSystem>();
                        var dialog = await gs.ShowDialog(DbManager.FindMessage("CannotEquipIncompatible"), DialogType.OK);
                        return;
                    }
                    // Three slot matches are accepted: the item's own slot, a Ring1 item into
                    // Ring2, or Secondary when the weapon is a Sword with rune 10029 or Gloves are
                    // paired with Gloves. Since && binds tighter than ||, the Secondary test reads
                    // (Sword and rune) or (Gloves weapon and Gloves item). Any other checked slot
                    // sends nothing.
                    if (equipSlot == item.GetEquipSlot(item.Category))
                    {
                        SendEquip(item, equipSlot);
                        continue;
                    }
                    else if (equipSlot == EquipSlot.Ring2 && item.GetEquipSlot(item.Category) == EquipSlot.Ring1)
                    {
                        SendEquip(item, equipSlot);
                        continue;
                    }
                    else if (equipSlot == EquipSlot.Secondary)
                    {
                        if (weapon.EquipType == EquipType.Sword
                            && weapon.HasRune(10029) || weapon.EquipType == EquipType.Gloves
                            && item.EquipType == EquipType.Gloves) SendEquip(item, equipSlot);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// When DoesMeetsRequirements returns above zero the player is warned and can still send
        /// with OK; Cancel sends nothing. Otherwise the request goes out directly.
        /// </summary>
        private async void SendEquip(Item item, EquipSlot equipSlot)
        {
            if(Account.Instance.Player.Inventory.DoesMeetsRequirements(item, _player) > 0)
            {
                var gs = _game.Services.GetService<GuiSystem>();
                var dialog = await gs.ShowDialog(DbManager.FindMessage("RequiredStats"), DialogType.OK_Cancel);
                if (dialog == DialogResult.OK)
                    CharacterSend.CP_EQUIP_ITEM(item, equipSlot);
                return;
            }
            CharacterSend.CP_EQUIP_ITEM(item, equipSlot);
        }

        /// <summary>
        /// Callback handed to each ItemButton. It shows the toggled button's item, or nothing if it
        /// was unchecked, and unchecks every other slot. It then updates the Unequip button and
        /// raises OnItemClicked, returning true only when it did this work.
        /// </summary>
        private bool SlotChecked(ToggleButton btn)
        {
            if (_isChecking) return false;
            _isChecking = true;
            if (btn.IsChecked) _itemDesc.Item1 = (Item)btn.Tag;
            else _itemDesc.Item1 = null;
            foreach (ToggleButton guibtn in _equipcanvas.Items)
                if (guibtn != btn) guibtn.IsChecked = false;
            // This also rewrites _itemDesc.Item1 from the checked slot, so the event below reports
            // that value.
            ButtonPanelVisibility();
            OnItemClicked(this, _itemDesc.Item1);
            _isChecking = false;
            return true;
        }

        /// <summary>
        /// Chooses which slot to select for an inventory item. Null is ignored, items without
        /// equipType1 clear the selection, and items whose slot resolves to Null only refresh the
        /// button. Otherwise it selects the item's own slot, except that an already checked
        /// Secondary or Ring2 slot is kept when it can take the item.
        /// </summary>
        public void SetInventoryItem(Item item)
        {
            if (item == null) return;
            if (!string.IsNullOrEmpty(item.Data.equipType1))
            {
                var equipSlot = item.GetEquipSlot(item.Data.category);
                if (equipSlot == EquipSlot.Null)
                {
                    ButtonPanelVisibility();
                    return;
                }
                ToggleButton toggled = null;
                foreach (ToggleButton cbtn in _equipcanvas.Items)
                {
                    if (cbtn.IsChecked) toggled = cbtn;
                }
                // Nothing checked: uncheck all and pick the item's own slot by name.
                if (toggled == null)
                {
                    foreach (ToggleButton obtn in _equipcanvas.Items)
                    {
                        obtn.IsChecked = false;
                        if (obtn.Name == equipSlot.ToString()) toggled = obtn;
                    }
                }
                else
                {
                    // Secondary stays selected only when the item's type matches the weapon's and
                    // the pairing is allowed. For example, a Sword item beside a Sword weapon
                    // without rune 10029 drops back to the Sword's own slot.
                    if (toggled.Name == EquipSlot.Secondary.ToString())
                    {
                        var weapon = Account.Instance.Player.Inventory.GetEquip()[EquipSlot.Weapon];
                        if (weapon.EquipType == item.EquipType)
                        {
                            if (weapon.EquipType == EquipType.Sword && !weapon.HasRune(10029)
                                || weapon.EquipType == EquipType.Gloves && item.EquipType != EquipType.Gloves)
                            {
                                toggled.IsChecked = false;
                                // With the checked slot cleared, the second call takes the
                                // nothing-checked branch, so the recursion goes one level deep.
                                SetInventoryItem(item); //Recursion
                                return;
                            }
                        }
                        else
                        {
                            toggled.IsChecked = false;
                            SetInventoryItem(item); //Recursion
                            return;
                        }
                    }
                    else
                    {
                        // A Ring1 item while Ring2 is checked keeps that selection and leaves the
                        // description and button as they were.
                        if (toggled.Name == EquipSlot.Ring2.ToString() && equipSlot == EquipSlot.Ring1) return;
                        foreach (ToggleButton cbtn in _equipcanvas.Items)
                        {
                            cbtn.IsChecked = false;
                            if (cbtn.Name == equipSlot.ToString()) toggled = cbtn;
                        }
                    }
                }
                // The description shows what is currently in the chosen slot (the button's Tag),
                // not the inventory item passed in.
                toggled.IsChecked = true;
                _itemDesc.Item1 = (Item)toggled.Tag;
                OnItemClicked(this, _itemDesc.Item1);
            }
            else
            {
                foreach (ToggleButton cbtn in _equipcanvas.Items)
                    cbtn.IsChecked = false;
                _itemDesc.Item1 = null;
            }
            ButtonPanelVisibility();
        }

        /// <summary>
        /// Derives the Unequip button's visibility and the description from the checked slot, so it
        /// must run after any change of checked state; with nothing checked both are cleared.
        /// </summary>
        private void ButtonPanelVisibility()
        {
            ToggleButton checkedToggle = null;
            foreach (ToggleButton cbtn in _equipcanvas.Items)
            {
                if (cbtn.IsChecked) checkedToggle = cbtn;
            }
            var unequip = FindControl<Button>("Unequip");
            unequip.IsVisible = false;
            if (checkedToggle == null)
            {
                unequip.IsVisible = false;
                _itemDesc.Item1 = null;
                return;
            }
            var item = (Item)checkedToggle.Tag;
            // Unequip appears only for a checked item whose equipType1 is neither None nor
            // HandMagic.
            if (item.Data.equipType1 != EquipType.None.ToString() && item.Data.equipType1 != EquipType.HandMagic.ToString()) unequip.IsVisible = true;
            _itemDesc.Item1 = (Item)checkedToggle.Tag;
        }

        /// <summary>
        /// The rebuilt grid has no checked slot, so the call after it hides Unequip and clears the
        /// description.
        /// </summary>
        public void Show()
        {
            LoadControls();
            ButtonPanelVisibility();
        }

        /// <summary>
        /// The result is passed to that slot's ItemButton when the grid is built.
        /// </summary>
        private Item GetEquipedItem(EquipSlot slot)
        {
            return _player.Inventory.GetItem(slot);
        }
    }
}
