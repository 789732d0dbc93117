/*
 * Shows a message with no buttons: the constructor stores the text and at once builds a vertical
 * panel holding one centred, auto-fitting label 350 wide, placed inside a panel styled "dialog".
 * Hiding the screen removes it from its parent's screen list before the base hide runs.
 */
namespace Fenmevan.Screens.Dialogs
{
    using MonoGame.Extended.Gui;
    using MonoGame.Extended.Gui.Controls;

    internal class InfoDialog : Screen
    {
        private string _message;

        public Screen ReturnScreen { get; set; }

        public InfoDialog(string message)
        {
            _message = message;
            LoadDialog();
        }

        private void LoadDialog()
        {
            var stackTopPanel =
                new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        Skin.Default.Create<Label>(
                            "white-label",
                            c =>
                            {
                                c.Text = _message;
                                c.AutoFit = true;
                                c.Width = 350;
                                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                                c.Name = "Label";
                            })
                    }
                };

            Content =
                Skin.Default.Create<StackPanel>(
                    "dialog",
                    c =>
                    {
                    }).Add(stackTopPanel);
        }

        public override void Hide()
        {
            // The screen is removed from Parent.Screens before base.Hide. The removal is skipped
            // when the screen was never added to a parent.
            if (Parent != null) Parent.Screens.Remove(this);
            base.Hide();
        }
    }
}
