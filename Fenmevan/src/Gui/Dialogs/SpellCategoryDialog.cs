/*
 * Builds a menu of spell categories as a wrapped grid of icon buttons, one per category that has
 * at least one non-passive spell in the spell database. The layout is rebuilt by LoadScreen both
 * in the constructor and on every Show. Clicking a category hides this screen and opens a
 * SpellBuyDialog for that category, with this screen as its return screen. Back, Escape and Close
 * remove the screen from its parent and re-show whatever ReturnScreen holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System.Linq;
using System;

namespace Fenmevan.Gui.Dialogs
{
    public class SpellCategoryDialog : DialogScreen
    {
        public Game Game { get; set; }
        /// <summary>
        /// Builds the layout at once, so Content exists before the first Show, which rebuilds it
        /// again.
        /// </summary>
        public SpellCategoryDialog(Game game)
        {
            Game = game;
            Name = "SpellCategoryDialog";          
            LoadScreen();
        }
        private void LoadScreen()
        {
            // Drops the previous layout, since the whole tree is recreated on each call.
            Content = null;
            HeaderControl header = new HeaderControl(DbManager.FindMessage("Spells"));
            var content = Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight); });
            StackPanel verticalPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight - 40)
            };
            var scrollPanel = new SliderPanel { Name = "ScrollPanel", Orientation = Orientation.Vertical, Margin = new Thickness(2), Height = GameConfig.GuiHeight - 90, Width = GameConfig.GuiWidth };
            StackPanel horStackPanel = new StackPanel { Name = "horStackPanel", Orientation = Orientation.Horizontal, Margin = new Thickness(2), Height = 110, Width = GameConfig.GuiWidth - 10 };
            StackPanel verStackPanel = new StackPanel { Name = "verStackPanel", Orientation = Orientation.Vertical, Margin = new Thickness(2), Height = GameConfig.GuiHeight - 110 };
            // Categories come from all spells; a category whose spells are all passive is filtered
            // out inside the loop.
            var cats = DbManager.Spells.Select(f => f.category).Distinct();
            int curWidth = 0;
            foreach (var cat in cats)
            {
                var spells = DbManager.Spells;
                var num = spells.Count(f => f.category == cat && !f.passive);
                // Skips categories with no non-passive spells, so no button is made for them.
                if (num <= 0) continue;
                {
                    // The category name doubles as the button text and the Tag that
                    // CategoryClicked reads back.
                    var button = new Button { Text = cat, Image = GetImage(cat), ImageSize = new Size2(64f, 64f), BackgroundColor = Color.Transparent, VerticalImageAlignment = VerticalAlignment.Top, VerticalTextAlignment = VerticalAlignment.Bottom, Margin = new Thickness(5), Size = new Size(100, 100), Tag = cat };
                    button.Clicked += (sender, args) => CategoryClicked(sender, args);
                    // Each button takes 100 plus its margin of 5 on each side, 110 in total; with
                    // a row width of 470, four buttons fill 440 and a fifth (550) starts a new
                    // row.
                    if (curWidth + button.Width + button.Margin.Width > horStackPanel.Width)
                    {
                        // Stores the full row before replacing it, then seeds the new row with the
                        // button that did not fit.
                        verStackPanel.Items.Add(horStackPanel);
                        horStackPanel = new StackPanel { Name = "horStackPanel", Orientation = Orientation.Horizontal, Margin = new Thickness(2), Height = 110, Width = GameConfig.GuiWidth - 10 };
                        horStackPanel.Items.Add(button);
                        curWidth = button.Width + button.Margin.Width;
                    }
                    else
                    {
                        horStackPanel.Items.Add(button);
                        curWidth += button.Width + button.Margin.Width;
                    }
                }
            }
            // Adds the last row, which the loop never stores; it is empty only when no category
            // was added.
            if (horStackPanel.Items.Count > 0)
                verStackPanel.Items.Add(horStackPanel);
            // Sizes the column at 110 per row, matching each row's height, so the scroll panel
            // covers every row.
            verStackPanel.Height = verStackPanel.Items.Count * 110;
            scrollPanel.Items.Add(verStackPanel);

            var back = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(2);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });
      
            verticalPanel.Items.Add(scrollPanel, back);
            content.Items.Add(header, verticalPanel);
            Content = content;
        }
        /// <summary>
        /// Maps a category name to its book icon in the shared atlas; an unlisted category gets
        /// null and so a button without an image.
        /// </summary>
        private TextureRegion2D GetImage(string cat)
        {
            var atlas = GameConfig.Atlas;
            switch (cat)
            {
                case "Mage": return atlas.GetRegion("mageBook");
                case "Warrior": return atlas.GetRegion("warriorBook");
                case "Swordsman": return atlas.GetRegion("swordsmanBook");
                case "Fighter": return atlas.GetRegion("fighterBook");
                case "Arbalist": return atlas.GetRegion("arbalistBook");
                case "Ranger": return atlas.GetRegion("rangerBook");
                case "Support": return atlas.GetRegion("supportBook");
                case "Survival": return atlas.GetRegion("survivalBook");
                case "Knight": return atlas.GetRegion("knightBook");
                case "Trapper": return atlas.GetRegion("trapperBook");
                default: return null;
            }
        }
        private void CategoryClicked(object sender, EventArgs e)
        {
            var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            // Ignores clicks that arrive while the list is being dragged, so scrolling does not
            // open a category.
            if (scrollPanel.IsSliding) return;
            var btn = (Control)sender;
            var cat = (string)btn.Tag;
            Hide();
            // Setting ReturnScreen lets the buy dialog show this screen again when it closes.
            var spellBuyDialog = new SpellBuyDialog(Game, cat) { ReturnScreen = this };
            Parent.Screens.Add(spellBuyDialog);
            spellBuyDialog.Show();
        }       
        private void Back(object sender, EventArgs e)
        {
            Close();
        }
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape acts like the Back button; the base handler still receives the key
            // afterwards.
            if (args.Key == Keys.Escape) Back(null, EventArgs.Empty);
            base.OnKeyPressed(args);
        }
        public override void Show()
        {
            LoadScreen();
            base.Show();
        }
        public TextureRegion2D GetImage() { return GameConfig.Atlas.GetRegion("abilities"); }
        /// <summary>
        /// Hides, detaches from the parent screen list, then shows ReturnScreen; returning to the
        /// main screen also clears the player's emote.
        /// </summary>
        public void Close()
        {
            Hide();
            if (Parent != null) Parent.Screens.Remove(this);
            if (ReturnScreen != null)
            {
                ReturnScreen.Show();
                if (ReturnScreen.Name == ScreenIndex.MainScreen.ToString()) Account.Instance.Player.SetEmote(Utils.Const.EmoteType.None);
            }
        }


    }
}
