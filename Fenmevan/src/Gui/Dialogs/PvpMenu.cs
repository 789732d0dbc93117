/*
 * Shows a menu of PvP topics in which each button opens a dialogue picked by a fixed numeric id
 * and returns to the menu when that dialogue ends. The controls are rebuilt on every `Show`.
 * Cancel, from the button or from Escape, first plays the dialogue with id 46 and only then closes
 * the menu and removes it from its parent.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Screens;
using Fenmevan.Screens.Dialogs;
using System.Collections.Generic;

namespace Fenmevan.Gui.Dialogs
{
    public class PvpMenu : DialogScreen
    {
        private Microsoft.Xna.Framework.Game _game;
        public PvpMenu(Microsoft.Xna.Framework.Game game)
        {
            _game = game;
            Name = "PvpMenu";
        }

        private void LoadDialog()
        {
            // Maps localized button text to a dialogue id; if two messages resolve to the same
            // text, the initializer throws on the duplicate key.
            var dialogDatas = new Dictionary<string, int>()
            {
                { DbManager.FindMessage("BriefSummary"), 41 },
                { DbManager.FindMessage("PvPSettings"), 42 },
                { DbManager.FindMessage("PvPAuras"), 43 },
                { DbManager.FindMessage("BehaviorPoints"), 44 },
                { DbManager.FindMessage("Example"), 45 }
            };

            var scrollPanel = new SliderPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Vertical,
                Size = new MonoGame.Extended.Size(250, GameConfig.GuiHeight - 150),
                Name = "ScrollPanel"
            };

            foreach (var kv in dialogDatas)
            {
                scrollPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = kv.Key;
                    c.Size = new MonoGame.Extended.Size(240, 48);
                    // Each button's handler captures its own entry's id, because C# makes a new
                    // `foreach` variable on each pass.
                    c.Clicked += (object sender, System.EventArgs args) => ItemSelected(kv.Value);
                }));
            }

            var breaker = new StackPanel()
            {
                Orientation = Orientation.Vertical
            };

            breaker.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("PvpTopics");
                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                c.Height = 50;
            }));

            breaker.Items.Add(scrollPanel);
            breaker.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Cancel");
                c.Size = new MonoGame.Extended.Size(80, 48);
                c.Clicked += (object sender, System.EventArgs args) => Cancel();
            }));

            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });
            panel.Items.Add(breaker);
            Content = panel;
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// The menu is hidden while the closing dialogue plays and is removed after it ends.
        /// </summary>
        private async void Cancel()
        {
            var dialogData = DbManager.FindDialog(46);
            // When dialogue 46 is missing, nothing happens and the menu stays open.
            if (dialogData == null)
                return;

            var gs = _game.Services.GetService<GuiSystem>();
            var dialog = new DialogueDialog(_game, dialogData);
            dialog.ReturnScreen = this;
            Hide();

            gs.Screens.Add(dialog);
            await dialog.ShowDialog();
            // Marks the result as Cancel before removing the screen so callers waiting on the
            // dialog see it.
            DialogResult = DialogResult.Cancel;
            base.Hide();
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        /// <summary>
        /// Opens the dialogue for the chosen id with this menu as its `ReturnScreen`, then shows
        /// the menu again once it ends.
        /// </summary>
        private async void ItemSelected(int value)
        {
            var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            // A click that ends a drag of the scroll panel does not open a topic.
            if (scrollPanel.IsSliding)
                return;

            var dialogData = DbManager.FindDialog(value);
            // An unknown id leaves the menu as it is.
            if (dialogData == null)
                return;

            var gs = _game.Services.GetService<GuiSystem>();
            var dialog = new DialogueDialog(_game, dialogData);
            dialog.ReturnScreen = this;
            Hide();

            gs.Screens.Add(dialog);
            await dialog.ShowDialog();
            // `Show` rebuilds every control through `LoadDialog` before the menu reappears.
            Show();
        }

        /// <summary>
        /// Escape runs the same closing path as the Cancel button, and key presses are not passed
        /// on to the base handler.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
        }
    }
}
