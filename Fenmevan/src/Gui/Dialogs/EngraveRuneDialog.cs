/*
 * Builds a scrollable list of runes the player can engrave and sends the chosen engraving to the
 * server. Each Show rebuilds the content: LoadScreen checks the inventory for five fixed item ids
 * and maps each one found to an equipment slot. It then keeps every database item in the id range
 * whose equip list names one of those slots. Each kept rune becomes a button that asks for Yes/No
 * confirmation through the parent's dialog, and on Yes sends the engrave request and closes. Back
 * and Escape close with a Cancel result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    public class EngraveRuneDialog : DialogScreen
    {
        public Game Game { get; set; }
        public EngraveRuneDialog(Game game)
        {
            Game = game;
            Name = "EngraveRuneDialog";
        }
        /// <summary>
        /// Runs on every Show, so the list reflects the inventory at the moment the dialog opens;
        /// Content is cleared first and the new stack is assigned only at the end.
        /// </summary>
        private void LoadScreen()
        {
            Content = null;
            var stack = Skin.Default.Create("dialog", (StackPanel c) =>
            {
                c.Size = new MonoGame.Extended.Size(256, GameConfig.GuiHeight - 20);
            });
            var titleLabel = new Label { Text = DbManager.FindMessage("EngraveRune") };
            var line = new LineControl { Width = 220, BackgroundColor = Color.Black };
            var panel = new SliderPanel
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Vertical,
                Margin = new MonoGame.Extended.Thickness(2),
                Height = GameConfig.GuiHeight - 106
            };
            var p = Account.Instance.Player;
            // Maps an equipment slot to the held item found for it. Secondary can come from 18029
            // or 18031; because the last check uses TryAdd, 18029 is kept when both are held, and
            // no duplicate-key exception is thrown.
            var opened = new Dictionary<EquipSlot, Item>();
            if (p.Inventory.HasItem(18027)) opened.Add(EquipSlot.Ring1, p.Inventory.GetItemById(18027));
            if (p.Inventory.HasItem(18028)) opened.Add(EquipSlot.Ring2, p.Inventory.GetItemById(18028));
            if (p.Inventory.HasItem(18029)) opened.Add(EquipSlot.Secondary, p.Inventory.GetItemById(18029));
            if (p.Inventory.HasItem(18030)) opened.Add(EquipSlot.Weapon, p.Inventory.GetItemById(18030));
            if (p.Inventory.HasItem(18031)) opened.TryAdd(EquipSlot.Secondary, p.Inventory.GetItemById(18031));
            
            var runes = new Dictionary<ItemData, Item>();
            // Candidate runes have an itemId greater than 22000 and at most 24000, so 22000 is
            // excluded and 24000 is included.
            var items = DbManager.Items.Where(f => f.itemId > 22000 && f.itemId <= 24000).ToArray();
            foreach (var d in items)
            {
                if (d.equip != null && d.equip.Length > 0)
                {
                    var canEquip = false;
                    var slt = EquipSlot.Null;
                    // The first equip entry whose slot is in opened decides which held item the
                    // rune is paired with, and later entries are not checked. Items with no equip
                    // entries or no matching slot are skipped.
                    foreach (var e in d.equip)
                    {
                        slt = d.GetEquipSlot(e);
                        if (opened.Keys.Contains(slt))
                        {
                            canEquip = true;
                            break;
                        }
                    }
                    if (canEquip) runes.Add(d, opened[slt]);
                }
            }
            foreach (var kv in runes)
            {
                var data = kv.Key;
                var equipTypes = "";
                foreach (var et in data.equip)
                    equipTypes += $"{et.ToString()}, ";
                // Each entry is written with a trailing ", ", so TrimEnd strips the last
                // separator: entries A and B give "A, B, ", which becomes "A, B".
                equipTypes = equipTypes.TrimEnd(',', ' ');
                var b = Skin.Default.Create("square-button", (Button3 c) =>
                {
                    c.Text = data.className;
                    c.Size = new MonoGame.Extended.Size(236, 64);
                    c.Margin = new MonoGame.Extended.Thickness(0, 2);
                    c.SubTextCount = 1;
                    c.SubText = new[] { equipTypes };
                    c.SubTextFont = new[] { GameConfig.Fonts["smallFont"] };
                    c.SubTextColor = new[] { Color.Goldenrod };
                    c.Tag = data;
                    // The foreach variable is fresh on each iteration, so each button passes its
                    // own rune data and paired item.
                    c.Clicked += (s, e) => RuneClicked(data, kv.Value);
                });
                panel.Items.Add(b);
            }
            var buttonBack = Skin.Default.Create("square-button", (Button c) =>
            {
                c.Content = DbManager.FindMessage("Back");
                c.Size = new MonoGame.Extended.Size(75, 48);
                c.Margin = new MonoGame.Extended.Thickness(2);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });
            stack.Items.Add(titleLabel, line, panel, buttonBack);
            Content = stack;
        }
        /// <summary>
        /// This is async void because it is a click handler. The whole body is wrapped, so any
        /// exception from the lookup, the confirmation or the send is caught and discarded here.
        /// </summary>
        private async void RuneClicked(ItemData data, Item rune)
        {
            try
            {
                var panel = FindControl<SliderPanel>("ScrollPanel");
                // Ignores clicks that arrive while the list is being scrolled.
                if (panel.IsSliding) return;
                // The [x] and [y] placeholders in the template are replaced with the rune's class
                // name and description.
                var msg = DbManager.FindMessage("EngraveRuneConfirm").Replace("[x]", data.className);
                msg = msg.Replace("[y]", data.desc);
                var dr = await Parent.ShowDialog(msg, DialogType.Yes_No);
                if (dr == DialogResult.OK)
                {
                    // Sends the paired inventory item's WorldId together with the chosen rune's
                    // itemId, and then closes the dialog with an OK result.
                    CharacterSend.CP_ENGRAVE_RUNE(rune.WorldId, data.itemId);
                    DialogResult = DialogResult.OK;
                    Hide();
                    Parent?.Screens.Remove(this);
                }
            }
            catch
            {
            }
        }
        private void Back(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Hide();
            Parent?.Screens.Remove(this);
        }
        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs args)
        {
            // Escape closes the dialog like Back, and the key is still passed to the base handler
            // afterwards.
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape) Back(null, EventArgs.Empty);
            base.OnKeyPressed(args);
        }
        public override void Show()
        {
            LoadScreen();
            base.Show();
        }
    }
}
