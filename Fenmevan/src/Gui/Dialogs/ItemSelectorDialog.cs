/*
 * Shows a modal picker over a fixed array of items and lets the player pick one and, for stackable
 * stacks, how many to take. Show builds the whole control tree anew through LoadDialog before
 * displaying it. Each item button carries its own Item in its Tag, and clicking one makes that
 * object the current selection. The track bar then writes the chosen amount back into that
 * selected object. OK or Cancel hides the dialog, which also removes it from its parent's screen
 * list, and the caller reads DialogResult and Item afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;
using static Fenmevan.Database.DbManager;

namespace Fenmevan.Gui.Dialogs
{
    class ItemSelectorDialog : DialogScreen
    {
        /// <summary>
        /// Source items passed in by the caller; they are read only to build the buttons, and
        /// selection works on the Item objects held in the button Tags.
        /// </summary>
        private Item[] _items;
        private Image _itemImage;
        private ItemDescriptorControl _itemDesc;
        private Game _game;
        private int _amount;
        /// <summary>
        /// Current selection: the Tag object of the last clicked button, null until a button is
        /// clicked, and reset to null by Cancel.
        /// </summary>
        private Item _returnItem;
        private TrackBar _trackBar;

        /// <summary>
        /// Read by the caller after the dialog closes; after Cancel this is null, and after OK with
        /// no button clicked it is still null.
        /// </summary>
        public Item Item => _returnItem;

        public ItemSelectorDialog(Item[] Items, Game game)
        {
            _game = game;
            _items = Items;
        }

        /// <summary>
        /// Rebuilds every control from scratch, so it runs on each Show and replaces any earlier
        /// Content.
        /// </summary>
        private void LoadDialog()
        {
            var skin = Skin.Default;
            var cancelButton = skin.Create<Button>("square-button", button =>
            {
                button.Text = FindMessage("Cancel");
                button.Size = new Size(75, 48);
                button.Margin = new Thickness(1);
                button.HorizontalAlignment = HorizontalAlignment.Left;
                button.Clicked += (sender, args) => CancelClicked();
            });

            var buttonsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                Items =
                {
                    cancelButton,
                    skin.Create<Label>("white-label", c =>
                    {
                        // An empty label sized to the free width that pushes the OK button to the
                        // far right of the row.
                        c.Text = "";
                        c.Name = "Spacer";
                        c.Width = GameConfig.GuiWidth - 160;
                    }),
                    skin.Create<Button>("square-button", c =>
                    {
                        c.Text = FindMessage("OK");
                        c.Size = new Size(75, 48);
                        c.Margin = new Thickness(1);
                        c.Clicked += (sender, args) => OKClicked();
                    })
                }
            };
            // Rows needed for a grid of 40-pixel buttons across the panel width; with GuiWidth 800
            // there are 640/40 = 16 per row, so 20 items need ceil(20/16) = 2 rows and the panel
            // gets a height of 80.
            var lines = Math.Ceiling((double)_items.Length / (double)((GameConfig.GuiWidth - 160) / 40));
            var components = new StackPanel
            {
                Name = "ItemsPanel",
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Width = GameConfig.GuiWidth - 160,
                Height = (int)lines * 40
            };
            foreach (var item in _items)
            {
                var itemButton = skin.Create<Button>("square-button", c =>
                {
                    // Named by the item's WorldId, so each button can be told apart within the
                    // panel.
                    c.Name = item.WorldId.ToString();
                    c.Size = new Size(40, 40);
                    // Each button gets its own Item built from the source item. Selection returns
                    // this Tag object, and the track bar later changes its Amount.
                    c.Tag = new Item(item, item.Amount,item.IsTradable);
                    c.Clicked += ItemSelected;
                    // A count is drawn only for stacks larger than one, offset toward the
                    // lower-left corner of the icon.
                    c.Text = item.Amount > 1 ? item.Amount.ToString() : "";
                    c.Image = item.GetImage();
                    c.Font = GameConfig.Fonts["smallFont"];
                    c.TextOffset = new Vector2(-15, 15);
                    c.VerticalAlignment = VerticalAlignment.Top;
                    c.TextClipping = false;
                });
                components.Items.Add(itemButton);
            }
            // With no items, the grid holds a single message label instead of buttons.
            if (_items.Length == 0) components.Items.Add(skin.Create<Label>("white-label", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Text = FindMessage("NoUpgrades");
                c.Name = "Label";
            }));
            var sliderPanel = new SliderPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    components
                },
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Size = new Size(GameConfig.GuiWidth - 160, GameConfig.GuiHeight-140)
            };
            _itemDesc = new ItemDescriptorControl(_game)
            {
                Size = new Size(160, GameConfig.GuiHeight-130)
            };

            _itemImage = new Image()
            {
                Size = new Size(50, 50),
                TextOffset = new Vector2(-15, 15),
                Font = GameConfig.Fonts["smallFont"]
            };
            // Set to 1 here and not changed again in this class, so OKClicked reports OK.
            _amount = 1;
            // Hidden until a stackable stack of more than one is selected; Max is set on
            // selection, and Min 1 keeps at least one unit chosen.
            _trackBar = new TrackBar
            {
                Size = new Size(200, 30),
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = Orientation.Horizontal,
                Min = 1,
                IsVisible = false
            };
            _trackBar.ValueChanged += OnTrackBarValueChanged;
            // Kept only as a local, so ItemSelected finds it again by the name "trackBarLabel".
            var _trackBarLabel = skin.Create<Label>("white-label",c=> {
                c.Text = FindMessage("SelectAmount");
                c.Name = "trackBarLabel";
                c.IsVisible = false; 
            });
            var components2 = new StackPanel
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Items =
                {
                    skin.Create<Label>("white-label",c=> {
                        c.Text = FindMessage("SelectItem");
                        c.Name = "Label";
                    }),
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Items =
                        {
                            new StackPanel
                            {
                                Orientation = Orientation.Vertical,
                                Items =
                                {
                                    _itemImage,
                                    _itemDesc
                                }
                            },
                            new StackPanel
                            {
                                Orientation = Orientation.Vertical,
                                VerticalAlignment = VerticalAlignment.Top,
                                Items =
                                {
                                    sliderPanel,
                                    _trackBarLabel,
                                    _trackBar
                                }
                            }
                        }
                    },
                    buttonsPanel,
                }
            }; var panel = skin.Create<StackPanel>("dialog",
                c => c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight)
                );
            panel.Items.Add(components2);


            Content = panel;
        }

        private void OnTrackBarValueChanged(object sender, EventArgs e)
        {
            // Writes the slider value into the selected button's Tag Item, then refreshes the
            // description and the preview count to match.
            _returnItem.Amount = _trackBar.Value;
            _itemDesc.Item1 = _returnItem;
            _itemImage.Text = (_returnItem.Amount >= 1) ? _returnItem.Amount.ToString() : "";
        }

        private void ItemSelected(object sender, EventArgs e)
        {
            var selectedButton = sender as Button;
            // The Tag was set to an Item in LoadDialog, so the cast yields that button's own
            // object.
            _returnItem = selectedButton.Tag as Item;
            _itemImage.Image = _returnItem.GetImage();
            _itemImage.Text = (_returnItem.Amount > 1) ? _returnItem.Amount.ToString() : "";
            _itemImage.InvalidateMeasure();
            _itemDesc.Item1 = _returnItem;
            // The amount picker applies only to stackable items with more than one unit; anything
            // else is taken whole and the picker is hidden.
            if (_returnItem.IsStackable && _returnItem.Amount > 1) {
                var _trackBarLabel = FindControl<Label>("trackBarLabel");
                _trackBarLabel.IsVisible = true;
                _trackBar.IsVisible = true;
                _trackBar.Max = _returnItem.Amount;
                // Starts the slider at the full stack, so by default the whole stack is taken.
                _trackBar.Value = _trackBar.Max;
                _trackBar.InvalidateMeasure();
            }
            else
            {
                // Hides the picker again when a single or non-stackable item follows a stack, so
                // no stale slider stays visible.
                var _trackBarLabel = FindControl<Label>("trackBarLabel");
                _trackBarLabel.IsVisible = false;
                _trackBar.IsVisible = false;
            }
        }

        private void CancelClicked()
        {
            // Clears the selection so the caller reads a null Item after a cancel.
            _returnItem = null;
            DialogResult = DialogResult.Cancel;
            Hide();
        }
        private void OKClicked()
        {
            // Hides before setting DialogResult, so the result is set after the dialog has been
            // removed from its parent.
            Hide();
            if (_amount > 0)
                DialogResult = DialogResult.OK;
            else
                DialogResult = DialogResult.Cancel;
        }

        public override void Show()
        {
            // The content must exist before base.Show displays it, so LoadDialog runs first.
            LoadDialog();
            base.Show();
        }
        public override void Hide()
        {
            base.Hide();
            // Takes this dialog off the parent's screen list so a closed dialog is not kept there;
            // the null check covers a dialog with no parent.
            Parent?.Screens.Remove(this);
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape acts as Cancel, and the key still goes on to the base handler afterwards.
            if (args.Key == Keys.Escape) CancelClicked();
            base.OnKeyPressed(args);
        }

    }
}
