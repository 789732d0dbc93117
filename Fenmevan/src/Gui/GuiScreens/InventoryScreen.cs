/*
 * Builds and runs the inventory screen. It is a vertical stack holding the equipment control, a
 * tab row that switches between the equip and quest inventories, the item grid beside an action
 * panel, and a header with weight, money, nummus and a Back button. A click in the grid or in the
 * equipment control is passed on to the other controls so they share one selection. Equip requests
 * from the action panel go to the equipment control, and destroy requests go to CharacterSend
 * after a confirmation dialog. Show and Refresh rebuild the whole control tree through LoadScreen
 * before refreshing values, and Close hands control back to ReturnScreen.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;

namespace Fenmevan.Gui.GuiScreens
{
    public class InventoryScreen : Screen, IQuickItem, IScreen
    {
        public Game Game { get; set; }
        public short Id => 4;
        public int Time => 0;

        private EquipControl _equipControl;
        private InventoryControl _inventoryControl;
        private WeightControl _weightCtrl;
        private Label _moneyLabel;
        private InventoryActionPanel _actionButtons;
        public Screen ReturnScreen { get; set; }

        private StackPanel _mainPanel;
        private StackPanel _invPanel;
        /// <summary>
        /// Taken by Show and Refresh around the child refresh; LoadScreen itself runs before the
        /// lock is taken.
        /// </summary>
        private object _lock;

        public InventoryScreen(Game game) : base()
        {
            _lock = new object();
            Game = game;
            Name = ScreenIndex.InventoryScreen.ToString();
            // Called here so the controls exist before the first Show, and called again by Show
            // and Refresh, which replace every control and event subscription.
            LoadScreen();
        }

        private void LoadScreen()
        {
            _equipControl = new EquipControl(Game);
            // Sized to GuiHeight - 250 to match _invPanel; SwitchInventory moves both between -250
            // and -90, so with GuiHeight 800 the grid is 550 high in the equip view and 710 in the
            // quest view.
            _inventoryControl = new InventoryControl(false, Account.Instance.Player.Inventory) { Size = new Size(GameConfig.GuiWidth - 100, GameConfig.GuiHeight - 250) };
            _actionButtons = new InventoryActionPanel(Game);

            _weightCtrl = new WeightControl(Account.Instance.Player.Inventory.GetNowWeight());

            // This item is used only for its image and starting text; Show and Refresh overwrite
            // the text with GetMoney().
            Item item = new Item(Game, 0, (short)32001, 1);
            // The width leaves room in the header row: the nummus label is 100 wide and the Back
            // button 75, so 180 minus those leaves 5 spare.
            _moneyLabel = new Label
            {
                Image = item.Image,
                Text = item.Amount.ToString(),
                TextOffset = new Vector2(20, 0),
                Name = "TotalAurum",
                Size = new Size(GameConfig.GuiWidth - _weightCtrl.Width - 180, 20),
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalTextAlignment = HorizontalAlignment.Left,
                HorizontalImageAlignment = HorizontalAlignment.Left
            };

            // Local only, so its nummus text is set when LoadScreen runs and changes only when the
            // tree is rebuilt.
            Label _totalNummusLabel = new Label
            {                
                Image = GameConfig.Atlas.GetRegion("nummus"),
                Text = Account.Instance.Nummus.ToString(),
                Origin = new Point(-20, 0),
                TextOffset = new Vector2(25, 0),
                Name = "TotalNummus",
                Width = 100
            };

            StackPanel headerRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Size = new Size(GameConfig.GuiWidth, 50),
                HorizontalAlignment = HorizontalAlignment.Left,
                Items =
                {
                    _weightCtrl,
                    _moneyLabel,
                    _totalNummusLabel,
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Back");
                        c.Clicked += Back;
                        c.Size = new Size(75, 48);
                        c.BackgroundColor = Color.Red;
                    })
                }
            };

            StackPanel buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Size = new Size(GameConfig.GuiWidth - 10, 30),                
                Items =
                {
                   Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Inventory");
                        c.Name = "btnEquipInv";
                        c.Clicked += SwitchInventory;
                        c.Size = new Size(75, 25);
                        // Starts disabled because the equip view is shown first; the disabled
                        // button marks the active tab, and SwitchInventory re-enables the other
                        // one.
                        c.IsEnabled = false;
                        
                    }),
                   Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Quest");
                        c.Name = "btnQuestInv";
                        c.Clicked += SwitchInventory;
                        c.Size = new Size(75, 25);
                    })
                }
            };

            _invPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight - 250),
                Items =
                {
                    _inventoryControl,
                    _actionButtons
                }
            };

            // _equipControl must be first, because SwitchInventory puts it back at index 0 when
            // the equip view returns.
            _mainPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    _equipControl,
                    buttonPanel,
                    _invPanel,
                    headerRow
                }
            };

            // Wired to the controls just created; each rebuild subscribes the new instances and
            // drops the old ones with the old tree.
            _inventoryControl.OnItemClicked += InventoryItemClicked;
            _actionButtons.OnItemEquip += InventoryItemEquip;
            _actionButtons.OnItemDestroy += InventoryItemDestroy;
            _equipControl.OnItemClicked += EquipItemClicked;

            var contentPanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            contentPanel.Items.Add(_mainPanel);            

            Content = contentPanel;
        }

        private void SwitchInventory(object sender, EventArgs e)
        {
            Button button = (Button)sender;

            // The quest view hides equipment and gives its space to the grid, growing both panels
            // by 160.
            if (button.Name == "btnQuestInv")
            {
                _mainPanel.Items.Remove(_equipControl);
                _invPanel.Height = GameConfig.GuiHeight - 90;
                _inventoryControl.Height = GameConfig.GuiHeight - 90;
                _inventoryControl.ShowInventory(Const.InventoryType.Quest);
                button.IsEnabled = false;
                // Found by the Name set in LoadScreen, so these strings must match the button
                // names there.
                var btn = FindControl<Button>("btnEquipInv");
                btn.IsEnabled = true;
            }
            else if (button.Name == "btnEquipInv")
            {
                _mainPanel.Items.Insert(0, _equipControl);
                _invPanel.Height = GameConfig.GuiHeight - 250;
                _inventoryControl.Height = GameConfig.GuiHeight - 250;
                _inventoryControl.ShowInventory(Const.InventoryType.Equip);
                button.IsEnabled = false;
                var btn = FindControl<Button>("btnQuestInv");
                btn.IsEnabled = true;
            }
            // The selection is cleared after every switch so the action panel never acts on an
            // item from the inventory that is no longer shown.
            _inventoryControl.SetItem(null);
            _actionButtons.SetInventoryItem(null);
            // Needed because children were added or removed and heights changed; without it the
            // old layout would stay on screen.
            Content.IsLayoutRequired = true;
        }

        private void Back(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This is an async event handler: the active screen is hidden and the dialog is awaited,
        /// so the rest of this method runs after the player answers.
        /// </summary>
        private async void InventoryItemDestroy(object sender, Item item)
        {
            DestroyItemDialog checkDlg = new DestroyItemDialog(item, Game);
            Parent.ActiveScreen.Hide();

            Parent.Screens.Add(checkDlg);
            if (await checkDlg.ShowDialog() == DialogResult.OK)
            {
                // A request is sent only for a non-null item and a positive amount, but OK clears
                // the grid selection even when nothing is sent.
                if (item != null && checkDlg.Amount > 0)
                    CharacterSend.CP_DESTROY_ITEM(item, checkDlg.Amount);

                _inventoryControl.SetItem(null);
            }
            checkDlg.Hide();

            // Parent is checked again because this screen may have been removed while the dialog
            // was open.
            if (Parent != null)
                Parent.Screens.Remove(checkDlg);

            // Show goes through LoadScreen, so the grid and labels are rebuilt after a possible
            // destroy.
            Show();
        }

        private void InventoryItemEquip(object sender, Item e)
        {
            _equipControl.EquipItem(e);
            _inventoryControl.SetItem(null);
        }

        private void EquipItemClicked(object sender, Item e)
        {
            _inventoryControl.SetItem(e);
        }

        private void InventoryItemClicked(object sender, ItemClickedEventArgs e)
        {
            Item item = e.Item;
            // A deselect sends null so the equipment control and the action panel both drop their
            // selection.
            if (!e.IsSelected)
                item = null;

            _equipControl.SetInventoryItem(item);
            _actionButtons.SetInventoryItem(item);
        }

        public override void Show()
        {
            LoadScreen();

            lock (_lock)
            {
                _equipControl.Show();
                _inventoryControl.Show();

                _weightCtrl.Weight = 0;
                _moneyLabel.Text = Account.Instance.Player.Inventory.GetMoney().ToString();
                base.Show();
            }
        }

        /// <summary>
        /// Does the same as Show, rebuilding and refreshing the values, but without calling
        /// base.Show, so it does not change whether the screen is visible.
        /// </summary>
        internal void Refresh()
        {
            LoadScreen();

            lock (_lock)
            {
                _equipControl.Show();
                _inventoryControl.Show();
                _weightCtrl.Weight = 0;
                _moneyLabel.Text = Account.Instance.Player.Inventory.GetMoney().ToString();
            }
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape closes the screen the same way the Back button does, and the key is still
            // passed to the base handler.
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Back(this, EventArgs.Empty);

            base.OnKeyPressed(args);
        }

        public bool Activate()
        {
            // This is the quick-item entry point; it opens the screen and always reports success.
            Show();
            return true;
        }

        public TextureRegion2D GetImage()
        {
            return GameConfig.Atlas.GetRegion("inventory");
        }

        internal void UpdateTimers()
        {
            _inventoryControl.UpdateTimers();
        }

        /// <summary>
        /// Steps run in this order: hide, detach from the parent, then show ReturnScreen. The emote
        /// is reset only when the screen returns to the main screen.
        /// </summary>
        public void Close()
        {
            Hide();

            if (Parent != null)
                Parent.Screens.Remove(this);

            if (ReturnScreen != null)
                ReturnScreen.Show();

            if (ReturnScreen != null && ReturnScreen.Name == ScreenIndex.MainScreen.ToString())
                Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
        }
    }
}
