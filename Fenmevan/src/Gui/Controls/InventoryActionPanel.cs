/*
 * Shows Equip and Destroy buttons for the selected inventory item and raises OnItemEquip or
 * OnItemDestroy with it when they are clicked. SetInventoryItem has to run first, since it stores
 * the item and decides which buttons appear and whether Equip reads Equip or Use.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Gui.Controls
{
    public class InventoryActionPanel : StackPanel
    {
        public event EventHandler<Item> OnItemEquip;
        public event EventHandler<Item> OnItemDestroy;
        private Item _item;
        private Microsoft.Xna.Framework.Game _game;

        public InventoryActionPanel(Microsoft.Xna.Framework.Game game)
        {
            _game = game;
            Orientation = Orientation.Vertical;
            VerticalAlignment = VerticalAlignment.Top;
            Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Name = "Equip";
                c.Text = DbManager.FindMessage("Equip");
                c.IsVisible = false;
                c.Clicked += Equip;
                c.Size = new Size(90, 40);
                Margin = new Thickness(0, 4);
            }));
            Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Name = "Destroy";
                c.Text = DbManager.FindMessage("Destroy");
                c.IsVisible = false;
                c.BackgroundColor = Color.Red;
                c.Clicked += Destroy;
                c.Size = new Size(90, 40);
                Margin = new Thickness(0, 4);
            }));
        }

        /// <summary>
        /// Both buttons start hidden, and null, Quest and Collection items keep them hidden. Any
        /// other item can be destroyed. Equip reads Equip for items with a slot and Use for
        /// consumables, and stays hidden otherwise. Item 18034 never shows it.
        /// </summary>
        public void SetInventoryItem(Item item)
        {
            var Equip = FindControl<Button>("Equip");
            var Destroy = FindControl<Button>("Destroy");
            Equip.IsVisible = false;
            Destroy.IsVisible = false;
            if (item == null || item.Category == InventoryCategory.Quest
                || item.Category == InventoryCategory.Collection)
            {
                Equip.IsVisible = false;
                Destroy.IsVisible = false;
            }
            else
            {
                Destroy.IsVisible = true;
                Equip.IsVisible = true;
                if (item.GetEquipSlot(item.Category) != EquipSlot.Null) Equip.Text = DbManager.FindMessage("Equip");
                else
                {
                    if (item.Category == InventoryCategory.Consumable) Equip.Text = DbManager.FindMessage("Use");
                    else Equip.IsVisible = false;
                }
                if (item.Id == 18034) Equip.IsVisible = false;
            }
            _item = item;
        }

        /// <summary>
        /// Raises OnItemEquip only when the stored item reports CanEquip; otherwise the click does
        /// nothing.
        /// </summary>
        private void Equip(object sender, EventArgs e)
        {
            if(_item.CanEquip())
                OnItemEquip(this, _item);
        }

        /// <summary>
        /// Passes on the item stored by the last SetInventoryItem call.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            OnItemDestroy(this, _item);
        }
    }
}
