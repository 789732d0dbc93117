/*
 * Displays stored rules text in a dialog sized to the full GUI area, under a rules heading and
 * above a Back button. The layout is built only when Show runs, through LoadRules. Back removes
 * the dialog and shows ReturnScreen, while Escape hides and removes it without showing another
 * screen; both set a Cancel result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;

namespace Fenmevan.Gui.Dialogs
{
    public class RulesDialog : DialogScreen
    {
        private string _text;


        /// <summary>
        /// Only stores the text; no content exists until Show calls LoadRules.
        /// </summary>
        public RulesDialog(string text)
        {
            _text = text;
            Name = "RulesDialog";
        }

        private void LoadRules()
        {
           // The label spans the GUI width less 20, with a uniform margin of 5.
           var content = new Label
            {
                Name = "DescLabel",
                Text = _text,
                AutoFit = true,
                TextColor = Color.White,
                Width =GameConfig.GuiWidth -20,
                Margin = new MonoGame.Extended.Thickness(5),
                HorizontalTextAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Left
            };

            // The text panel takes the GUI height less 80; the dialog is GuiHeight tall, so that
            // remainder is shared by the heading and the Back button.
            var infobox =new SliderPanel
                {
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Height = GameConfig.GuiHeight -80
                };
            infobox.Items.Add(content);
             
            var closeButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new MonoGame.Extended.Size(90, 48);
                c.BackgroundColor = Color.Red;
                c.Clicked += (sender, args) => Back();
            });

            var label = Skin.Default.Create<StackPanel>("stack-panel", c =>
            {
                c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
                {
                    d.Text = DbManager.FindMessage("Rules");
                }));
            });

            var contentControl = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size =new MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            contentControl.Items.Add(label);
            contentControl.Items.Add(infobox);
            contentControl.Items.Add(closeButton); 

			Content = contentControl;
		}

        private void Back()
        {
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            // ReturnScreen must be assigned before the button is clicked; unlike Cancel, this path
            // does not call Hide.
            ReturnScreen.Show();
        }
        private void Cancel()
        {
            Hide();
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
        }

        private void Help()
        {
            // Showing again rebuilds the whole layout through the Show override.
            Show();
        }

        public override void Show()
        {
            LoadRules();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            switch (args.Key)
            {
            
                case Keys.Escape:
                    Cancel();

                    break;
            }

            base.OnKeyPressed(args);
        }
    }
}
