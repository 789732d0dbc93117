/*
 * Shows a dialog with a character's portrait, name, stats and abilities in a scrolling panel above
 * a Back button. Show rebuilds the whole layout from Character each time before showing, so a
 * Character assigned between shows takes effect. Back, Escape and Enter all go through
 * CloseClicked, which removes the dialog from its parent and shows ReturnScreen.
 */
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;

namespace Fenmevan.Screens.Dialogs
{
    class StatsDialog : DialogScreen
    {
        private Microsoft.Xna.Framework.Game _game;

        /// <summary>
        /// Read only when LoadDialog runs, at each Show.
        /// </summary>
        public ICharacter Character { get; set; }

        public StatsDialog(Microsoft.Xna.Framework.Game game, ICharacter character)
        {
            _game = game;
            Character = character;
            Name = "CharacterStatsDialog";
        }

        private void LoadDialog()
        {
            // The portrait is drawn at twice the texture size, e.g. 24 x 32 becomes 48 x 64.
            var texture = Character.Appearance.GetImage();
            var tHead = new MonoGame.Extended.Gui.Controls.Image
            {
                Size = new MonoGame.Extended.Size(texture.Width * 2, texture.Height * 2),
                BackgroundRegion = texture,
            };

            var stats = new StatsControl(_game, Character) { Height = 220 };
            // Allows 20 units per ability, e.g. 5 abilities gives 100; with none the control has
            // zero height.
            var abilities = new AbilitiesControl(_game, Character) { Height = Character.Abilities.Count * 20 };

            var btnClose = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new MonoGame.Extended.Size(75, 48);
                c.Margin = new MonoGame.Extended.Thickness(1);
                c.Clicked += (sender, args) => CloseClicked();
            });

            var bottomStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items = { btnClose }
            };

            var header = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    tHead,
                    new Label{Height=30 },
                    Skin.Default.Create<Label>("black-label", c=>
                    {
                       c.Text = Character.Name;
                    }),
                    stats,
                    abilities
                }
            };
            // Leaves 60 units of GuiHeight for the Back button row, which is 48 tall plus a 1-unit
            // margin on each side.
            var SliderList = new SliderPanel
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Vertical,
                Height = GameConfig.GuiHeight - 60,
                Margin = new MonoGame.Extended.Thickness(4),
                Items = {
                    header
                 }
            };

            var sub = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });
            sub.Items.Add(SliderList);
            sub.Items.Add(bottomStack);
            Content = sub;
        }

        private void CloseClicked()
        {
            // Every close counts as Cancel; the null checks let it run when the dialog has no
            // parent or no return screen.
            DialogResult = DialogResult.Cancel;
            if (Parent != null)
                Parent.Screens.Remove(this);
            if (ReturnScreen != null)
                ReturnScreen.Show();
        }

        public override void Show()
        {
            // Content is rebuilt on every Show, replacing the previous layout.
            LoadDialog();
            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            // Escape and Enter both close; other keys do nothing here.
            if (e.Key == Keys.Escape || e.Key == Keys.Enter)
                CloseClicked();
        }
    }
}
