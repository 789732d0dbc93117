/*
 * Shows one item in an ItemDescriptorControl above a single confirm button, on a dark grey
 * background. The layout is built in Show rather than in the constructor. As a result, a
 * DialogType set after construction still decides whether the button reads Yes or OK. Enter or the
 * button sets DialogResult to OK and removes the dialog from its parent. Escape goes through Hide,
 * which sets Cancel, removes the dialog and shows ReturnScreen.
 */
namespace Fenmevan.Screens.Dialogs
{
    using MonoGame.Extended;
    using MonoGame.Extended.Gui;
    using MonoGame.Extended.Gui.Controls;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using MonoGame.Extended.Input.InputListeners;
    using Fenmevan.Gui.Controls;
    using Fenmevan.WorldContent;
    using Fenmevan.Database;

    internal class ItemDescriptionDialog : DialogScreen
    {
        private Game _game;
        private Item _item;

        /// <summary>
        /// Only Yes_No makes a difference: it changes the button caption to Yes, and every other
        /// value shows OK. The value is read each time Show builds the layout.
        /// </summary>
        public DialogType DialogType { get; set; }

        public ItemDescriptionDialog(Game game, Item item)
        {
            _game = game;
            _item = item;
        }

        private void LoadDialog()
        {
            BackgroundColor = new Color(45, 45, 45, 255);
            // The control has a fixed 240 by 240 size, and the item is handed to it through Item1.
            var itemControl = new ItemDescriptorControl(_game) { Size = new MonoGame.Extended.Size(240, 240) };
            itemControl.Item1 = _item;

            Button okBtn;

            okBtn = Skin.Default.Create<Button>(
               "square-button", c =>
               {
                   c.Text = DialogType == DialogType.Yes_No ? DbManager.FindMessage("Yes") : DbManager.FindMessage("OK");
                   c.Size = new MonoGame.Extended.Size(75, 48);
                   c.Margin = new Thickness(1);
                   c.Clicked += (sender, args) => OKClicked();
               });

            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                        {
                            okBtn
                        }
            };

            var stackTopPanel =
                new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    BackgroundColor = new Color(45, 45, 45),
                    Items =
                    {
                       itemControl,
                      buttonPanel
                    }
                };

            Content = Skin.Default.Create<StackPanel>(
                    "dialog",
                    c =>
                    {
                    })
                .Add(stackTopPanel);
        }

        private void CancelClicked()
        {
            Hide();
        }

        private void OKClicked()
        {
            DialogResult = DialogResult.OK;
            // Unlike Hide, confirming does not show ReturnScreen.
            if (Parent != null) Parent.Screens.Remove(this);
        }

        public override void Hide()
        {
            base.Hide();

            // Cancel is set after base.Hide, so every call to Hide ends with DialogResult set to
            // Cancel.
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            if (ReturnScreen != null) ReturnScreen.Show();
        }

        public override void Show()
        {
            // Each Show builds new controls and replaces Content, picking up the current
            // DialogType and item.
            LoadDialog();

            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            // Only Enter and Escape are handled. Other keys do nothing here, and base.OnKeyPressed
            // is not called.
            if (e.Key == Keys.Enter)
                OKClicked();
            else if (e.Key == Keys.Escape)
                CancelClicked();
        }
    }
}
