/*
 * Builds a full-screen credits dialog from the database each time it is shown. Credit records are
 * grouped by category into a vertical list inside a scrolling panel, with a row holding a close
 * button below. Show rebuilds the content before calling the base Show, so the list reflects
 * whatever the database returns at that moment. Both the close button and the Escape key go
 * through Hide, which sets a Cancel result and removes the dialog from its parent's screen list.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;
using System.Linq;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;

namespace Fenmevan.Gui.Dialogs
{
    public class CreditsDialog : DialogScreen
    {
        public CreditsDialog()
        {
            this.Name = "CreditsScreen";
        }

        /// <summary>
        /// Replaces Content with freshly built controls, so the controls from any earlier Show are
        /// discarded.
        /// </summary>
        void LoadScreen()
        {
            var controls = new StackPanel() { Orientation = Orientation.Horizontal };
            controls.Size = new Size(GameConfig.GuiWidth, 50);
            controls.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Close");
                c.Clicked += Back;
                c.Size = new Size(75, 48);
                c.BackgroundColor = Microsoft.Xna.Framework.Color.Red;
            }));

            var credits = new StackPanel() { Orientation = Orientation.Vertical };
            var data = DbManager.GetCredits();
            // Distinct keeps categories in order of first appearance, so records with categories
            // A, B, A give headings A then B.
            var categories = data.Select(s => s.category).Distinct().ToArray();
            foreach (var category in categories)
            {
                credits.Items.Add(new Label() { Text = category.ToUpper() });
                credits.Items.Add(new LineControl() { Size = new Size(320, 2), BackgroundColor = Microsoft.Xna.Framework.Color.Black });
                // Scans every record once per category, so each record lands under its own
                // heading.
                foreach (var cred in data)
                    if (cred.category == category)
                    {
                        var textLabel = new Label() { Text = cred.name + " - " + cred.comments, AutoFit = true, Width = GameConfig.GuiWidth - 10 };
                        credits.Items.Add(textLabel);
                    }
                // An empty label 20 high leaves a gap between category groups.
                credits.Items.Add(new Label() { Height = 20 });
            }

            // The height leaves 60 pixels below the list for the 50-high button row.
            var scrollPanel = new SliderPanel() { Name = "ScrollPanel", Orientation = Orientation.Vertical, Height = GameConfig.GuiHeight - 60 };

            scrollPanel.Items.Add(credits);
            var stackPanelDialog = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });
            stackPanelDialog.Items.Add(scrollPanel);
            stackPanelDialog.Items.Add(controls);

            this.Content = stackPanelDialog;
            
        }

        private void Back(object sender, EventArgs e)
        {
            this.Hide();
        }

        public override void Show()
        {
            LoadScreen();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape closes the dialog before the base class handles the key.
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape) this.Hide();
            base.OnKeyPressed(args);
        }

        public override void Hide()
        {
            this.DialogResult = DialogResult.Cancel;
            // The parent check lets Hide run on a dialog that is not attached to any screen.
            if (this.Parent != null) this.Parent.Screens.Remove(this);
            base.Hide();
        }
    }
}
