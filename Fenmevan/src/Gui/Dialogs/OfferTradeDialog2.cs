/*
 * Builds and runs a trade-offer dialog screen with two item lists side by side: the player's offer
 * on the left and the other side's on the right. Below the lists are an item description area and
 * Cancel and Accept buttons. LoadDialog builds the whole control tree and replaces Content. It
 * runs in the constructor and again on every Show, then refills both lists from the stored Items1
 * and Items2 arrays, so lists set before a rebuild reappear. Accept needs two clicks, and Cancel,
 * Abort and Hide each set a different DialogResult.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Dialogs
{
    public class OfferTradeDialog2 : DialogScreen
    {
        private Game _game;

        ItemDescriptorControl _itemDesc;

        /// <summary>
        /// Counts clicks on the Accept button: at zero the next click only asks for confirmation,
        /// and any later click commits. LoadDialog does not reset it.
        /// </summary>
        private int _okClickCount = 0;

        /// <summary>
        /// Set only through SetItems1, as an array copy of the given list. LoadDialog reads it to
        /// refill the left panel after a rebuild.
        /// </summary>
        public Item[] Items1 { get; private set; }
        public Item[] Items2 { get; private set; }

        public OfferTradeDialog2(Game game)
        {
            _game = game;

            Name = "TradeDialog2";

            // Items1 and Items2 are still null at this point, so both panels start empty.
            LoadDialog();
        }

        private void LoadDialog()
        {
            // A new descriptor is created on each load, replacing the one that earlier item clicks
            // wrote to.
            _itemDesc = new ItemDescriptorControl(_game);
            _itemDesc.Size = new Size(220, 160);

            var dialog = Skin.Default.Create<StackPanel>("dialog",
                   c =>
                   {
                       c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
                   });

            dialog.Items.Add(new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Items =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        VerticalAlignment = VerticalAlignment.Top,
                        Items =
                        {
                          new StackPanel
                          {
                             Orientation = Orientation.Vertical,
                             VerticalAlignment = VerticalAlignment.Top,
                             Items =
                             {
                                 Skin.Default.Create<StackPanel>("stack-panel", c =>
                                 {
                                     c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
                                     {
                                         d.Text = DbManager.FindMessage("YourOffer");
                                     }));
                                     // The header width is half the GUI width minus 40, with a
                                     // fixed height of 24 for one label line.
                                     c.Size = new Size(GameConfig.GuiWidth / 2 - 40, 24);
                                 }),

                                 new SliderPanel
                                 {
                                     VerticalAlignment = VerticalAlignment.Top,
                                     Orientation = Orientation.Vertical,
                                     Items =
                                     {
                                         new StackPanel
                                         {
                                             // SetItems1 finds this panel by this name, so
                                             // renaming it here breaks that lookup.
                                             Name = "ItemsPanel1",
                                             Orientation = Orientation.Horizontal,
                                             HorizontalAlignment = HorizontalAlignment.Left,
                                             VerticalAlignment = VerticalAlignment.Top,
                                             Width = GameConfig.GuiWidth/2 - 20,
                                             Padding = new Thickness(10)
                                         }
                                     },
                                     Size = new MonoGame.Extended.Size(GameConfig.GuiWidth / 2 - 10, GameConfig.GuiHeight - 245)
                                 },
                             }
                          },

                          new StackPanel
                          {
                             Orientation = Orientation.Vertical,
                             VerticalAlignment = VerticalAlignment.Top,
                             Items =
                             {
                                 Skin.Default.Create<StackPanel>("stack-panel", c =>
                                 {
                                     c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
                                     {
                                         d.Text = DbManager.FindMessage("TheirOffer");
                                     }));
                                     c.Size = new Size(GameConfig.GuiWidth / 2 - 40, 24);
                                 }),

                                 new SliderPanel
                                 {
                                     VerticalAlignment = VerticalAlignment.Top,
                                     Orientation = Orientation.Vertical,
                                     Items =
                                     {
                                         new StackPanel
                                         {
                                             // SetItems2 finds this panel by this name, so
                                             // renaming it here breaks that lookup.
                                             Name = "ItemsPanel2",
                                             Orientation = Orientation.Horizontal,
                                             HorizontalAlignment = HorizontalAlignment.Left,
                                             VerticalAlignment = VerticalAlignment.Top,
                                             Width = GameConfig.GuiWidth/2 - 20,
                                             Padding = new Thickness(10)
                                         }
                                     },
                                     Size = new MonoGame.Extended.Size(GameConfig.GuiWidth / 2 - 10, GameConfig.GuiHeight - 245)
                                 },
                             }
                          }
                        }
                    },

                    _itemDesc,

                    // buttons
                    new StackPanel
                    {
                        Orientation  = Orientation.Horizontal,
                        Items =
                        {
                            Skin.Default.Create<Button>("square-button", c =>
                            {
                                 c.Text = DbManager.FindMessage("Cancel");
                                 c.Size = new Size(110, 48);
                                 c.BackgroundColor = Microsoft.Xna.Framework.Color.Red;

                                 // Cancel runs straight away with no confirmation, unlike the
                                 // two-step Accept button.
                                 c.Clicked += (object sender, System.EventArgs args) => Cancel();
                            }),

                            new Label { Width = 100 },

                            Skin.Default.Create<Button>("square-button", c =>
                            {
                                   c.Text = DbManager.FindMessage("AcceptTrade");
                                   c.Size = new Size(110, 48);

                                   // Offer receives this button as sender and changes its text and
                                   // enabled state.
                                   c.Clicked += Offer;

                                   // EndableDisableOffer finds the button by this name.
                                   c.Name = "btnOffer";
                            })
                        }
                    }
                }
            });

            // Replacing Content discards any previous tree, so every later FindControl call
            // reaches the controls built here.
            this.Content = dialog;

            // A rebuilt tree has empty panels, so stored items are pushed back in. Null or empty
            // arrays are skipped because the new panel is already empty.
            if (Items1 != null && Items1.Length > 0)
            {
                SetItems1(Items1.ToList());
            }

            if (Items2 != null && Items2.Length > 0)
            {
                SetItems2(Items2.ToList());
            }
        }

        public void SetItems1(List<Item> items)
        {
            // ToArray takes a copy, so later changes to the caller's list do not affect Items1.
            // The panel is filled from the list itself.
            Items1 = items.ToArray();
            var itemsPanel = this.FindControl<StackPanel>("ItemsPanel1");
            PopulateOffer(items, itemsPanel);
        }

        public void SetItems2(List<Item> items)
        {
            Items2 = items.ToArray();
            var itemsPanel = this.FindControl<StackPanel>("ItemsPanel2");
            PopulateOffer(items, itemsPanel);
        }

        private void PopulateOffer(List<Item> items, StackPanel itemsPanel)
        {
            // Clearing first makes repeated calls replace the list rather than append to it.
            itemsPanel.Items.Clear();

            foreach (var item in items)
            {
                var btn = new ItemButton(item);
                // Each button shares one handler, which tells items apart by the sender's Tag.
                btn.Clicked += ItemClicked;
                itemsPanel.Items.Add(btn);
            }

            // Rows are the number of 60-pixel buttons that fit across the panel width, rounded up,
            // times a 60-pixel row height. For example, with a width of 380 and 10 items, 600/380
            // is 1.58, which rounds up to 2 rows, giving a height of 120. Zero items gives a
            // height of 0.
            itemsPanel.Height = (int)System.Math.Ceiling(items.Count * 60f / itemsPanel.Width) * 60;
            // Forces layout to be measured again with the new children and height.
            itemsPanel.InvalidateMeasure();
        }

        private void ItemClicked(object sender, System.EventArgs e)
        {
            var btn = (Button)sender;
            // The cast requires the clicked button's Tag to hold an Item; any other type throws
            // here.
            _itemDesc.Item1 = (Item)btn.Tag;
        }

        /// <summary>
        /// If the panel has items and the button is disabled, this enables the button. In every
        /// other case where the button is enabled, it disables it.
        /// </summary>
        private void EndableDisableOffer(StackPanel itemsPanel)
        {
            var acceptBtn = this.FindControl<Button>("btnOffer");

            if (itemsPanel.Items.Count > 0 && !acceptBtn.IsEnabled)
                acceptBtn.IsEnabled = true;
            else if (acceptBtn.IsEnabled)
                acceptBtn.IsEnabled = false;
        }

        private void Offer(object sender, System.EventArgs e)
        {
            var btn = (Button)sender;

            // On the first click the button text only changes to the confirmation prompt, and no
            // result is set.
            if (_okClickCount == 0)
            {
                btn.Text = DbManager.FindMessage("AreYouSure");
            }
            else
            {
                btn.Text = DbManager.FindMessage("WaitingPlayer");
                // Disabling the button after committing blocks further clicks while the text shows
                // the wait message.
                btn.IsEnabled = false;
                // Setting OK is the only path to an accepted trade, and it is reached only on the
                // second or a later click.
                DialogResult = DialogResult.OK;
            }

            _okClickCount++;
        }

        private void Cancel()
        {
            // Cancel leaves the screen attached to its parent, unlike Abort and Hide.
            DialogResult = DialogResult.Cancel;
        }

        public void Abort()
        {
            // Abort is set before detaching, so the result is in place when the screen leaves its
            // parent.
            DialogResult = DialogResult.Abort;

            // The null check lets Abort run on a screen that was never added to a parent.
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void Hide()
        {
            // Hide always overwrites the result with Abort, including an OK or Cancel set earlier,
            // before the base hide and the detach.
            DialogResult = DialogResult.Abort;

            base.Hide();

            // After hiding, the screen is removed from its parent's screen list if it has a
            // parent.
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void Show()
        {
            // Rebuilding before the base Show gives a fresh control tree each time, refilled from
            // Items1 and Items2.
            LoadDialog();

            base.Show();
        }
    }
}
