/*
 * Builds the tooltip-style panel that describes an inventory item inside a SliderPanel, and draws
 * a one-pixel separator control. Setting Item1 rebuilds the panel with the full layout: name,
 * tier/level for one Id range, description, tradability, material, equip type, slotted runes,
 * requirements, colored stat bonuses and an optional buy or sell price. Setting Item2 to non-null
 * instead shows a compact summary of Item1, while setting it to null falls back to the full
 * layout. Both layouts clear Items first, so only the latest assignment is shown. Rune labels open
 * a dialog for the clicked rune, and Show refreshes the equipment button images from the player's
 * inventory.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using static Fenmevan.WorldContent.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class ItemDescriptorControl : SliderPanel
    {
        /// <summary>
        /// Read once in the constructor from Account.Instance; Show and GetEquipImage use it to
        /// look up equipped items.
        /// </summary>
        private Player _player;

        private Item _item1;
        private Item _item2;
        /// <summary>
        /// Text color for each bonus stat key. Every key in an item's bonus table must be present
        /// here, or the indexer in LoadItem1 throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Color> _itemStatColor;
        private Game _game;

        /// <summary>
        /// The setter both stores the item and rebuilds the panel, so assigning the same item again
        /// still redraws it.
        /// </summary>
        public Item Item1
        {
            get
            {
                return _item1;
            }
            set
            {
                _item1 = value;
                LoadItem1(_item1);
            }
        }
        /// <summary>
        /// Assigning null returns to the full Item1 layout. Any other value selects the compact
        /// layout, which renders Item1's fields.
        /// </summary>
        public Item Item2
        {
            get
            {
                return _item2;
            }
            set
            {
                _item2 = value;
                LoadItem2(_item2);
            }
        }

        public bool ShowSellPrice { get; internal set; }

        public bool ShowBuyPrice { get; internal set; }

        public ItemDescriptorControl(Game game)
        {
            _game = game;
            _player = Account.Instance.Player;
            _itemStatColor = new Dictionary<string, Color>()
            {
                {"atk",  Color.Black},
                {"armor", Color.Black},
                {"hp", Color.Green},
                {"mp", Color.DodgerBlue},
                {"agi", Color.White},
                {"def", Color.Tan},
                {"str", Color.Tomato},
                {"mag", Color.Cyan},
                {"dex", Color.Yellow},
                {"acc", Color.Magenta},
                {"speed", Color.Goldenrod},
                {"critX", Color.MonoGameOrange },
                {"critY", Color.Red },
                {"atkRate", Color.Lavender },
                {"block", Color.SkyBlue }
            };
        }

        /// <summary>
        /// Replaces the panel contents with the full description of item1, adding rows in a fixed
        /// top-to-bottom order. A null item leaves the panel empty and also clears _item2 without
        /// triggering LoadItem2.
        /// </summary>
        private void LoadItem1(Item item1)
        {
            Items.Clear();

            if (item1 == null)
            {
                _item2 = null;
            }
            else
            {
                var displayPanel = new StackPanel
                {
                    Name = "ItemPanel",
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top,
                    Width = Width
                };
                // The control is created with the sell total, then rebuilt with the sell or buy
                // total depending on the flags. Example: sellPrice 12 with Amount 3 gives 36.
                var price = new MoneyControl(_game, item1.Data.sellPrice * item1.Amount, item1.Data.currency);
                if (ShowSellPrice)
                    price.Construct(item1.Data.sellPrice * item1.Amount, item1.Data.currency);
                else if (ShowBuyPrice)
                    price.Construct(item1.Data.price * item1.Amount, item1.Data.currency);
                var nameLabel = new Label { Text = item1.Name, TextColor = Color.White, Width = Width - 10, AutoFit = true };
                // "[x]" placeholders in the description become the stack size. With Amount 4,
                // "Heals [x] times" reads "Heals 4 times".
                var itemDescription = item1.Description == null ? "" : item1.Description.Replace("[x]", item1.Amount.ToString());
                var descLabel = new Label { Text = itemDescription, AutoFit = true, Width = Width - 10, Margin = new Thickness(2, 0), TextColor = Color.Black };
                var nonTrablabel = new Label { Text = Item1.IsTradable ? "" : DbManager.FindMessage("Non-Tradable"), TextColor = Color.Red };
                displayPanel.Items.Add(nameLabel);

                // Tier and level are only shown for equippable items with Id above 22000 up to
                // 23000.
                if (item1.Data.equip != null && item1.Id > 22000 && item1.Id <= 23000)
                {
                    // Groups upgrade levels into tiers of five. Example: Upgrade 7 gives tier
                    // ceil(1.4)=2 and level 7-(2-1)*5=2, so the label reads "T2L2". Upgrade 5
                    // gives "T1L5".
                    int tier = (int)Math.Ceiling(item1.Upgrade / 5f);
                    short upgrade = (short)(item1.Upgrade - ((int)Math.Ceiling(item1.Upgrade / 5f) - 1) * 5);
                    displayPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = "T" + tier.ToString() + "L" + upgrade.ToString();
                        c.TextColor = Color.Goldenrod;
                    }));
                    displayPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = DbManager.FindMessage("Equip") + ":";
                        c.TextColor = Color.DarkCyan;
                    }));
                    foreach (var equip in item1.Data.equip)
                    {
                        displayPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                        {
                            c.Text = equip.ToString();
                            c.TextColor = Color.DarkCyan;
                        }));
                    }
                    if (!item1.CanUpgradeTier)
                        displayPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                        {
                            c.Text = DbManager.FindMessage("CannotUpgrade");
                            c.TextColor = Color.Red;
                            c.Width = Width;
                            c.AutoFit = true; ;
                        }));
                }
                if (!string.IsNullOrEmpty(descLabel.Text))
                    displayPanel.Items.Add(descLabel);
                if (!Item1.IsTradable)
                    displayPanel.Items.Add(nonTrablabel);
                // The material line is only added for non-Normal materials with Id above 20000 up
                // to 22000.
                if (item1.Data.MaterialType != Const.MaterialType.Normal &&
                    item1.Id > 20000 && item1.Id <= 22000)
                    displayPanel.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                    {
                        c.Text = DbManager.FindMessage("Minae") + item1.Data.MaterialType.ToString();
                    }));

                // Equipment details (runes, requirements, bonuses, max runes) are only built when
                // the item has a first equip type.
                if (item1.Data.equipType1 != null)
                {
                    Label equipType = new Label { Text = item1.Data.equipType1.ToString(), TextColor = Color.SkyBlue };
                    displayPanel.Items.Add(equipType);
                    displayPanel.Items.Add(new LineControl { Width = displayPanel.Width - 10 });
                    if (item1.Data.IsSlotted)
                    {
                        // One row per upgrade level. GetRune returns the attached rune for that
                        // index, or a placeholder once the attached runes run out.
                        for (int i = 0; i < item1.Upgrade; i++)
                        {
                            var rune = GetRune(item1, i);
                            int h = (int)Math.Ceiling(rune.Upgrade / 5f);
                            short level = (short)(rune.Upgrade - ((int)Math.Ceiling(rune.Upgrade / 5f) - 1) * 5);
                            // Runes use the same tier/level split as the item itself. For example,
                            // a rune with Upgrade 11 reads "T3L1 " followed by its name.
                            var text = rune.Name == "Empty" ? DbManager.FindMessage("Slot") + "Empty" : "T" + h.ToString() + "L" + level.ToString() + " " + rune.Name;
                            // The rune is kept in Tag so OnRuneClicked can open a dialog for
                            // exactly this rune.
                            var runeLabel = new Label { Text = text, Tag = rune, TextColor = Color.Silver, Width = Width - 10, AutoFit = true };
                            runeLabel.Clicked += OnRuneClicked;
                            displayPanel.Items.Add(runeLabel);
                            displayPanel.Items.Add(new LineControl { Width = displayPanel.Width - 10 });
                        }
                    }
                    foreach (var req in item1.Data.req)
                    {
                        // Capitalizes only the first letter of the requirement key, so "str"
                        // becomes "Str".
                        var txt = req.Key.First().ToString().ToUpper() + req.Key.Substring(1);
                        displayPanel.Items.Add(new Label { Text = DbManager.FindMessage("Req") + req.Value.ToString() + " " + txt });
                    }
                    foreach (var bns in item1.Data.bonus)
                    {
                        var c = _itemStatColor[bns.Key];
                        // Values with magnitude below 1 are treated as fractions and shown as
                        // whole percents. For example, 0.15 shows "15%", and 3 shows "3". Speed is
                        // rounded to two decimals and critY is printed raw.
                        var v = (bns.Value >= 1 || bns.Value <= -1) ? bns.Value.ToString() : ((int)(bns.Value * 100)).ToString() + "%";
                        if (bns.Key == "speed") v = Math.Round(bns.Value, 2).ToString();
                        if (bns.Key == "critY") v = bns.Value.ToString();
                        string statName = GetStatDisplayName(bns.Key);
                        // A "+" is prefixed only to positive values, since negatives already carry
                        // their own sign.
                        displayPanel.Items.Add(new Label { Text = statName + (bns.Value > 0 ? "+" : "") + v, TextColor = c });
                    }
                    if (item1.Data.maxRune > 0)
                        displayPanel.Items.Add(new Label { Text = DbManager.FindMessage("MaxRune") + item1.Data.maxRune.ToString(), TextColor = Color.White });
                }
                if (ShowBuyPrice || ShowSellPrice)
                {
                    // The empty fixed-size label acts as a spacer above the price.
                    displayPanel.Items.Add(new Label { Size = new Size(100, 15) });
                    displayPanel.Items.Add(price); //display item price
                }
                Items.Add(displayPanel);
                // Forces the layout to remeasure, because the panel's content height changes with
                // each item.
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Ignored while the panel is sliding. The label is darkened while the dialog is open and
        /// cleared after it closes. The screen that was active before the dialog is restored,
        /// because adding the dialog may change it.
        /// </summary>
        private async void OnRuneClicked(object sender, EventArgs e)
        {
            if (IsSliding) return;
            var runeLabel = (Label)sender;
            var item = (Item)runeLabel.Tag;
            runeLabel.BackgroundColor = new Color(45, 45, 45);
            var dlg = new ItemDescriptionDialog(_game, item);
            var gui = _game.Services.GetService<GuiSystem>();
            var screen = gui.ActiveScreen;
            gui.Screens.Add(dlg);
            await dlg.ShowDialog();
            gui.ActiveScreen = screen;
            runeLabel.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Builds an Item from the attached rune's Id and Upgrade with amount 1, carrying over its
        /// upgrade permission. An index past the attached runes yields a DummyEquipItem for the
        /// item's equip slot.
        /// </summary>
        private Item GetRune(Item item1, int index)
        {
            var slot = item1.GetEquipSlot(item1.Data.category);
            if (item1.AttachedRunes.Count > index)
            {
                var rn = new Item(_game, 0, item1.AttachedRunes[index].Id, 1, item1.AttachedRunes[index].Upgrade, null);
                rn.CanUpgradeTier = item1.AttachedRunes[index].CanUpgrade;
                return rn;
            }
            return new DummyEquipItem(_game, slot);
        }

        /// <summary>
        /// Maps bonus keys to localized names. Keys without a branch, such as "atk" and "armor",
        /// get an empty name, so only the value is printed.
        /// </summary>
        private string GetStatDisplayName(string key)
        {
            if (key == "hp") return DbManager.FindMessage("HP");
            else if (key == "mp") return DbManager.FindMessage("MP");
            else if (key == "agi") return DbManager.FindMessage("Agility");
            else if (key == "def") return DbManager.FindMessage("Defense");
            else if (key == "str") return DbManager.FindMessage("Strength");
            else if (key == "mag") return DbManager.FindMessage("Magic");
            else if (key == "dex") return DbManager.FindMessage("Dexterity");
            else if (key == "acc") return DbManager.FindMessage("Accuracy");
            else if (key == "speed") return DbManager.FindMessage("Speed");
            else if (key == "critX") return DbManager.FindMessage("CritX");
            else if (key == "critY") return DbManager.FindMessage("CritY");
            else if (key == "atkRate") return DbManager.FindMessage("AtkRate");
            else if (key == "block") return DbManager.FindMessage("Block");
            return "";
        }

        /// <summary>
        /// Compact layout of Item1: rune rows come first, then name, separator, description, total
        /// weight, equip type and handedness. Only the first requirement entry is shown.
        /// </summary>
        private void LoadItem2(Item item2)
        {
            Items.Clear();
            if (item2 == null)
            {
                //Load item 1 only
                LoadItem1(Item1);
            }
            else
            {
                var displayPanel = new StackPanel
                {
                    Name = "ItemPanel",
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top,
                    Width = Width
                };
                var nameLabel = new Label { Text = Item1.Name, TextColor = Color.White };
                // Weight is per unit times the stack size.
                var weight = new Label { Text = DbManager.FindMessage("Weight") + (Item1.Weight * Item1.Amount).ToString(), TextColor = Color.DarkOrange };
                var descLabel = new Label { Text = Item1.Description, AutoFit = true, Width = 110, Margin = new Thickness(2, 0) };
                var etype1 = new Label { Text = Item1.Data.equipType1 == null ? "" : Item1.Data.equipType1.ToString(), TextColor = Color.SkyBlue };
                var hand = new Label { TextColor = Color.LightGray };
                if (Item1.Category == Const.InventoryCategory.Weapon)
                {
                    // A weapon with no second equip type is labeled two-handed, otherwise
                    // one-handed.
                    if (Item1.Data.equipType2 == null)
                        hand.Text = DbManager.FindMessage("TwoHanded");
                    else
                        hand.Text = DbManager.FindMessage("OneHanded");
                }
                if (Item1.Data.points > 0)
                {
                    // Rune rows appear only for items with positive points and a material
                    // requirement table.
                    if (Item1.Data.matReq != null)
                    {
                        for (int i = 0; i < Item1.Upgrade; i++)
                        {
                            var rune = GetRune(Item1, i);
                            var runeLabel = new Label { Text = DbManager.FindMessage("Upgrade") + rune.Name, Tag = rune, TextColor = Color.Silver };
                            runeLabel.Clicked += OnRuneClicked;
                            displayPanel.Items.Add(runeLabel);
                        }
                    }
                }

                displayPanel.Items.Add(nameLabel);
                displayPanel.Items.Add(new LineControl { Width = displayPanel.Width - 10 });
                if (!string.IsNullOrEmpty(descLabel.Text))
                    displayPanel.Items.Add(descLabel);
                displayPanel.Items.Add(weight);
                if (!string.IsNullOrEmpty(etype1.Text))
                    displayPanel.Items.Add(etype1);
                if (!string.IsNullOrEmpty(hand.Text))
                    displayPanel.Items.Add(hand);

                if (Item1.Data.req.Count > 0)
                {
                    var kv = Item1.Data.req.ElementAt(0);
                    var txt = kv.Key.First().ToString().ToUpper() + kv.Key.Substring(1);
                    displayPanel.Items.Add(new Label { Text = DbManager.FindMessage("Req") + kv.Value.ToString() + " " + txt });
                }
                Items.Add(displayPanel);
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Each child of InventoryCanvas is treated as a Button and given the image of the item in
        /// the slot its name denotes.
        /// </summary>
        public void Show()
        {
            var ic = FindControl<Canvas>("InventoryCanvas");
            foreach (Button child in ic.Children)
                child.Image = GetEquipImage(child);
        }

        private TextureRegion2D GetEquipImage(Button btn)
        {
            // The button name is parsed as an EquipSlot. Only names that parse to a slot other
            // than Null get an image, and the rest get null.
            Enum.TryParse(btn.Name, out Const.EquipSlot key);
            if (key != Const.EquipSlot.Null)
                return _player.Inventory.GetItem(key).GetImage();
            else
                return null;
        }
    }

    /// <summary>
    /// A horizontal rule one pixel tall, drawn in its BackgroundColor across its Width, with no
    /// children.
    /// </summary>
    class LineControl : Control
    {
        public LineControl()
        {
            Size = new Size(1, 1);
        }

        public override IEnumerable<Control> Children => Enumerable.Empty<Control>();

        public override Size GetContentSize(IGuiContext context)
        {
            // An empty Size falls back to Width and Height; otherwise the set Size is used.
            if (Size.IsEmpty)
                return new Size(Width, Height);
            return Size;
        }

        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
        {
            renderer.DrawRectangle(new Rectangle(BoundingRectangle.Location, new Point(Width, 1)), BackgroundColor, 1f, ClippingRectangle);
            base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }
    }
}
