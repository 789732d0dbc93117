using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Database;
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Gui.Dialogs
{
    /// <summary>
    /// Modal dialog that lets the player choose how many of an item (or how many hours) to use. A
    /// track bar, a numeric text box, the item image's count text and the item descriptor are kept
    /// in step through _amount, which OK, Cancel and the Item property read.
    /// </summary>
    class ItemAmountDialog : DialogScreen
    {
        Item _item;
        Image _itemImage;
        TrackBar _trackBar;
        TextBox _amountTxtBx;
        ItemDescriptorControl _itemDesc;
        /// <summary>
        /// Current chosen amount. TrackBarValueChanged compares it with the track bar to skip
        /// redundant updates, so it must always be written together with the track bar value.
        /// </summary>
        int _amount;
        Game _game;
        int _value;
        bool _isHours;
        Ability _ability;
        private Label _levelLabel;

        /// <summary>
        /// Setting Value moves the track bar and then runs the change handler directly. The text
        /// box, image text and descriptor are refreshed from the new position, and the handler's
        /// equality guard keeps the update from running twice.
        /// </summary>
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                _trackBar.Value = value;
                TrackBarValueChanged(null, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Each read builds a new Item from the dialog's item with the chosen amount, so after
        /// Cancel (amount 0) it yields a zero-amount item.
        /// </summary>
        public Item Item
        {
            get
            {
                return new Item(_item, _amount, _item.IsTradable);
            }
        }

        /// <summary>
        /// Creates a dialog for consuming a given Item.
        /// </summary>
        /// <param name="item">Item to be consumed.</param>
        /// <param name="game">Game.</param>
        /// <param name="isHours">Whether the amount is a number of hours.</param>

        public ItemAmountDialog(Item item, Game game, bool isHours = false)
        {
            _game = game;
            // The dialog works on a new Item built from the caller's item rather than holding the
            // caller's instance.
            _item = new Item(item, item.Amount, item.IsTradable);
            _isHours = isHours;
            LoadDialog();
        }

        /// <summary>
        /// Creates a dialog for consumeable items use.
        /// </summary>
        /// <param name="item">Item to be consumed.</param>
        /// <param name="game">Game.</param>
        /// <param name="ability">Associated ability.</param>

        public ItemAmountDialog(Item item, Game game, Ability ability)
        {
            _game = game;
            _item = new Item(item, item.Amount, item.IsTradable);
            _isHours = false;
            _ability = ability;
            // With an ability set, LoadDialog starts the amount at zero and hides the quantity
            // row.
            LoadDialog();
        }

        /// <summary>
        /// Loads the dialog.
        /// </summary>

        private void LoadDialog()
        {
            var game = (FenmevanGame) _game;
            var cancelButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Cancel");
                c.Size = new MonoGame.Extended.Size(75, 48);
                c.Margin = new MonoGame.Extended.Thickness(1);
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Clicked += (sender, args) => CancelClicked();
            });

            var stackPanel1 = new StackPanel {Orientation = Orientation.Horizontal};
            stackPanel1.Items.Add(cancelButton);
            stackPanel1.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Width = 100;

            }));

            stackPanel1.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new MonoGame.Extended.Size(75, 48);
                c.Margin = new MonoGame.Extended.Thickness(1);
                c.HorizontalAlignment = HorizontalAlignment.Right;
                c.Clicked += (sender, args) => OKClicked();
            }));
            var maximum = _item.Amount;
            var minimum = 0;
            _trackBar = new TrackBar
            {
                Size = new MonoGame.Extended.Size(200, 30),
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = Orientation.Horizontal,
                Min = minimum,
                Max = maximum > 1 ? maximum : 100
            };
            _amountTxtBx = Skin.Default.Create<TextBox>("text-box", c => {
                c.Width = 100;
                // The typed quantity is only offered for stacks above 100, where the slider alone
                // is too coarse. Smaller stacks rely on the track bar.
                c.IsVisible = _item.Amount > 100;
                c.IsNumeric = true;
                c.Text = maximum.ToString();
                // Tapping the box asks the game to show its on-screen keyboard for this text box.
                c.PointerDown += (sender, args) => game.OnShowKeyboard(c, args);
                c.TextChanged += AmountTextChanged;


            });
            _levelLabel = null;

            _itemDesc = new ItemDescriptorControl(_game) {Size = new MonoGame.Extended.Size(240, 100), Item1 = _item};
            _itemImage = new Image
            {
                Size = new MonoGame.Extended.Size(50, 50),
                Image = _item.GetImage(),
                Text = _item.Amount > 1 ? _item.Amount.ToString() : "",
                TextOffset = new Vector2(-15, 15),
                Font = GameConfig.Fonts["smallFont"]
            };
            //User wants to change amount consumed.
            _trackBar.ValueChanged += TrackBarValueChanged;

            // A plain item defaults to the whole stack. An ability-linked use defaults to zero, so
            // the player must pick an amount before OK returns DialogResult.OK.
            if (_ability == null)
            {
                _trackBar.Value = maximum;
                _amount = _item.Amount;
            }
            else
            {
                _trackBar.Value = 0;
                _amount = 0;
            }

            string title;
            if (_isHours)
                title = DbManager.FindMessage("SelectHours");
            else
                title = DbManager.FindMessage("SelectAmount");
            
            var stackPanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Items.Add(new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    VerticalAlignment = VerticalAlignment.Top,
                    Items =
                    {
                        Skin.Default.Create<Label>("white-label", c =>
                        {
                            c.Text = title;
                            c.Name = "Label";
                        }),
                        _itemImage,
                        _itemDesc,
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            IsVisible = _ability == null,
                            Items =
                            {
                                new Label("Quantity: "),
                                _amountTxtBx
                            }
                        },
                        (_levelLabel == null ? _levelLabel : _levelLabel),
                        _item.Amount > 1 ? _trackBar : null,
                        new Label()
                        {
                            Height = 10
                        },
                        stackPanel1
                    }
                });

            });

            Content = stackPanel;
        }

        /// <summary>
        /// Text that does not parse as an integer is ignored. A value above Max is replaced in the
        /// box by Max: with Max 250, typing 300 turns the text into "250". Any other value moves
        /// the track bar.
        /// </summary>
        private void AmountTextChanged(object sender, EventArgs e)
        {
            if (int.TryParse(_amountTxtBx.Text, out int amount))
            {
                if (amount > _trackBar.Max)
                    _amountTxtBx.Text = _trackBar.Max.ToString();
                else
                    if (_trackBar.Value != amount)
                    _trackBar.Value = amount;
            }
        }

        private void TrackBarValueChanged(object sender, EventArgs e)
        {
            // This guard ends the round trip. When the track bar moves, the text box is rewritten;
            // that text change sets the track bar to the same value, and the handler returns here.
            if (_amount == _trackBar.Value)
                return;
            _amount = _trackBar.Value;
            _amountTxtBx.Text = _amount.ToString();
            _itemImage.Text = _amount.ToString();
            // The descriptor is given a rebuilt item carrying the new amount rather than having
            // its existing item altered.
            var item1 = new Item(_itemDesc.Item1, _amount, _itemDesc.Item1.IsTradable);
            _itemDesc.Item1 = item1;
        }

        private void CancelClicked()
        {
            // Zeroing the amount makes the Item property report nothing chosen after a cancel.
            _amount = 0;
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        void OKClicked()
        {
            Hide();

            // Pressing OK with an amount of zero is reported as Cancel, so callers only act on a
            // positive amount.
            if (_amount > 0)
                DialogResult = DialogResult.OK;
            else
                DialogResult = DialogResult.Cancel;
        }

        public override void Hide()
        {
            base.Hide();
            // After hiding, the dialog removes itself from its parent's screen list. The null
            // check covers a dialog that was never attached to a parent.
            if (Parent != null)
                Parent.Screens.Remove(this);
        }
    }
}
