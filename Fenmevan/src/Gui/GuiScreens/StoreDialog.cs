/*
 * Builds a store screen whose layout depends on GameConfig.IsPC. Off PC, a horizontal slider of
 * toggle buttons for items 1 to 7 holds a single selection that updates a price button and a
 * description label. Buy hands the item name to the game's purchase hook, and a Restore link asks
 * the game to restore purchases. On PC the slider holds only an informational message. Both
 * layouts share the Back and Refund buttons, and the whole tree is rebuilt on each Show.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Tiled.Renderers;
using MonoGame.Extended.ViewportAdapters;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.GuiScreens
{
    class StoreDialog : DialogScreen
    {
        Game _game;
        SliderPanel _slidePanel;
        ItemData _selectedItem;
        bool _ignorChecks;
        StackPanel _mainDlg;

        public StoreDialog(Game game)
        {
            _game = game;
            Name = "Store";
        }

        void Load()
        {
            // On PC the slider fills most of the dialog height; otherwise it is fixed at 200 so
            // the description and buttons fit below it.
            _slidePanel = new SliderPanel()
            {
                Margin = new global::MonoGame.Extended.Thickness(4),
                Orientation = Orientation.Horizontal,
                Height = GameConfig.IsPC ? GameConfig.GuiHeight - 60 : 200,
                Width = GameConfig.GuiWidth - 10
            };

            var btnBack = Skin.Default.Create<Button>("square-button", c => {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new global::MonoGame.Extended.Size(75, 48);
                c.Margin = new global::MonoGame.Extended.Thickness(4);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });
            var btnRefund = Skin.Default.Create<Button>("square-button", c => {
                c.Text = DbManager.FindMessage("Refund");
                c.Size = new global::MonoGame.Extended.Size(125, 48);
                c.Margin = new global::MonoGame.Extended.Thickness(4);
                c.Clicked += Refund;
            });

            var stackBtns = new StackPanel(){ Orientation = Orientation.Horizontal};
            stackBtns.Items.Add(btnBack);
            // Spacer that pushes Refund toward the right edge; its width takes roughly the two
            // button widths, 75 and 125, off GuiWidth.
            stackBtns.Items.Add(new Label() { Width = GameConfig.GuiWidth - 210});
            stackBtns.Items.Add(btnRefund);

            if (!GameConfig.IsPC)
            {
                // The catalogue is the fixed database item ids 1 to 7, shown in this order.
                var itemsList = new List<ItemData>();
                itemsList.Add(DbManager.FindItem(1));
                itemsList.Add(DbManager.FindItem(2));
                itemsList.Add(DbManager.FindItem(3));
                itemsList.Add(DbManager.FindItem(4));
                itemsList.Add(DbManager.FindItem(5));
                itemsList.Add(DbManager.FindItem(6));
                itemsList.Add(DbManager.FindItem(7));

                foreach (var item in itemsList)
                {
                    // Each toggle carries its ItemData in Tag, which OnItemSelected reads back,
                    // and shows the atlas region whose name equals the item name.
                    var btn = Skin.Default.Create<ToggleButton>("toggle-button", c => {
                        c.Size = new global::MonoGame.Extended.Size(110, 110);
                        c.Tag = item;
                        c.CheckedStateChanged += OnItemSelected;
                        c.Image = GameConfig.Atlas.GetRegion(item.name);
                        c.ImageSize = new global::MonoGame.Extended.Size2(90, 90);
                        c.Margin = new global::MonoGame.Extended.Thickness(5);
                    });
                    _slidePanel.Items.Add(btn);
                }


                // Starts as Buy and is relabelled with the formatted price once an item is
                // selected; OnItemSelected finds it by the name buyBtn.
                var btnBuy = Skin.Default.Create<Button>("square-button", c => {
                    c.Text = "Buy";
                    c.Name = "buyBtn";
                    c.Size = new global::MonoGame.Extended.Size(75, 48);
                    c.Clicked += Buy;
                    c.TextColor = Color.Goldenrod;
                });

                var btnRestore = new Label()
                {
                    Text = DbManager.FindMessage("RestorePurchases"),
                    TextColor = Color.White,
                    UnderLine = true
                };

                // The label acts as a link; clicking it goes to RestorePurchases.
                btnRestore.Clicked += RestorePurchases;

                // The unnamed spacer label takes the height left over after the fixed parts,
                // keeping the Restore link and button row at the bottom: with GuiHeight 800, the
                // 200 slider, 48 Buy button, 120 description panel and the constants 22 and 90 use
                // 480, leaving 320 minus the restore label and button row heights.
                var dlgMain = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    Items =
                        {
                            new Label(DbManager.FindMessage("Store")) { TextColor = Color.White, Font = GameConfig.Fonts["boldFont"], TextScale = new Vector2(1.5f) },
                            new LineControl() {Width = 220, BackgroundColor = Color.White},
                            _slidePanel,
                            btnBuy,
                            Skin.Default.Create<StackPanel>("stack-panel", c => {
                                c.Height = 120;
                                c.Width = GameConfig.GuiWidth - 80;

                                c.Orientation = Orientation.Horizontal;
                                c.Margin = new global::MonoGame.Extended.Thickness(0, 4);
                                // Named descLabel so OnItemSelected can find it and put the item
                                // description in it.
                                c.Items.Add(new Label()
                                {
                                    Name = "descLabel",
                                    HorizontalTextAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Center,
                                    Size = new global::MonoGame.Extended.Size(GameConfig.GuiWidth - 100, 100),
                                    AutoFit = true
                                });
                            }),
                            new Label() { Height = GameConfig.GuiHeight -
                            (22 +
                                _slidePanel.Height +
                                btnBuy.Height +
                                120 +
                                btnRestore.Height +
                                stackBtns.Height +
                            90) },
                            btnRestore,
                            stackBtns
                        }
                };

                // Kept in a field because Buy clears its items to show a waiting message.
                _mainDlg = Skin.Default.Create<StackPanel>("dialog", c => {
                    c.Size = new global::MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
                });

                _mainDlg.Items.Add(dlgMain);
                Content = _mainDlg;

                // Checking the first toggle after Content is set raises OnItemSelected, which
                // needs the named controls to be findable; it also sets _selectedItem before Buy
                // can be clicked.
                var sb = (ToggleButton)_slidePanel.Items[0];
                sb.IsChecked = true;
            }
            else
            {
                // On PC the slider holds only a message from the database, and there is no Buy or
                // Restore control.
                var labInfo = new Label()
                {
                    Text = DbManager.FindMessage("AndroidNummus"),
                    Width = GameConfig.GuiWidth - 20
                };
                _slidePanel.Items.Add(labInfo);

                var dlg = Skin.Default.Create<StackPanel>("dialog", c => {
                    c.Size = new global::MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
                });
                dlg.Items.Add(_slidePanel);
                dlg.Items.Add(stackBtns);
                Content = dlg;
            }
        }

        /// <summary>
        /// Adds a toggle for an item that has only a name set, using the exp atlas image and the
        /// same selection handler.
        /// </summary>
        private void AddTestItem(SliderPanel scrollPanel)
        {
            var item = new ItemData();
            item.name = "android.test.purchased";
            var btn = Skin.Default.Create<ToggleButton>("toggle-button", c => {
                c.Size = new global::MonoGame.Extended.Size(110, 110);
                c.Tag = item;
                c.CheckedStateChanged += OnItemSelected;
                c.Image = GameConfig.Atlas.GetRegion("exp");
                c.ImageSize = new global::MonoGame.Extended.Size2(90, 90);
                c.Margin = new global::MonoGame.Extended.Thickness(5);
            });

            scrollPanel.Items.Add(btn);
        }

        /// <summary>
        /// Runs on every checked-state change, including the ones this handler causes when it
        /// unchecks the other buttons; _ignorChecks makes those nested calls return at once so only
        /// the outer call does the work.
        /// </summary>
        private void OnItemSelected(object sender, EventArgs e)
        {
            string pr;
            if (_ignorChecks)
                return;
            _ignorChecks = true;
            var sw = (ToggleButton)sender;
            // Unchecks every other toggle so at most one stays checked; the cast expects only
            // toggle buttons in the slider, which holds in the non-PC layout where this handler is
            // attached.
            foreach (ToggleButton item in _slidePanel.Items)
                if (item != sw)
                    item.IsChecked = false;

            _selectedItem = (ItemData)sw.Tag;
            // If the chosen button is not fully inside the slider's clip, the slider shifts so the
            // button lands at x = c: a 470-wide panel with margin width 8 and a 110-wide button
            // with margin width 10 give c = 239 - 50 = 189, and the slider moves by 189 minus the
            // button's current x.
            if (!_slidePanel.ClippingRectangle.Contains(sw.BoundingRectangle))
            {
                var c = (_slidePanel.Width + _slidePanel.Margin.Width) / 2 - (sw.Width - sw.Margin.Width) / 2;
                _slidePanel.SliderPosition = new Microsoft.Xna.Framework.Point(_slidePanel.SliderPosition.X - (sw.Origin.X + sw.Position.X) + c, _slidePanel.SliderPosition.Y);
            }

            // Price is divided by 100 and shown with two decimals, so a price of 499 becomes
            // $4.99.
            pr = Math.Round((double)(_selectedItem.price / 100f), 2).ToString("0.00");
            var btn = FindControl<Button>("buyBtn");
            btn.Text = "$" +pr;

            var label = FindControl<Label>("descLabel");
            label.Text = _selectedItem.desc;
            // Forces a new layout so the label is measured again for the new text.
            label.IsLayoutRequired = true;
            _ignorChecks = false;
        }

        private void Buy(object sender, EventArgs e)
        {
            // A click that arrives while the slider is being dragged is ignored.
            if (_slidePanel.IsSliding)
                return;
            // The dialog contents are swapped for a waiting message, then the game receives the
            // account id and the selected item's name through OnCreatePurchase.
            _mainDlg.Items.Clear();
            _mainDlg.Items.Add(new Label(DbManager.FindMessage("PleaseWait")));
            var g = (FenmevanGame)_game;
            g.OnCreatePurchase(new Utils.PurchaseEventArgs(Account.Instance.Id, _selectedItem.name));
        }
        private void RestorePurchases(object sender, EventArgs e)
        {
            var label = (Label)sender;
            // Sets the link colour to white before asking the game to restore purchases.
            label.TextColor = Color.White;
            var g = (FenmevanGame)_game;
            g.OnRestorePurchases();
        }

        private async void Refund(object sender, EventArgs e)
        {
            // The purchase list returns to this store through ReturnScreen; the store hides, the
            // list is added to the parent's screens and its ShowDialog task is awaited.
            var dlg = new PurchaseListDialog(_game, Account.Instance.Player.Name, Account.Instance.Purchases.GetData())
            {
                ReturnScreen = this
            };
            
            Hide();
            Parent.Screens.Add(dlg);
            await dlg.ShowDialog();
        }

        void Back(object sender, EventArgs e)
        {
            // Removes the store and shows the screen it was opened from, if one is set.
            DialogResult = DialogResult.Cancel;
            Parent?.Screens.Remove(this);
            ReturnScreen?.Show();
        }

        public override void Show()
        {
            // Rebuilds the layout every time, so the slider position is new and the first item is
            // selected again on each Show.
            Load();
            base.Show();
        }
    }
}
