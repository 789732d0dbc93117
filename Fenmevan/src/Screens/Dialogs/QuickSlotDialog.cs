/*
 * Lets the player assign inventory items, screens or active spells to eight quick-slot buttons,
 * and writes those choices into the player's settings and the game controls on OK. Every Show
 * rebuilds the whole control tree through LoadDialog. The eight buttons form two pages of four,
 * switched by two toggle buttons. Clicking a quick button presses it and reveals a combo box that
 * picks one of three panels; a click in that panel copies an image and a tagged object onto the
 * pressed button. OKClicked turns each button's Tag into a slot record, while Back or Escape
 * cancel and remove the dialog from its parent.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Screens.Dialogs
{
    /// <summary>
    /// Quick Item Dialog
    /// </summary>
    class QuickSlotDialog : DialogScreen
    {
        /// <summary>
        /// Game Object
        /// </summary>
        Game _game;

        /// <summary>
        /// Main Panel Field
        /// </summary>
        StackPanel _mainPanel;

        /// <summary>
        /// Quick Button List Field
        /// </summary>
        List<Button> _quickBtns;

        /// <summary>
        /// Toggle Button Field
        /// </summary>
        List<ToggleButton> _toggleBtn;

        /// <summary>
        /// Selected Control Field
        /// </summary>
        Canvas _selectedControl;

        /// <summary>
        /// Prevent Reload Field
        /// </summary>
        bool _preventReload;

        /// <summary>
        /// Quick Slots Property
        /// </summary>
        public WorldContent.QuickSlot[] Slots { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">Game instance</param>
        public QuickSlotDialog(Game game)
        {
            // Later cast to FenmevanGame in CreateQuickButton and OKClicked, so the instance
            // passed in must be of that type.
            _game = game;
        }

        /// <summary>
        /// Load Dialog function
        /// </summary>
        private void LoadDialog()
        {
            // Set while the tree is built so that assigning SelectedIndex on the sortable combo
            // box cannot run ComboBoxChanged against controls that do not exist yet; it is cleared
            // as the last step.
            _preventReload = true;
            // Created before the player check so that both the empty layout and the full layout
            // use the same Back button, which routes to CancelClicked.
            var backButton = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);
                c.Clicked += (object sender, EventArgs args) => CancelClicked();
            });
            // Without a player, only the Back button is shown and the method returns early,
            // because the inventory and spell panels below read the player's Inventory and
            // Abilities.
            if (WorldContent.Account.Instance.Player == null)
            {
                var backPanel = new StackPanel { Orientation = Orientation.Horizontal };
                backPanel.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
                backPanel.Items.Add(backButton);
                Content = backPanel;
                return;
            }
            // Empty 50-wide label that acts as a gap between the Back and OK buttons in the bottom
            // row.
            var okLabel = Skin.Default.Create<Label>("white-label", (c) =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Width = 50;
            });
            var okButton = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);
                c.Clicked += (object sender, EventArgs args) => OKClicked();
            });
			// Its SelectedIndex is used directly by ComboBoxChanged as an index into
			// _selectedControl.Items, so the order of these three entries must match the order in
			// which the panels are added to _selectedControl.
			ComboBox sortableComboBox = Skin.Default.Create<ComboBox>("combobox", (c) =>
			{
                c.Size = new Size(100, 25);
                c.Name = "CbSortable";
                c.SelectedItemColor = Microsoft.Xna.Framework.Color.White;
                c.SelectedItem = DbManager.FindMessage("Inventory");
				c.SelectedIndexChanged += (object sender, EventArgs args) => ComboBoxChanged(c.SelectedIndex);
			});
			sortableComboBox.Items.AddRange(new string[] {
                    DbManager.FindMessage("Inventory"),
                    DbManager.FindMessage("Screens"),
                    DbManager.FindMessage("Spells")
                });
			// This raises no reload because _preventReload is still true at this point.
			sortableComboBox.SelectedIndex = 0;
			// Stays hidden until QuickItemClicked shows it after a quick button is pressed.
			sortableComboBox.IsVisible = false;
            // One bitmap font shared by all quick buttons and page toggles.
            var font = new MonoGame.Extended.BitmapFonts.BitmapFont(GameConfig.Fonts["smallFont"], "whisperFont", 16);
            var canvasControl = new Canvas { Size = new Size(200, 150), Name = "QSCanvas"};
            _quickBtns = new List<Button>();
            _toggleBtn = new List<ToggleButton>();
            // Button i is read from QuickItems[i] and later saved to Settings.Slots[i] by
            // OKClicked, so this order fixes the slot numbering. All eight share one canvas, and
            // visibility decides which page shows.
            for (var i = 0; i < 8; i++)
            {
                var activeBtn = CreateQuickButton(font, i);
                _quickBtns.Add(activeBtn);
                canvasControl.Items.Add(activeBtn);
            }
            // Two page toggles stacked at the left edge, at y 30 and y 80. Tag holds the page
            // index that QSSelectionChanged receives on click.
            for (var i = 0; i < 2; i++)
            {
                var controll = Skin.Default.Create<ToggleButton>("toggle-circle-button", (c) =>
                {
                    c.HorizontalAlignment = HorizontalAlignment.Left;
                    c.VerticalAlignment = VerticalAlignment.Top;
                    c.Offset = new Microsoft.Xna.Framework.Vector2(0, 30 + 50 * i);
                    c.Text = (i + 1).ToString();
                    c.Font = font;
                    c.Tag = i;
                    c.IsChecked = i == 0;
                    c.TextScale = new Microsoft.Xna.Framework.Vector2(2.5f, 2.5f);
                    c.TextOffset = new Microsoft.Xna.Framework.Vector2(-2, 3);
                    c.Size = new Size(40, 40);
                    c.Clicked += (object sender, EventArgs args) => QSSelectionChanged((int)c.Tag);
                });
                _toggleBtn.Add(controll);
                canvasControl.Items.Add(controll);
            }
            var quickButtonsStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            quickButtonsStackPanel.Size = new Size(GameConfig.GuiWidth, 150);
            quickButtonsStackPanel.Items.Add(canvasControl);
            quickButtonsStackPanel.Items.Add(new Label { Width = 20 });
            quickButtonsStackPanel.Items.Add(sortableComboBox);
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };
            buttonPanel.Items.Add(backButton);
            buttonPanel.Items.Add(okLabel);
            buttonPanel.Items.Add(okButton);
            // Holds the inventory, screen and spell panels at indices 0, 1 and 2. Each is added
            // hidden, and its height of GuiHeight - 260 matches the panels it contains.
            _selectedControl = new Canvas();
            _selectedControl.HorizontalAlignment = HorizontalAlignment.Left;
            _selectedControl.VerticalAlignment = VerticalAlignment.Top;
            _selectedControl.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 260);
            _selectedControl.Items.Add(GetInventoryPanel());
            _selectedControl.Items.Add(GetScreenPanel());
            _selectedControl.Items.Add(GetSpellPanel());
            _mainPanel = new StackPanel { Orientation = Orientation.Vertical };
            _mainPanel.VerticalAlignment = VerticalAlignment.Top;
            _mainPanel.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            _mainPanel.Items.Add(Skin.Default.Create<Label>("white-label", (c) =>
            {
                c.Text = DbManager.FindMessage("QuickSlotButtons");
                c.Name = "Label";
            }));
            _mainPanel.Items.Add(Skin.Default.Create<Label>("black-label", (c) =>
            {
                c.Text = DbManager.FindMessage("SelectQuickSlot");
                c.Name = "Label";
            }));
            _mainPanel.Items.Add(quickButtonsStackPanel);
            _mainPanel.Items.Add(_selectedControl);
            _mainPanel.Items.Add(buttonPanel);
            var panel = Skin.Default.Create<StackPanel>("dialog", (c) =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });
            panel.Items.Add(_mainPanel);
            Content = panel;
            // Shows page 0 (buttons 0–3). QSSelectionChanged leaves every toggle unchecked, so
            // toggle 0 is checked again afterwards.
            QSSelectionChanged(0);
            _toggleBtn[0].IsChecked = true;
            _preventReload = false;
        }

        /// <summary>
        /// Selection of the quick slot page changed
        /// </summary>
        /// <param name="index">index of the changed control</param>
        private void QSSelectionChanged(int index)
        {
            // Toggles other than index are unchecked, and the toggle at index is unchecked only if
            // it is checked, so after this loop every toggle is unchecked.
            for (var i = 0; i < _toggleBtn.Count; i++)
            {
                if (i != index)
                    _toggleBtn[i].IsChecked = false;
                else
                {
                    if (_toggleBtn[i].IsChecked)
                        _toggleBtn[i].IsChecked = false;
                }
            }
            foreach (var slot in _quickBtns)
            {
                slot.IsVisible = false;
            }
            // A page index selects a block of four: index 1 shows buttons 4 to 7. Any index other
            // than 0 or 1 would run past the eight buttons.
            for (var i = index * 4; i < (index * 4) + 4; i++)
            {
                _quickBtns[i].IsVisible = true;
            }
        }

        /// <summary>
        /// Creates a quick button control
        /// </summary>
        /// <param name="font">Button font</param>
        /// <param name="index">Index of the button</param>
        /// <returns>quick button</returns>
        private Button CreateQuickButton(MonoGame.Extended.BitmapFonts.BitmapFont font, int index)
        {
            // Position within the page, so buttons i and i+4 occupy the same spot. Traced offsets:
            // 0 → (100,8), 1 → (58,50), 2 → (142,50), 3 → (100,92), forming a diamond around
            // (100,50).
            var startIndex = index % 4;
            var width = 100;
            var height = 50;
            switch (startIndex)
            {
                case 0:
                    height -= 42;
                    break;
                case 1:
                    width -= 42;
                    break;
                case 2:
                    width += 42;
                    break;
                case 3:
                    height += 42;
                    break;
            }
            var gameObj = (FenmevanGame)_game;
            // May be null. The button then gets no image and a null Tag, and OKClicked saves that
            // slot as type 0 with id 0.
            var currQuickItem = gameObj.GameControls.QuickItems[index];
            return Skin.Default.Create<Button>("circle-button-main", (c) =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Offset = new Microsoft.Xna.Framework.Vector2(width, height);
                c.Size = new Size(50, 50);
                c.Font = font;
                c.Name = "QuickSlot" + index.ToString();
                c.Clicked += QuickItemClicked;
                c.TextOffset = new Microsoft.Xna.Framework.Vector2(-20, 17);
                c.ImageSize = new Size2(36, 36);
                c.TextClipping = false;
                c.Image = currQuickItem?.GetImage();
                c.Tag = currQuickItem;
                c.TextClipping = false;
            });
        }

        /// <summary>
        /// Create the button with label
        /// </summary>
        /// <param name="index">Index of the button</param>
        /// <returns>Label with Buttons</returns>
        private StackPanel CreateQuickButtonStack(int index)
        {
            // The index is 1-based: index 1 uses _quickBtns[0], and the label text shows the same
            // 1-based number.
            var activeBtn = _quickBtns[index - 1];
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Items.Add(activeBtn);
            panel.Items.Add(new Label(DbManager.FindMessage("QuickSlot") + index.ToString()));
            return panel;
        }

        /// <summary>
        /// Screen changed
        /// </summary>
        /// <param name="index"></param>
        private void ComboBoxChanged(int index)
        {
            // Ignores changes while LoadDialog is building the tree or before the main panel
            // exists.
            if (_mainPanel == null || _preventReload)
                return;
			// Hides all three panels and resets their positions, so that only the panel chosen
			// below is visible.
			foreach (var childControl in _selectedControl.Items)
			{
				childControl.IsVisible = false;
				childControl.Position = new Microsoft.Xna.Framework.Point(0, 0);
			}
			if (index == 0)
                _selectedControl.Items[0].IsVisible = true;
            else if(index == 1)
            {
                _selectedControl.Items[1].IsVisible = true;
                // The name must match the one set in GetScreenPanel. Otherwise FindControl finds
                // nothing and the next line dereferences null.
                var cbChild = FindControl<ComboBox>("CbSCreens");
                cbChild.SelectedIndex = 0;
            }
            else if (index == 2)
                _selectedControl.Items[2].IsVisible = true;
			_selectedControl.InvalidateMeasure();
        }

        #region Inventory Panel

        /// <summary>
        /// Get inventory panel
        /// </summary>
        /// <returns>Inventory Panel</returns>
        private Control GetInventoryPanel()
        {
            // Item clicks in this control reach InventoryItemClicked, which copies the clicked
            // item onto the pressed quick button.
            var inventoryControl = new InventoryControl(false, WorldContent.Account.Instance.Player.Inventory.Clone())
            {
                Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight - 260),
                IsVisible = false
            };
            inventoryControl.Show();
            inventoryControl.OnItemClicked += InventoryItemClicked;
            return inventoryControl;
        }
        #endregion

        #region Screen Panel
        /// <summary>
        /// Get Screen panel
        /// </summary>
        /// <returns>Screen panel</returns>
        private Control GetScreenPanel()
        {
            // ScreenComboBoxChanged compares the selected text with these same message lookups to
            // decide which screen to create, so the entries and those comparisons must stay in
            // step.
            var screenPanel = Skin.Default.Create<ComboBox>("combobox", (c) =>
            {
                c.Size = new Size(100, 25);
                c.Name = "CbSCreens";
                c.SelectedItemColor = Microsoft.Xna.Framework.Color.White;
                c.SelectedItem = "Inventory";
                c.SelectedIndexChanged += (object sender, EventArgs args) => ScreenComboBoxChanged();
            });
            screenPanel.Items.AddRange(new string[] {
                    DbManager.FindMessage("Inventory"),
                    DbManager.FindMessage("Stats"),
                    DbManager.FindMessage("Abilites"),
                    DbManager.FindMessage("Friends")
                });
            var panel = new StackPanel();
            panel.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 260);
            panel.Items.Add(screenPanel);
            panel.IsVisible = false;
            return panel;
        }
        #endregion

        #region SpellPanel
        /// <summary>
        /// Get Spell panel
        /// </summary>
        /// <returns>Spell panel</returns>
        private Control GetSpellPanel()
        {
            // Only non-passive abilities are offered, since only those are listed as selectable
            // spells.
            var spells = WorldContent.Account.Instance.Player.Abilities.GetList().Where(f => !f.Data.passive).ToArray();
            var spellStackPanel = new StackPanel { Orientation = Orientation.Horizontal};
            spellStackPanel.VerticalAlignment = VerticalAlignment.Top;
            spellStackPanel.Width = GameConfig.GuiWidth;
            // Height is the number of rows times 120, with rows = ceil(count × 75 / GuiWidth). For
            // example, 10 spells with a GuiWidth of 400 give 750/400 = 1.875, which is 2 rows, so
            // 240. With zero spells the height is 0.
            spellStackPanel.Height = (int)Math.Ceiling(spells.Length * 75 / (float)(GameConfig.GuiWidth)) * 120;
            var mainPanel = new SliderPanel();
            mainPanel.Name = "SpellPanel";
            mainPanel.Orientation = Orientation.Vertical;
            mainPanel.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 260);
            mainPanel.VerticalAlignment = VerticalAlignment.Top;
            mainPanel.HorizontalAlignment = HorizontalAlignment.Left;
            mainPanel.IsVisible = false;
            foreach (var spell in spells)
            {
                var tmpStackPanel = new StackPanel { Orientation = Orientation.Vertical };
                tmpStackPanel.VerticalAlignment = VerticalAlignment.Top;
                tmpStackPanel.Tag = spell;
                tmpStackPanel.Padding = new Thickness(5);
                tmpStackPanel.Size = new Size(75, 120);
                var spellImage = new Image
                {
                    Image = GameConfig.Atlas.GetRegion(spell.Data.image),
                    ImageSize = new Size2(40, 40),
                    Tag = spell
                };
                var levelCapLabel = new Label(DbManager.FindMessage("Lvl") + spell.Level.ToString());
                var spellLabel = new Label(spell.Data.name) { AutoFit = true, Width = 75 };
                // The label, the image and the name all forward to SpellClicked with the image as
                // sender, because SpellClicked reads the ability from that image's Tag.
                levelCapLabel.PointerDown += (object sender, PointerEventArgs e) => SpellClicked(spellImage, e);
                spellLabel.PointerDown += (object sender, PointerEventArgs e) => SpellClicked(spellImage, e);
                tmpStackPanel.Items.Add(levelCapLabel);
                spellImage.PointerDown += (object sender, PointerEventArgs e) => SpellClicked(spellImage, e);
                tmpStackPanel.Items.Add(spellImage);
                tmpStackPanel.Items.Add(spellLabel);
                spellStackPanel.Items.Add(tmpStackPanel);
            }
            // With no active spells, a single "NoSpells" label fills the row instead.
            if (spellStackPanel.Items.Count == 0)
                spellStackPanel.Items.Add(new Label(DbManager.FindMessage("NoSpells")));
            mainPanel.Items.Add(spellStackPanel);
            return mainPanel;
        }
        #endregion

        #region Events
        /// <summary>
        /// Screen ComboBox clicked
        /// </summary>
        private void ScreenComboBoxChanged()
        {
            // The target is the first pressed quick button. If none is pressed, or the screen
            // combo box is missing or has no selection, nothing changes.
            var quickBtn = _quickBtns.Where(f => f.IsPressed).FirstOrDefault();
            var cbChild = FindControl<ComboBox>("CbSCreens");
            IQuickItem quickItem = null;
            if (cbChild == null || quickBtn == null|| cbChild.SelectedItem == null)
                return;
            // Each screen is created with the main screen as its ReturnScreen. Its GetImage result
            // becomes the button image, and the screen object itself becomes the Tag that
            // OKClicked classifies.
            if (cbChild.SelectedItem.ToString() == DbManager.FindMessage("Inventory"))
                quickItem = new InventoryScreen(_game) { ReturnScreen = Parent.Screens.GetScreen(ScreenIndex.MainScreen.ToString()) };
            else if (cbChild.SelectedItem.ToString() == DbManager.FindMessage("Stats"))
                quickItem = new StatsScreen(_game) { ReturnScreen = Parent.Screens.GetScreen(ScreenIndex.MainScreen.ToString()) };
            else if (cbChild.SelectedItem.ToString() == DbManager.FindMessage("Abilites"))
                quickItem = new SpellsScreen(_game) { ReturnScreen = Parent.Screens.GetScreen(ScreenIndex.MainScreen.ToString()) };
            else if (cbChild.SelectedItem.ToString() == DbManager.FindMessage("Friends"))
                quickItem = new FriendsScreen(_game) { ReturnScreen = Parent.Screens.GetScreen(ScreenIndex.MainScreen.ToString()) };
            if (quickItem != null)
            {
                quickBtn.Image = quickItem.GetImage();
                quickBtn.Tag = quickItem;
            }
        }

        /// <summary>
        /// Inventory Item clicked
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Parameters</param>
        private void InventoryItemClicked(object sender, ItemClickedEventArgs e)
        {
            // Clicks made while no quick button is pressed are ignored.
            var quickBtn = _quickBtns.Where(f => f.IsPressed).FirstOrDefault();
            if (quickBtn == null)
                return;
            quickBtn.Image = e.Item.GetImage();
            quickBtn.Tag = e.Item;
        }

        /// <summary>
        /// Spell clicked
        /// </summary>
        /// <param name="sender">Image which triggers the event</param>
        /// <param name="e">Parameters for this event</param>
        private void SpellClicked(object sender, PointerEventArgs e)
        {
            // Clicks are ignored while the slider is moving, so dragging through the list does not
            // assign a spell.
            var spellPanel = FindControl<SliderPanel>("SpellPanel");
            if (spellPanel.IsSliding)
                return;
            var tmpSpelSlot = sender as Image;
            // The cast relies on the Tag that GetSpellPanel puts on every spell image being an
            // Ability.
            var spellSlot = (WorldContent.Ability)tmpSpelSlot.Tag;
            var quickBtn = _quickBtns.Where(f => f.IsPressed).FirstOrDefault();
            if (quickBtn != null)
            {
                quickBtn.Image = GameConfig.Atlas.GetRegion(spellSlot.Data.image);
                quickBtn.Tag = spellSlot;
            }
        }

        /// <summary>
        /// QuickButton Clicked
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Parameters</param>
        private void QuickItemClicked(object sender, EventArgs e)
        {
            // Names run from QuickSlot0 to QuickSlot7, so each is unique and this leaves only the
            // clicked button pressed.
            var currBtn = (Button)sender;
            foreach (var btn in _quickBtns)
                btn.IsPressed = btn.Name == currBtn.Name;
			var cbSortable = FindControl<ComboBox>("CbSortable");
            if (currBtn.IsPressed)
            {
                cbSortable.IsVisible = true;
                _mainPanel.IsVisible = true;
            }
            else
            {
                cbSortable.IsVisible = false;
                _mainPanel.IsVisible = false;
            }
            // Refreshes the panel below so it matches the current combo selection for the newly
            // pressed button.
            ComboBoxChanged(cbSortable.SelectedIndex);
        }

        /// <summary>
        /// Cancel the qslot control
        /// </summary>
        private void CancelClicked()
        {
            // Hide sets Cancel again and also removes the dialog from its parent's screens.
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        /// <summary>
        /// OK Clicked
        /// </summary>
        private void OKClicked()
        {
            var gameObj = (FenmevanGame)_game;
            // Each of the eight buttons overwrites its slot with a new record. Empty slots and
            // items both use SlotType 0, with empty shown by ObjId 0; screens use 1, abilities use
            // 3, and any other Tag is saved as empty.
            for (var i = 0; i < _quickBtns.Count; i++)
            {
                var tmpItem = (IQuickItem)_quickBtns[i].Tag;
                WorldContent.Account.Instance.Player.Settings.Slots[i] = new WorldContent.QuickSlot(i);
                if (tmpItem == null)
                {
                    WorldContent.Account.Instance.Player.Settings.Slots[i].SlotType = 0;
                    WorldContent.Account.Instance.Player.Settings.Slots[i].ObjId = 0;
                }
                else if (tmpItem is WorldContent.Item)
                {
                    WorldContent.Account.Instance.Player.Settings.Slots[i].SlotType = 0;
                    WorldContent.Account.Instance.Player.Settings.Slots[i].ObjId = tmpItem.Id;
                }
                else if (tmpItem is Screen)
                {
                    WorldContent.Account.Instance.Player.Settings.Slots[i].SlotType = 1;
                    WorldContent.Account.Instance.Player.Settings.Slots[i].ObjId = tmpItem.Id;
                }
                else if (tmpItem is WorldContent.Ability)
                {
                    WorldContent.Account.Instance.Player.Settings.Slots[i].SlotType = 3;
                    WorldContent.Account.Instance.Player.Settings.Slots[i].ObjId = tmpItem.Id;
                }
                else
                {
                    WorldContent.Account.Instance.Player.Settings.Slots[i].SlotType = 0;
                    WorldContent.Account.Instance.Player.Settings.Slots[i].ObjId = 0;
                }
                // The button's image and Tag go to the game controls unchanged, even when the slot
                // record above was reset to empty.
                gameObj.GameControls.SetQuickSlot(i, _quickBtns[i].Image, (IQuickItem)_quickBtns[i].Tag);
            }
            DialogResult = DialogResult.OK;
            // Removing itself from the parent's screens closes the dialog. Unlike Hide, base.Hide
            // is not called on this path.
            if(Parent != null)
                Parent.Screens.Remove(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Hide the gui
        /// </summary>
        public override void Hide()
        {
            // Calls base.Hide first, then marks the result as Cancel and removes the dialog from
            // its parent, so a dialog closed this way never reports OK.
            base.Hide();
            DialogResult = DialogResult.Cancel;
            if(Parent != null)
                Parent.Screens.Remove(this);
        }

        /// <summary>
        /// Show the gui
        /// </summary>
        public override void Show()
        {
            // LoadDialog must run before base.Show, because it builds Content. Rebuilding on each
            // Show picks up the current player data and quick items.
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Activate the dialog
        /// </summary>
        public void Activate()
        {
            // Just another way to call Show, so it also rebuilds the tree.
            Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Enter)
            {
                // Enter saves only when a player exists. Without one, LoadDialog builds only the
                // Back button and never creates the quick buttons that OKClicked reads.
                if (WorldContent.Account.Instance.Player != null)
                    OKClicked();
            }
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                CancelClicked();
        }
        #endregion
    }
}
