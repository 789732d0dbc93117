/*
 * Lets the player choose which items of a loot to take. Show builds the controls from the stored
 * Loot each time, with every item checked and selected. A WeightControl gets the number of
 * selected items that would need a new inventory slot. Toggling an item button updates the detail
 * panel, rebuilds SelectedItems from the checked buttons and recounts that number. OK, from the
 * Take button, Space or Enter, gives DialogResult.OK only when something is selected and the
 * control's Ratio is at most 1. Otherwise the result is Cancel, preceded by a capacity message
 * when the ratio was over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    public class LootDialog : DialogScreen
    {
        private ItemDescriptorControl _itemDesc;
        private WeightControl _weightCtrl;
        private Loot _loot;
        private Game _game;
        /// <summary>
        /// Set while ItemClicked changes a button's IsChecked, so a CheckedStateChanged raised by
        /// that change returns at once instead of toggling again.
        /// </summary>
        private bool _preventCheck;


        /// <summary>
        /// Items whose buttons are checked, in button order; reset to all loot items each time the
        /// dialog is built.
        /// </summary>
        public List<Item> SelectedItems { get; private set; }

        /// <summary>
        /// Only stores its inputs; the controls are built later, in Show.
        /// </summary>
        public LootDialog(Loot loot, Game game)
        {
            _loot = loot;
            _game = game;
        }

        private void LoadDialog(Loot loot)
        {
            // Example: with GuiWidth 1280, width is 480, and 480 / 58 gives 8 buttons per row; 20
            // items then need ceil(20 / 8) = 3 rows and a canvas 174 high.
            int width = 3*GameConfig.GuiWidth/8;
            int maxHeight = Math.Min(GameConfig.GuiHeight - 100, 360);

            SelectedItems = new List<Item>();

            var itemsCanvas = new StackPanel(){Name = "LootCanvas", Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top, Width = width};
            int itemSize = 58;
            // The integer division runs before Math.Floor, so Floor does not change the result.
            int width2 = (int)Math.Floor((double)(width / itemSize));
            itemsCanvas.Height = (int)Math.Ceiling((double)loot.Items.Length / width2) * itemSize;

            var scrollPanel = new SliderPanel {Orientation = Orientation.Vertical};
            scrollPanel.Items.Add(itemsCanvas);
            scrollPanel.VerticalAlignment = VerticalAlignment.Top;
            // The visible height is the canvas plus 10, capped at maxHeight - 225; with maxHeight
            // 360 the cap is 135, so the 174-high canvas above scrolls.
            scrollPanel.Size = new Size(width, Math.Min(maxHeight - 225, itemsCanvas.Height + 10));

            _itemDesc = new ItemDescriptorControl(_game);
            _itemDesc.Size = new Size(width - 10, 140);

            foreach (var itm in loot.Items)
            {
                var btn = new ItemButton(itm);
                // Every item starts checked and in SelectedItems, so by default the whole loot is
                // taken.
                btn.IsChecked = true;
                btn.CheckedStateChanged += ItemClicked;
                itemsCanvas.Items.Add(btn);
                SelectedItems.Add(itm);

            }

            // Counts the new inventory slots the selection needs: each non-stackable item counts,
            // and a stackable item counts only when no inventory entry has the same Id. With no
            // match, FirstOrDefault yields a pair whose Value is null, which is what the test
            // detects. RecalculatedLoot repeats this count after each toggle, so both must change
            // together.
            int index = 0;
            var items = Account.Instance.Player.Inventory.GetItems();
            foreach (var lootItem in SelectedItems)
            {
                if (lootItem.IsStackable)
                {
                    if (items.Where(f => f.Value.Id == lootItem.Id).FirstOrDefault().Value == null)
                        index++;
                }
                else
                    index++;
            }

            _weightCtrl = new WeightControl(index) {Size = new Size(250, 20)};
            var lblLootText = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("LootItems");
                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
            });

            var itemPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Top,

            };
            itemPanel.Items.Add(lblLootText);
            itemPanel.Items.Add(scrollPanel);
            itemPanel.Items.Add(_itemDesc);
            itemPanel.Items.Add(_weightCtrl);
            itemPanel.Items.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Cancel");
                        c.BackgroundColor = Color.Red;
                        c.Size = new Size(80, 48);
                        c.Tag = loot.Handle;
                        c.HorizontalAlignment = HorizontalAlignment.Left;
                        c.Clicked += (sender, args) => Cancel();
                    }),
                    new Label {Width = 100},
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Take");

                        // Evaluated once when the button is built; with every item selected at the
                        // start, it is yellow only for an empty loot.
                        c.BackgroundColor = SelectedItems.Count > 0 ? Color.Green : Color.Yellow;
                        c.Size = new Size(80, 48);
                        c.Tag = loot.Handle;
                        c.HorizontalAlignment = HorizontalAlignment.Right;
                        c.Clicked += (sender, args) => OK();
                    })
                }
            });

            var content = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });

            content.Items.Add(itemPanel);

            Content = content;
        }

        /// <summary>
        /// A click on the item already shown in the detail panel unchecks it and clears the panel;
        /// a click on any other item checks it and shows it there. A checked item therefore needs a
        /// second click to be deselected. Each button's Tag must hold its Item for these casts.
        /// </summary>
        private void ItemClicked(object sender, EventArgs e)
        {
            if (_preventCheck)
                return;
            _preventCheck = true;

            var toggleButton = (ToggleButton) sender;
            if (_itemDesc.Item1 == (Item) toggleButton.Tag)
            {
                toggleButton.IsChecked = false;
                RecalculatedLoot(toggleButton);
                _itemDesc.Item1 = null;
            }
            else
            {
                toggleButton.IsChecked = true;
                RecalculatedLoot(toggleButton);
                _itemDesc.Item1 = (Item)toggleButton.Tag;
            }
            _preventCheck = false;
        }

        private void RecalculatedLoot(ToggleButton toggleButton)
        {
            // Rebuilds the list from scratch off the canvas named in LoadDialog, so its order
            // follows button order and no per-toggle bookkeeping is needed.
            SelectedItems.Clear();
            var canvas = FindControl<StackPanel>("LootCanvas");
            foreach (ToggleButton control in canvas.Items)
            {
                if ((bool)control.IsChecked)
                    SelectedItems.Add((Item)control.Tag);
            }
            int index = 0;
            var items = Account.Instance.Player.Inventory.GetItems();
            foreach (var lootItem in SelectedItems)
            {
                if (lootItem.IsStackable)
                {
                    if (items.Where(f => f.Value.Id == lootItem.Id).FirstOrDefault().Value == null)
                        index++;
                }
                else
                    index++;
            }
            // Weight gets the same slot count that LoadDialog passes to the WeightControl
            // constructor.
            _weightCtrl.Weight = index;
        }

        /// <summary>
        /// Only hides the dialog; unlike OK, it leaves the dialog in Parent's screen list.
        /// </summary>
        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        /// <summary>
        /// There are three outcomes. A non-empty selection with Ratio at most 1 gives OK. A
        /// non-empty selection over 1 shows the LootCapacity message, waits for it, then gives
        /// Cancel. An empty selection gives Cancel directly. Every outcome hides the dialog and
        /// removes it from Parent when there is one.
        /// </summary>
        private async void OK()
        {
            if (SelectedItems.Count > 0 && _weightCtrl.Ratio <= 1f)
            {
                DialogResult = DialogResult.OK;
                Hide();
                if (Parent != null)
                    Parent.Screens.Remove(this);
                return;
            }

            if (SelectedItems.Count > 0 && _weightCtrl.Ratio > 1f)
                await Parent.ShowDialog(DbManager.FindMessage("LootCapacity"), DialogType.OK);
            DialogResult = DialogResult.Cancel;
            Hide();
            if (Parent != null)
                Parent.Screens.Remove(this);

        }

        /// <summary>
        /// Rebuilding here resets the selection to all items and clears the detail panel each time
        /// the dialog is shown.
        /// </summary>
        public override void Show()
        {
            LoadDialog(_loot);
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            if (args.Key == Keys.Space || args.Key == Keys.Enter)
                OK();
            else if (args.Key == Keys.Escape)
                Cancel();
            // Base handling runs after every key, including the ones handled above.
            base.OnKeyPressed(args);
        }
    }
}
