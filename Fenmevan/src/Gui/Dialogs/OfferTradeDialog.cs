/*
 * Builds a trade-offer screen in which the player moves items from a cloned inventory view into an
 * offer strip and then submits or cancels that offer. Clicking an inventory item adds it to the
 * offer, asking for an amount first when the stack holds more than one. Clicking an offered button
 * sends it back through the same handler as a deselection. The Tag of each button in "ItemsPanel"
 * holds the offered item, and Items is rebuilt from those Tags after every change. Show rebuilds
 * the whole layout each time it runs and re-adds anything already in Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs {
	public class OfferTradeDialog : DialogScreen {
		private InventoryControl _inventoryControl;
		public List<Item> Items { get; private set; }

		private Game _game;
		public OfferTradeDialog(Game game) {
			_game = game;
			Name = "TradeDialog1";
		}

		private void LoadDialog() {
			// Every add and remove below edits _inventoryControl.Inventory, the object returned by
			// Clone(), and not Player.Inventory itself.
			_inventoryControl = new InventoryControl(true, Account.Instance.Player.Inventory.Clone()) {
				Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight/2 - 50),
				ShowNonTradable = false
			};
			_inventoryControl.Show();
			_inventoryControl.OnItemClicked += InventoryItemClicked;

			StackPanel dialog = Skin.Default.Create<StackPanel>("dialog", c => {
				c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
			});
			dialog.Items.Add(new StackPanel {
				Items = {
					Skin.Default.Create<StackPanel>("stack-panel", c => {
						c.Items.Add(Skin.Default.Create<Label>("white-label", d => {
							d.Text = DbManager.FindMessage("YourOffer");
						}));
						c.Size = new Size(GameConfig.GuiWidth - 20, 20);
					}),
					new SliderPanel {
						Items = {
							new StackPanel {
								Name = "ItemsPanel",
								Orientation = Orientation.Horizontal,
								Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight/2 - 50)
							}
						},
						VerticalAlignment = VerticalAlignment.Top,
						HorizontalAlignment = HorizontalAlignment.Left,
						Orientation = Orientation.Vertical,
						Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight/2 - 50)
					},
					Skin.Default.Create<StackPanel>("stack-panel", c => {
						c.Items.Add(Skin.Default.Create<Label>("white-label", d => {
							d.Text = DbManager.FindMessage("Inventory");
						}));
						c.Size = new Size(GameConfig.GuiWidth - 20, 20);
					}),
					_inventoryControl,
					new StackPanel {
						Items = {
							Skin.Default.Create<Button>("square-button", c => {
								c.Text = DbManager.FindMessage("Cancel");
								c.Size = new Size(90, 48);
								c.BackgroundColor = Color.Red;
								c.Clicked += (sender, args) => Cancel();
							}),
							new Label {
								Width = 100
							},
							(Skin.Default.Create<Button>("square-button", c => {
								c.Text = DbManager.FindMessage("Offer");
								c.Size = new Size(90, 48);
								c.Clicked += Offer;
								c.Name = "btnOffer";
							}))
						},
						Orientation = Orientation.Horizontal
					}
				},
				Orientation = Orientation.Vertical
			});
			Content = dialog;

			// Show runs LoadDialog again, for example after the amount dialog closes, so the
			// earlier offer is replayed as fresh copies, and each copy is taken out of the new
			// cloned inventory again.
			if (Items != null) foreach (Item item in Items) {
				Item copy = new Item(item, item.Amount, item.IsTradable);
				copy.CanUpgradeTier = item.CanUpgradeTier;
				AddItem(copy);
			}
		}

		private async void InventoryItemClicked(object sender, ItemClickedEventArgs e) {
			Button btOffer = FindControl<Button>("btnOffer");
			// Offer disables this button, so from then on any click is ignored and the offer stays
			// fixed.
			if(!btOffer.IsEnabled) return;
			if (e.IsSelected) {
				// move from inventory control to trade
				if (e.Item.Amount > 1) {
					// if more than 1 ask for amount
					ItemAmountDialog amountDlg = new ItemAmountDialog(e.Item, _game, false);
					// The active screen stays hidden while the amount dialog is up; the Show call
					// below rebuilds this dialog whether the result was OK or not.
					Parent.ActiveScreen.Hide();
					Parent.Screens.Add(amountDlg);
					if ((await amountDlg.ShowDialog()) == DialogResult.OK)
						AddItem(amountDlg.Item);
					Show();
				} else {
					Item item = new Item(e.Item, e.Item.Amount, e.Item.IsTradable);
					item.CanUpgradeTier = e.Item.CanUpgradeTier;
					AddItem(item);
				}

			} else
				RemoveItem(e.Item);
		}

		private void ItemClicked(object sender, EventArgs e) {
			Button button = (Button)sender;
			// Offered buttons re-enter the shared handler with IsSelected false, which routes them
			// to RemoveItem.
			InventoryItemClicked(null, new ItemClickedEventArgs((Item)button.Tag, false));
		}

		public void AddItem(Item item) {
			StackPanel itemsPanel = FindControl<StackPanel>("ItemsPanel");
			// First remove same item and increment amount
			foreach (Button button in itemsPanel.Items.ToList()) {
				Item i = (Item)button.Tag;
				if (i.WorldId == item.WorldId) {
					Item inventoryItem = _inventoryControl.Inventory.GetItem(item.WorldId);
					inventoryItem.Amount += i.Amount;
					item.Amount += i.Amount;
					itemsPanel.Items.Remove(button);
				}
			}
			// Add item to list

			ItemButton ib = new ItemButton(item);
			ib.Clicked += ItemClicked;
			itemsPanel.Items.Add(ib);
			itemsPanel.InvalidateMeasure();
			// Remove item from inventory control
			var findItem = _inventoryControl.Inventory.GetItem(item.WorldId);
			// The full merged amount is taken out here, which is why the earlier share was first
			// added back.
			_inventoryControl.Inventory.Remove(findItem, item.Amount);
			_inventoryControl.Inventory = _inventoryControl.Inventory;
			// Update my local list
			List<Item> list = new List<Item>();
			foreach (Button button in itemsPanel.Items) list.Add((Item)button.Tag);
			Items = list;
		}

		public void RemoveItem(Item item) {
			StackPanel itemsPanel = FindControl<StackPanel>("ItemsPanel");
			bool removed = false;
			foreach (Button button in itemsPanel.Items.ToList()) {
				Item i = (Item)button.Tag;
				// Removal matches on WorldId, so one click drops every button for that world item.
				if (i.WorldId == item.WorldId) {
					itemsPanel.Items.Remove(button);
					removed = true;
				}
			}

			if (removed) {
				// The item goes back into the inventory copy only when a matching button was
				// really removed.
				_inventoryControl.Inventory.Add(item);
				_inventoryControl.Inventory = _inventoryControl.Inventory;
				itemsPanel.IsLayoutRequired = true;
			_inventoryControl.SetItem(null);
			}

			// Update my local list
			List<Item> list = new List<Item>();
			foreach (Button button in itemsPanel.Items) list.Add((Item)button.Tag);
			Items = list;
		}

		private void Offer(object sender, EventArgs e) {
			// move to my list
			List<Item> list = new List<Item>();
			StackPanel itemsPanel = FindControl<StackPanel>("ItemsPanel");
			foreach (Button b in itemsPanel.Items) list.Add((Item)b.Tag);
			Items = list;
			
			// Disable Offer button
			Button button = FindControl<Button>("btnOffer");
			// Offer only sets DialogResult to OK; awaiting that result and sending the offer are
			// left to the caller.
			button.Text = DbManager.FindMessage("WaitingPlayer");
			button.IsEnabled = false;
			// signal end
			DialogResult = DialogResult.OK;
		}

		private void Cancel() {
			// None means Offer has not been pressed, so a plain Cancel result is enough; once a
			// result exists, the screen is removed and a trade-cancel request is sent.
			if (DialogResult == DialogResult.None) {
				// User wants to cancel
				DialogResult = DialogResult.Cancel;

			}else {
				//Abnormal
				if (Parent != null) Parent.Screens.Remove(this);
				CharacterSend.CP_REQ_TRADE_CANCEL();
			}
		}

		public void Abort() {
			// Unlike Cancel, Abort sends no cancel request and simply closes with Abort.
			DialogResult = DialogResult.Abort;
			if (Parent != null) Parent.Screens.Remove(this);
		}

		public override void Show() {
			// LoadDialog must run before base.Show so that Content and the named controls exist
			// when the screen appears.
			LoadDialog();
			base.Show();
		}
	}
}
