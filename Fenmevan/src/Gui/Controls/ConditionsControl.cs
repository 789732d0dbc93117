/*
 * Shows a row of icons for the player's current conditions, rebuilt in Update whenever the
 * conditions report a change or the parent needs layout. Each icon carries its condition id and,
 * above level 1, shows the level as text. Clicking an icon opens an OK dialog with the condition's
 * name and description, using the GuiSystem taken from the game's services at construction.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Screens;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System.Collections.Generic;

namespace Fenmevan.Gui.Controls
{
    public class ConditionsControl : StackPanel
    {
        private List<string> _currentConditions;
        private GuiSystem _guiSystem;
        public Player Player { get; internal set; }

        public ConditionsControl(Game game)
        {
            _currentConditions = new List<string>();
            // The GuiSystem service must be registered before this control is built, because the
            // click dialog depends on it.
            _guiSystem = game.Services.GetService<GuiSystem>();

            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Left;
        }

        internal void Update(GameTime gameTime)
        {
            if (Player == null || Parent == null)
                return;

            // A rebuild discards every icon and creates new ones. The flag is cleared afterwards,
            // so later frames skip the rebuild unless the conditions change or layout is pending
            // again.
            if (Player.Conditions.ConditionsUpdated || Parent.IsLayoutRequired)
            {
                if (Items.Count > 0)
                    Items.Clear();

                int conditionCount = 0;
                for (int ix = 0; ix < Player.Conditions.Count; ix++)
                {
                    var condition = Player.Conditions.GetList()[ix];

                    // Conditions without an icon name get no icon.
                    if (!string.IsNullOrEmpty(condition.IconName))
                    {
                        var conditionImage = new Image(GameConfig.Atlas.GetRegion(condition.IconName))
                        {
                            Size = new Size(28, 28),
                            ImageSize = new Size2(20, 20),
                            Font = GameConfig.Fonts["smallFont"],
                            TextOffset = new Vector2(9, 9),
                            Tag = condition.Id
                        };

                        // The handler reads the id back from the icon's Tag, so each icon opens
                        // its own condition.
                        conditionImage.PointerUp += (sender, e) => OnConditionClicked((short)conditionImage.Tag);

                        if(condition.Level > 1)
                            conditionImage.Content = condition.Level.ToString();

                        Items.Add(conditionImage);
                        conditionCount++;
                    }
                }

                Player.Conditions.ConditionsUpdated = false;

                InvalidateMeasure();
            }

        }

        /// <summary>
        /// An id that is not found in the database shows nothing.
        /// </summary>
        private async void OnConditionClicked(short id)
        {
            var condition = DbManager.FindCondition(id);

            if (condition != null)
            {
                var condString = condition.name + " - " + condition.desc;
                await _guiSystem.ShowDialog(condString, DialogType.OK);
            }
        }

        protected override void Layout(IGuiContext context, Rectangle rectangle)
        {
            base.Layout(context, rectangle);
        }
    }
}
