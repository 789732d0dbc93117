/*
 * Asks the player to confirm destroying an item and how much of it. The whole layout is built once
 * in the constructor. A track bar running from 0 to the item's amount sets Amount, which starts at
 * the full stack. For upgradable, non-equippable items with an upgrade level above 1, the bar is
 * hidden, Amount is fixed at 1, and the message lists three material totals summed over the item's
 * upgrade levels. Destroy sets OK only when Amount is above zero. Cancel and Hide set Cancel.
 * Either path removes the dialog from its parent's screens.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using System;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;

namespace Fenmevan.Gui.Dialogs
{
    public class DestroyItemDialog : DialogScreen
    {
        Item _item = null;
        Image _itemImage = null;
        TrackBar _trackBar = null;
        int _amount = 0;
        Game _game;

        /// <summary>
        /// The caller reads this after an OK result. It is 1 in the upgraded-item case.
        /// </summary>
        public int Amount
        {
            get
            {
                return _amount;
            }
        }

        public DestroyItemDialog (Item Item, Game game)
        {
            _game = game;
            _item = Item;
            this.LoadDialog();
        }

        void LoadDialog()
        {
            Button cancelButton = Skin.Default.Create<Button>("square-button", d =>
           {
               d.Text = DbManager.FindMessage("Cancel");
               d.Size = new Size(75, 48);
               d.Margin = new Thickness(1);
               d.HorizontalAlignment = HorizontalAlignment.Left;
               d.Clicked += (object sender, EventArgs args) => CancelClicked();
           });
            var buttonsPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            buttonsPanel.Items.Add(cancelButton);
            // An empty spacer label 100 wide separates the Cancel and Destroy buttons.
            buttonsPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Width = 100;
            }));
            buttonsPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("Destroy");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);
                c.HorizontalAlignment = HorizontalAlignment.Right;
                c.Clicked += (object sender, EventArgs args) => OKClicked();
                c.BackgroundColor = Microsoft.Xna.Framework.Color.Red;
            }));

            _trackBar = new TrackBar() { Size = new Size(200,30), VerticalAlignment = VerticalAlignment.Top, Orientation = Orientation.Horizontal, Min = 0, Max = _item.Amount };
            var itemDescriptor = new ItemDescriptorControl(_game) { Size = new Size(150,150), Item1 = _item};

            _itemImage = new MonoGame.Extended.Gui.Controls.Image() { Size = new Size(50, 50), Image = _item.GetImage(), Text = (_item.Amount > 1) ? _item.Amount.ToString() : "", TextOffset = new Microsoft.Xna.Framework.Vector2(-15, 15), Font = GameConfig.Fonts["smallFont"] };
            _trackBar.ValueChanged += TackBarValueChanged;

            // _amount is assigned directly, so it holds the full stack whether or not setting
            // Value raises ValueChanged.
            _trackBar.Value = _item.Amount;
            _amount = _item.Amount;

            var label1 = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("DestroyItem");
                c.Name = "Label";
                c.AutoFit = true;
                c.Width = 200;
            });

            // Upgraded items are destroyed as a single unit, and the message shows materials
            // instead of a count.
            if(_item.IsUpgradable && !_item.IsEquippable && _item.Upgrade > 1)
            {
                _trackBar.IsVisible = false;
                _amount = 1;
                _itemImage.Text = "";
                int mat1 = 0; int mat2 = 0; int mat3 = 0;
                // The loop covers levels 1 to Upgrade−1. r is the 1-based group of five and k the
                // position within it. For example, i=3 gives r=1, k=3; i=6 gives r=2, k=1; i=10
                // gives r=2, k=5. The first three mats of each fetched upgrade are added to the
                // totals.
                for (int i = 1; i < _item.Upgrade; i++)
                {
                    var r = (int)Math.Ceiling(((float)i / 5));
                    var k = (short)((int)(i - (((int)Math.Ceiling(((float)i / 5)) - 1) * 5)));
                    var u = DbManager.GetUpgrade(r, k);
                    mat1 += (int)u.mats[0];
                    mat2 += (int)u.mats[1];
                    mat3 += (int)u.mats[2];
                }
                // The placeholders [x], [y] and [z] in the message receive the three material
                // totals.
                var text = DbManager.FindMessage("DestroyRune").Replace("[x]", mat1.ToString()).Replace("[y]", mat2.ToString()).Replace("[z]", mat3.ToString());
                // Replaces the default label, so only the material message is added to the panel.
                label1 = Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = text;
                    c.Name = "Label";
                    c.AutoFit = true;
                    c.Width = 200;
                });
            }

            var stackPanel = new StackPanel() { Orientation = Orientation.Vertical };
            stackPanel.VerticalAlignment = VerticalAlignment.Top;
            stackPanel.Items.Add(label1);
            stackPanel.Items.Add(_itemImage);
            stackPanel.Items.Add(itemDescriptor);
            // The bar is added only for stacks of more than one, since a single item needs no
            // amount choice.
            if (_trackBar.Value > 1) stackPanel.Items.Add(_trackBar);
            stackPanel.Items.Add(buttonsPanel);

            var stackPanelDialog = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });
            stackPanelDialog.Items.Add(stackPanel);

            this.Content = stackPanelDialog;

        }

        void TackBarValueChanged(object sender, EventArgs e)
        {
            _amount = _trackBar.Value;
            // After any move the image shows the chosen number, including 0 or 1, unlike the empty
            // text shown initially for single items.
            _itemImage.Text = _amount.ToString();
        }

        void CancelClicked()
        {
            this.Hide();
        }

        void OKClicked()
        {
            // Choosing zero yields Cancel even though Destroy was pressed.
            if (_amount > 0) DialogResult = DialogResult.OK;
            else DialogResult = DialogResult.Cancel;

            // Removes the dialog directly instead of calling Hide, because Hide would overwrite
            // the result with Cancel.
            if (this.Parent != null) this.Parent.Screens.Remove(this);
        }

        public override void Hide()
        {
            base.Hide();
            // The result is forced to Cancel after the base Hide, so any path that reaches Hide
            // reports Cancel.
            DialogResult = DialogResult.Cancel;
            if (this.Parent != null) this.Parent.Screens.Remove(this);
        }
    }
}
