/*
 * Shows a scrollable list with one button for each string the caller passes in, and asks the
 * parent to confirm a choice before storing it in ItemName. Show calls LoadDialog before the base
 * Show, so the controls are rebuilt every time the dialog is shown. Picking an item opens an
 * OK/Cancel dialog on the parent. OK records the item and hides this dialog, and any other answer
 * shows the list again. Cancel and Escape set a Cancel result, hide the dialog and detach it from
 * its parent.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Gui.Serialization;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using System.Collections.Generic;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.Screens.Dialogs
{
    public class SelectionDialog : DialogScreen
    {
        public string ItemName { get; private set; }

        private List<string> _items;

        private string _title;

        private string _verifyText;

        /// <summary>
        /// When this list is given, it is read at the same index as _items, so it needs at least as
        /// many entries as _items.
        /// </summary>
        private List<TextureRegion2D> _images;

        public SelectionDialog(List<string> items, string title, string verifyText, List<TextureRegion2D> images = null)
        {
            _items = items;
            _title = title;
            _verifyText = verifyText;
            _images = images;
        }

        private void LoadDialog()
        {
            SliderPanel scrollPanel = new SliderPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Vertical,
                Size = new MonoGame.Extended.Size(250, GameConfig.GuiHeight - 150),
                Name = "ScrollPanel"
            };

            for (int i = 0; i < _items.Count; i++)
            {
                // Copying the item and image into locals inside the loop gives each Clicked lambda
                // its own values.
                var item = _items[i];
                // With no image list, the buttons show text only.
                var image = _images != null ? _images[i] : null;
                scrollPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = item;
                    c.Size = new MonoGame.Extended.Size(240, 48);
                    c.Image = image;
                    c.Clicked += (sender, args) => ItemSelected(sender, args);
                }));
            }
            StackPanel crBack = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = _title;
                        c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                        c.Height = 50;
                    }),
                    scrollPanel,
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Cancel");
                        c.Size = new MonoGame.Extended.Size(80, 48);
                        c.Clicked += (sender, args) => Cancel();
                    })
                }
            };

            Content = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Items.Add(crBack);

            });
        }

        /// <summary>
        /// The controls are built here and not in the constructor, so each Show starts from a fresh
        /// control tree.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Hide();
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        private async void ItemSelected(object sender, System.EventArgs e)
        {
            SliderPanel scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            // While the panel reports IsSliding, the click is ignored, so a press that is part of
            // scrolling does not pick an item.
            if (scrollPanel.IsSliding)
                return;

            Button btn = (Button)sender;
            // The button's text is the item string, so that text is what gets confirmed and
            // stored.
            string itemName = btn.Text;

            // Each "[item]" in the prompt is replaced with the chosen text. For example, "Buy
            // [item]?" with the item Sword becomes "Buy Sword?".
            if (await Parent.ShowDialog(_verifyText.Replace("[item]", itemName), DialogType.OK_Cancel) == DialogResult.OK)
            {
                ItemName = itemName;
                DialogResult = DialogResult.OK;
                // Unlike Cancel, this path only hides the dialog and leaves it in Parent.Screens.
                Hide();
            }
            else
                Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
        }
    }
}
