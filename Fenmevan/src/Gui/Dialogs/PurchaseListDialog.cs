/*
 * Shows a scrollable list of a character's purchases, each with a refund button, and sends a
 * refund request once the user confirms. When built without purchase data it shows only a wait
 * label; once `Purchases` is set, `LoadContent` (also run on every `Show`) rebuilds the whole
 * control tree. Skin purchases are drawn with frames cut from three character sheets through
 * `GetRegion`, and other purchases show an item name from `DbManager`. The refund buttons call
 * `OnRefund`, and Back or Escape remove the dialog from its parent and show `ReturnScreen`.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Dialogs
{
    public class PurchaseListDialog : DialogScreen
    {
        /// <summary>
        /// Three character sheets loaded in `LoadContent`; `GetRegion` picks one by the size of the
        /// frame index, so `LoadContent` must run before any `GetRegion` call.
        /// </summary>
        private TextureAtlas[] _characterAtlas;
        private string _name;

        public Microsoft.Xna.Framework.Game Game { get; set; }

        public List<Purchase> Purchases { get; set; }
        /// <summary>
        /// Read by `LoadContent` as `3 - RefundCount` for the available-refunds line, so a value of
        /// 1 shows 2.
        /// </summary>
        public byte RefundCount { get; internal set; }

        /// <summary>
        /// Placeholder form: `Purchases` stays null, so the dialog shows only the wait label until
        /// `Purchases` is set and `Show` or `LoadContent` runs.
        /// </summary>
        public PurchaseListDialog(Microsoft.Xna.Framework.Game game, string characterName)
        {
            Game = game;
            Name = "PurchaseListDialog";
            _name = characterName;
            Content = new Label(DbManager.FindMessage("PleaseWait"));
        }

        /// <summary>
        /// Builds the controls right away from the given purchases.
        /// </summary>
        public PurchaseListDialog(Microsoft.Xna.Framework.Game game, string characterName, List<Purchase> data)
        {
            Game = game;
            Name = "PurchaseListDialog";
            _name = characterName;
            Purchases = data;
            LoadContent();
        }

        public void LoadContent()
        {
            // Keeps the wait label while no purchase data has arrived.
            if (Purchases == null)
                return;

            var stackPanel = new StackPanel()
            {
                Width = GameConfig.GuiWidth,
                Height = GameConfig.GuiHeight,
                Orientation = Orientation.Vertical
            };

            var titleLabel = new Label()
            {
                Text = $"{DbManager.FindMessage("Purchases")} - {_name}",
                TextColor = Color.White
            };

            var refundTitle = new Label()
            {
                Text = DbManager.FindMessage("AvailableRefunds").Replace("[x]", (3 - RefundCount).ToString()),
                TextColor = Color.White
            };

            var lineControl = new LineControl()
            {
                Width = 220,
                BackgroundColor = Color.White
            };

            var scrollPanel = new SliderPanel()
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Vertical,
                Margin = new Thickness(4),
                Height = GameConfig.GuiHeight - 100
            };

            // Newest purchases come first, and only the account's skins whose `Id` matches a
            // purchase `Index` are kept for the image lookup below.
            Purchases = Purchases.OrderByDescending(f => f.Date).ToList();
            var skinList = Account.Instance.Purchases.GetSkins(f => Purchases.Any(g => g.Index == f.Id));

            // A new set of atlases is made on each rebuild, each sheet cut into 20-by-20 regions.
            _characterAtlas = new TextureAtlas[3];
            _characterAtlas[0] = TextureAtlas.Create("Animations/Character1", GameConfig.Textures["characters"], 20, 20);
            _characterAtlas[1] = TextureAtlas.Create("Animations/Character2", GameConfig.Textures["characters2"], 20, 20);
            _characterAtlas[2] = TextureAtlas.Create("Animations/Character3", GameConfig.Textures["characters3"], 20, 20);

            if (Purchases.Count > 0)
            {
                foreach (var purchase in Purchases)
                {
                    var date = purchase.Date.ToShortDateString();
                    // A `DateTime.MinValue` date is shown as "Given" rather than a date.
                    if (purchase.Date == DateTime.MinValue)
                        date = "Given";

                    var panel = Skin.Default.Create<StackPanel>("stack-panel", c =>
                    {
                        c.Width = GameConfig.GuiWidth - 10;
                        c.Orientation = Orientation.Horizontal;
                        c.Tag = purchase;
                        c.Margin = new Thickness(0, 4);
                    });

                    var itemName = "null";
                    // Indexes below 2000 are taken as skins and labelled by number; higher ones
                    // are looked up with `DbManager.FindItem`, and the name stays "null" when no
                    // item is found.
                    if ((int)purchase.Index < 2000)
                        itemName = purchase.Index.ToString();
                    else
                    {
                        var item = DbManager.FindItem((short)purchase.Index);
                        if (item != null)
                            itemName = item.className;
                    }

                    TextureRegion2D skin = null;
                    if ((int)purchase.Index < 2000)
                    {
                        var sk = skinList.Where(f => f.Id == purchase.Index).FirstOrDefault();
                        // A skin's `Location` is multiplied by 12 to get its frame index, so
                        // `Location` 5 gives frame 60 on the first sheet.
                        skin = GetRegion(sk.Location * 12);
                    }

                    var labelDate = new Label()
                    {
                        Text = date,
                        TextColor = Color.Black,
                        Tag = purchase,
                        Padding = new Thickness(10, 0)
                    };

                    // Skin rows show only the image, and item rows only the name, since `skin`
                    // stays null for items.
                    var labelIndex = new Label()
                    {
                        Text = (int)purchase.Index < 2000 ? "" : itemName,
                        Image = skin,
                        ImageSize = new Size2(40, 40),
                        TextColor = Color.White,
                        Tag = purchase,
                        Padding = new Thickness(10, 0)
                    };

                    var labelPrice = new Label()
                    {
                        Text = $"{purchase.Price.ToString()}Num",
                        TextColor = Color.DarkBlue,
                        Tag = purchase,
                    };

                    // Whole and fractional days since purchase, which decide whether the refund
                    // button shows.
                    var refundTime = (DateTime.Now - purchase.Date).TotalDays;

                    var button = Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = purchase.Consumed ? DbManager.FindMessage("Consumed") : DbManager.FindMessage("Refund");
                        c.Margin = new Thickness(4, 0);
                        c.Tag = purchase;
                        c.Size = new Size(90, 36);
                        c.Clicked += OnRefund;
                        // Shown only for paid purchases at most two days old; a "Given" purchase
                        // at `MinValue` is far older, so it stays hidden. A consumed or refunded
                        // purchase keeps its button but disabled.
                        c.IsVisible = (purchase.Price > 0 && refundTime <= 2);
                        c.IsEnabled = !purchase.Consumed && !purchase.Refunded;
                    });

                    // Accounts with `Authority` below 2 see the button on every purchase not yet
                    // refunded, whatever its price or age.
                    if (Account.Instance.Authority < 2 && !purchase.Refunded)
                        button.IsVisible = true;

                    panel.Items.Add(labelIndex, labelDate, labelPrice, button);
                    scrollPanel.Items.Add(panel);
                }
            }

            var buttonBack = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(4);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });

            var breaker = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            breaker.Items.Add(buttonBack);
            stackPanel.Items.Add(titleLabel, refundTitle, lineControl, scrollPanel, breaker);            

            var panelX = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });

            panelX.Items.Add(stackPanel);

            Content = panelX;
        }

        /// <summary>
        /// Maps a frame index to a region across the three sheets of 1224 frames each, with r2 =
        /// 2448 and r3 = 4896. Index 1300 gives region 76 of the second sheet, index 2500 gives
        /// region 52 of the third, and 4896 or more gives null.
        /// </summary>
        public TextureRegion2D GetRegion(int index)
        {
            var r1 = 24 * 51;
            var r2 = r1 * 2;
            var r3 = r2 * 2;

            if (index < r1)
            {
                var texture = _characterAtlas[0].GetRegion(index);
                return texture;
            }
            else if (index >= r1 && index < r2)
            {
                var texture = _characterAtlas[1].GetRegion(index - r1);
                return texture;
            }
            else if (index >= r2 && index < r3)
            {
                var texture = _characterAtlas[2].GetRegion(index - r2);
                return texture;
            }
            return null;
        }

        /// <summary>
        /// Asks the user to confirm, then sends `SP_REFUND` with the character name and purchase
        /// id; it sends nothing when the answer is not OK.
        /// </summary>
        private async void OnRefund(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            var purchase = (Purchase)btn.Tag;

            var itemName = "null";
            if ((int)purchase.Index < 2000)
                itemName = purchase.Index.ToString();
            else
            {
                var item = DbManager.FindItem((short)purchase.Index);
                if (item != null)
                    itemName = item.className;
            }

            var gs = Parent;
            // The player's own purchases use the localized `GetRefund` text with item and price
            // filled in, and another character's purchases get a fixed English prompt naming that
            // character.
            if (Account.Instance.Player.Name == _name)
            {
                var res = await gs.ShowDialog(DbManager.FindMessage("GetRefund").Replace("[x]", itemName).Replace("[y]", purchase.Price.ToString()), DialogType.Yes_No);
                if (res == DialogResult.OK)
                    Send.SP_REFUND(_name, purchase.Id);
            }
            else
            {
                var res = await gs.ShowDialog($"Refund player {_name} for item {itemName} for {purchase.Price.ToString()}nummus?", DialogType.Yes_No);
                if (res == DialogResult.OK)
                    Send.SP_REFUND(_name, purchase.Id);
            }
        }

        /// <summary>
        /// Sets the result to Cancel, removes this screen from its parent, and then shows the
        /// screen that opened it, if any.
        /// </summary>
        private void Back(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;

            if (Parent != null)
                Parent.Screens.Remove(this);

            if (ReturnScreen != null)
                ReturnScreen.Show();
        }

        /// <summary>
        /// Escape closes the dialog the same way as the Back button, and the key is still passed to
        /// the base handler.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            if (args.Key == Keys.Escape)
                Back(null, EventArgs.Empty);
            base.OnKeyPressed(args);
        }

        /// <summary>
        /// Rebuilds the controls so data set after construction appears.
        /// </summary>
        public override void Show()
        {
            LoadContent();
            base.Show();
        }
    }
}
