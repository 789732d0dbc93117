/*
 * Shows a boss's name, difficulty, experience, HP, a grid of item buttons, an item description
 * area and its abilities. The constructor turns the difficulty byte into a name, LoadPacket fills
 * experience, HP, abilities and items from a server packet, and Show builds the layout from those
 * fields. LoadPacket has to run before Show, because LoadDialog reads _items.Length. Clicking an
 * item unchecks every item button and shows that item in the description control. OK and Escape
 * both hide the dialog, remove it from its parent and show ReturnScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenmevan.Gui.Dialogs
{
    internal class BossInfoDialog : DialogScreen
    {
        int _exp;
        int _hp;

        List<Ability> _abilities;
        Item[] _items;
        Monster _monster;
        String _difficulty;

        ItemDescriptorControl _itemDesc;
        Game _game;

        public BossInfoDialog(Monster monster, byte difficulty, Game game)
        {
            Name = "BossInfoDialog";
            _game = game;
            _monster = monster;
            _abilities = new List<Ability>();

            // The byte indexes this array directly: 0 gives "Normal" and 3 gives "Ultimate", while
            // 4 or more throws IndexOutOfRangeException.
            string[] difficaluties = { "Normal", "Hard", "Extreme", "Ultimate" };
            _difficulty = difficaluties[difficulty];
        }

        /// <summary>
        /// The read order must match the packet layout: int experience, int HP, a byte ability
        /// count with a short id and a byte rank for each, then a byte item count with a short id
        /// for each. Abilities are appended to the existing list, so a second call adds to them,
        /// while items are replaced.
        /// </summary>
        public void LoadPacket(Packet packet)
        {
            _exp = (int)packet.GetInt();
            _hp = (int)packet.GetInt();

            byte abilityCount = packet.GetByte();
            for (int i = 0; i < abilityCount; i++)
            {
                Int16 id = packet.GetShort();
                byte rank = packet.GetByte();

                Ability a = new Ability(_game, id, rank);                
                _abilities.Add(a);
            }

            byte itemCount = packet.GetByte();
            Item[] items = new Item[itemCount];
            for (int i = 0; i < itemCount; i++)
            {
                Int16 itemId = (Int16)packet.GetShort();
                ItemData itemData = DbManager.FindItem(itemId);

                items[i] = new Item(_game, 0, itemId, 1, 0, null);
            }
            _items = items;
        }

        private void LoadDialog()
        {
            // Buttons per row is (GuiWidth - 160) / 40 by integer division. For example, GuiWidth
            // 800 gives 16 per row, so 20 items need ceil(20/16) = 2 rows, making the panel 80
            // pixels high. With no items the height is 0.
            double numLines = Math.Ceiling((double)_items.Length / (double)((GameConfig.GuiWidth - 160) / 40));
            var itemPanel = new StackPanel()
            {
                Name = "ItemsPanel",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 160,
                Height = (int)numLines * 40
            };

            foreach (Item item in _items)
            {
                var button = Skin.Default.Create<ToggleButton>("toggle-button", c =>
                {
                    c.Name = item.WorldId.ToString();
                    c.Size = new Size(40, 40);
                    // Tag holds a new Item built from this one, which ItemSelected reads back to
                    // show its description.
                    c.Tag = new Item(item, item.Amount, item.IsTradable);                    
                    c.Clicked += ItemSelected;
                    // The count is shown only when it is above 1.
                    c.Text = item.Amount > 1 ? item.Amount.ToString() : "";
                    c.Image = item.GetImage();
                    c.Font = GameConfig.Fonts["smallFont"];
                    c.TextOffset = new Vector2(-15, 15);
                    c.VerticalAlignment = VerticalAlignment.Top;
                    c.TextClipping = false;
                });
                itemPanel.Items.Add(button);
            }

            // The description and the abilities controls share the space left after 195 pixels,
            // half each; GuiHeight 600 gives 405 / 2 = 202.
            int height = ((GameConfig.GuiHeight - 195) / 2);

            _itemDesc = new ItemDescriptorControl(_game)
            {
                Size = new Size(160, height)
            };

            var abilities = new AbilitiesControl(_game, _monster, _abilities)
            {
                Height = height
            };


            var panelInner = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Centre
            };

            panelInner.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = _monster.Name;
            }));

            panelInner.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Difficulty") + ": " + _difficulty;
            }));

            panelInner.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Experience") + _exp.ToString();
            }));

            panelInner.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "HP" + _hp.ToString();
            }));

            panelInner.Items.Add(itemPanel);

            panelInner.Items.Add(_itemDesc);

            panelInner.Items.Add(abilities);

            panelInner.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);
                c.Clicked += (object sender, EventArgs args) => OKClicked();
            }));
            var panel = panelInner;

            var mainPanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            mainPanel.Items.Add(panel);

            Content = mainPanel;
        }

        private void ItemSelected(object sender, EventArgs e)
        {
            // The panel holds only the ToggleButtons created in LoadDialog, so both the cast here
            // and the one in the loop below hold.
            Button s = sender as Button;
            Item i = (Item)s.Tag;

            StackPanel pnl = FindControl<StackPanel>("ItemsPanel");

            foreach (ToggleButton tb in pnl.Items)
                tb.IsChecked = false;

            _itemDesc.Item1 = i;
        }


        private void OKClicked()
        {
            // Hide also removes this dialog from its parent before the result is set and the
            // return screen is shown.
            Hide();
            DialogResult = DialogResult.OK;
            ReturnScreen.Show();
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
            // Removal follows base.Hide; without a Parent the dialog is only hidden.
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape acts like OK, and the base handler still receives every key.
            if (args.Key == Keys.Escape)
                OKClicked();

            base.OnKeyPressed(args);
        }
    }
}
