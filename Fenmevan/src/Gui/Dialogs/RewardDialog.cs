/*
 * Shows a reward popup in one of two layouts: an item built from a reward id and amount, or a skin
 * shown with an atlas icon. Each constructor stores its input and builds the layout once, and Show
 * rebuilds it from the stored fields, preferring the item when one exists. Both layouts nest a
 * heading, a fixed-size canvas and an OK button row inside a skinned dialog panel. Confirming sets
 * an OK result, hides the dialog and removes it from its parent's screens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using MonoGame.Extended.TextureAtlases;


namespace Fenmevan.Gui.Dialogs
{
    public class RewardDialog : DialogScreen
    {
        /// <summary>
        /// Set only by the item constructor; when non-null, Show rebuilds the item layout.
        /// </summary>
        private Item _item;
        private SkinTypes _skin;
        private string _icon;

        /// <summary>
        /// Wraps the reward id and amount in a new Item so the shared item layout can name and
        /// display it.
        /// </summary>
        public RewardDialog(Game game, short reward, int rewardAmount)
        {
            _item = new Item(game, 0, reward, rewardAmount);
            Name = "RewardDialog";
            LoadDialog(_item);
        }

        /// <summary>
        /// Leaves _item null, so Show takes the skin branch and rebuilds with the stored skin and
        /// icon name.
        /// </summary>
        public RewardDialog(Game game, SkinTypes skin, string rewardicon)
        {
            _skin = skin;
            _icon = rewardicon;
            Name = "RewardDialog";
            LoadDialog(_skin, rewardicon);
        }

        private void LoadDialog(SkinTypes skin, string rewardicon)
        {
            // The canvas width is three eighths of the GUI width less 10; with a GuiWidth of 800
            // that is 3*800/8 - 10 = 290, at a fixed height of 170.
            var panel = new StackPanel
            {
                Name = "RewardCanvas",
                Size = new MonoGame.Extended.Size((3 * GameConfig.GuiWidth / 8) - 10, 170),
                Orientation =Orientation.Vertical
            };

            if (skin != null)
            {
                // The icon name is looked up in the shared texture atlas and drawn together with
                // the skin on one item button.
                var region = GameConfig.Atlas.GetRegion(rewardicon);
                var skinButton = new ItemButton(skin, region);
                panel.Items.Add(skinButton);
            }

            var title = DbManager.FindMessage("Reward");
            var itemPanel = new StackPanel { Orientation = Orientation.Vertical }; 
            itemPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = title;
                c.Name = "Label";
            }));
            itemPanel.Items.Add(panel);
            var controls = itemPanel.Items;
            var button = new StackPanel { Orientation = Orientation.Horizontal }; 

            button.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new MonoGame.Extended.Size(80, 48);
                c.HorizontalAlignment = HorizontalAlignment.Right;
                c.Clicked += (sender, args) => OK();
            }));
            controls.Add(button);

            // Assigning Content replaces the layout an earlier call built, so repeated Show calls
            // don't stack panels.
            var dialog = Skin.Default.Create<StackPanel>("dialog", c => { });
            dialog.Items.Add(itemPanel);
            Content = dialog;
        }

        private void LoadDialog(Item item)
        {
            var panel = new StackPanel
            {
                Name = "RewardCanvas",
                Size = new MonoGame.Extended.Size((3 * GameConfig.GuiWidth / 8) - 10, 170),
                Orientation =Orientation.Vertical
            };

            if (item != null)
            {
                var name = new Label(item.Data.className) { TextColor = Color.Black };
                var itemButton = new ItemButton(item);
                panel.Items.Add(name);
                panel.Items.Add(itemButton);
            }

            var title = DbManager.FindMessage("QuestReward");

            // Ids 1 through 7 switch the heading to the purchase message; for example Id 3 reads
            // as a purchase, while Id 0 or 8 keeps the quest reward heading.
            if (item.Id > 0 && item.Id < 8) title = DbManager.FindMessage("Purchase");

            var itemPanel = new StackPanel { Orientation = Orientation.Vertical };
            itemPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = title;
                c.Name = "Label";
            }));
            itemPanel.Items.Add(panel);
            var controls = itemPanel.Items;
            var button = new StackPanel { Orientation = Orientation.Horizontal } ;

            button.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("OK");
                c.Size = new MonoGame.Extended.Size(80, 48);
                c.HorizontalAlignment = HorizontalAlignment.Right;
                c.Clicked += (sender, args) => OK();
            }));
            controls.Add(button);

            var dialog = Skin.Default.Create<StackPanel>("dialog", c => { });
            dialog.Items.Add(itemPanel);
            Content = dialog;
        }

        private void OK()
        {
            // The result is set before the dialog is hidden and dropped, and removal is skipped
            // when no parent is attached.
            DialogResult = DialogResult.OK;
            Hide();
            if (Parent != null) Parent.Screens.Remove(this);
        }

        public override void Show()
        {
            if (_item != null)
                LoadDialog(_item);
            else if (_skin != null && _icon != null) LoadDialog(_skin, _icon);

            base.Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            switch (args.Key)
            {
                case Keys.Space:
                case Keys.Enter:
                    OK();
                    break;
                // Escape confirms too, so every key that closes this dialog reports OK.
                case Keys.Escape:
                    OK();

                    break;
            }

            base.OnKeyPressed(args);
        }
    }
}
