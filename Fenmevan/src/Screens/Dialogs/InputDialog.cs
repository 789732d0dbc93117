/*
 * Asks the user for a line of text. The constructor stores the game, the prompt and a maximum
 * length, then builds a prompt label, a text box and Cancel and OK buttons whose captions come
 * from DbManager.FindMessage. Typing turns the text red when it has invalid characters, but only
 * under the default limit. OK checks the input. If the check fails, it shows a message through the
 * parent, then rebuilds and reshows this dialog. If it passes, it stores Result, sets DialogResult
 * to OK, shows ReturnScreen and removes itself from the parent.
 */
namespace Fenmevan.Screens.Dialogs
{
    using MonoGame.Extended;
    using MonoGame.Extended.Gui;
    using MonoGame.Extended.Gui.Controls;
    using Microsoft.Xna.Framework;
    using Fenmevan.Database;
    using Fenmevan.Utils;
    using EventArgs = System.EventArgs;

    internal class InputDialog : DialogScreen
    {
        public string Result { get; private set; }

        public bool AlphaNumericOnly { get; internal set; }

        private string _message;
        private FenmevanGame _game;
        /// <summary>
        /// Besides capping the text length, _maxLength acts as a switch. Only the default of 12
        /// turns on the character checks in TextChanged and OKClicked; any other limit skips them.
        /// </summary>
        private int _maxLength;

        public InputDialog(FenmevanGame game, string message = "", int maxlength = 12)
        {
            _game = game;
            _message = message;
            _maxLength = maxlength;
            LoadDialog();
        }

        private void LoadDialog()
        {
            var descTextbox =
                Skin.Default.Create<TextBox>(
                    "text-box", c =>
                    {
                        c.Name = "textBox";
                        c.Size = new MonoGame.Extended.Size(250, 36);
                        // This matches the check in OKClicked, which rejects input shorter than 3
                        // characters once line endings are removed.
                        c.MinLength = 3;
                        c.MaxLength = _maxLength;
                        c.TextColor = Color.White;
                        c.TextChanged += TextChanged;
                        // A pointer press passes this text box and the event args to
                        // _game.OnShowKeyboard.
                        c.PointerDown += (object sender, PointerEventArgs args) => _game.OnShowKeyboard(c, args);
                    });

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
                            }),
                        descTextbox,
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Items =
                            {
                                Skin.Default.Create<Button>(
                                    "square-button", c =>
                                    {
                                        c.Text = DbManager.FindMessage("Cancel");
                                        c.Size = new MonoGame.Extended.Size(75, 48);
                                        c.Margin = new Thickness(1);
                                        c.Clicked += (sender, args) => CancelClicked();
                                    }),

                                Skin.Default.Create<Button>(
                                    "square-button", c =>
                                    {
                                        c.Text = DbManager.FindMessage("OK");
                                        c.Size = new MonoGame.Extended.Size(75, 48);
                                        c.Margin = new Thickness(1);
                                        c.Clicked += (sender, args) => OKClicked();
                                    })
                            }
                        }
                    }
                };

            Content = Skin.Default.Create<StackPanel>(
                    "dialog",
                    c =>
                    {
                        // Moves the dialog up by a quarter of GameConfig.GuiHeight. For example,
                        // with a height of 720 the offset is (0, -180).
                        c.Offset = new Vector2(0, -GameConfig.GuiHeight / 4);
                    })
                .Add(stackTopPanel);
        }

        private void TextChanged(object sender, EventArgs e)
        {
            var control = (TextBox)sender;

            // Empty text leaves the colour as it was. So if the box turned red for an invalid
            // entry and is then cleared, it stays red until new text is typed.
            if (string.IsNullOrEmpty(control.Text)) return;
            if (_maxLength == 12)
            {
                if (!Utility.HasValidCharacters(control.Text))
                    control.TextColor = Color.Red;
                else
                    control.TextColor = Color.White;
            }
        }

        private void CancelClicked()
        {
            DialogResult = DialogResult.Cancel;
            // Cancel leaves Result unchanged and only removes the dialog from its parent. It does
            // not show ReturnScreen.
            if (Parent != null) Parent.Screens.Remove(this);
        }

        private async void OKClicked()
        {
            var txtBox = FindControl<TextBox>("textBox");
            // Line endings are stripped before any check, so both the character test and the
            // length test see only the remaining text.
            var input = txtBox.Text.RemoveLineEndings();

            if (!input.HasValidCharacters() && _maxLength == 12)
            {
                // The handler waits for the parent's message dialog. If that returns OK,
                // LoadDialog replaces Content with a new empty text box, so the typed text is
                // lost. Show then displays this dialog again.
                var dia = await Parent.ShowDialog(DbManager.FindMessage("InvalidChar"), DialogType.OK);
                if (dia == DialogResult.OK)
                    LoadDialog();
                Show();
                return;
            }

            // This runs after the character test, so input that is both invalid and too short
            // reports only InvalidChar. For example, "ab" under the default limit fails here with
            // NameShort.
            if (input.Length < 3)
            {
                var dia = await Parent.ShowDialog(DbManager.FindMessage("NameShort"), DialogType.OK);
                if (dia == DialogResult.OK)
                    LoadDialog();
                Show();
                return;
            }

            // Result is set only on this path, after both checks pass.
            Result = input;
            DialogResult = DialogResult.OK;
            if (ReturnScreen != null) ReturnScreen.Show();
            if (Parent != null) Parent.Screens.Remove(this);
        }
    }
}
