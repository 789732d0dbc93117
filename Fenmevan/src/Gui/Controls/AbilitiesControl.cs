/*
 * Lists a character's abilities as clickable labels in a vertical sliding panel and opens a spell
 * dialog for the one clicked. Both constructors store the game and character, take the ability
 * list (from the character or from the caller), then call LoadControls to build the labels. A
 * click hides the active screen, awaits the dialog, then removes the dialog and shows the screen
 * it came from.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;
using MonoGame.Extended.Entities;

namespace Fenmevan.Gui.Controls
{
    class AbilitiesControl : SliderPanel
    {
        private List<Ability> _abilities;
        private Game _game;
        private ICharacter _character;
        public AbilitiesControl(Game game, ICharacter character)
        {
            _game = game;
            _character = character;
            // ToList gives this control its own List holding the abilities GetList returned.
            _abilities = character.Abilities.GetList().ToList();
            this.LoadControls();
        }

        public AbilitiesControl(Game game, ICharacter character, List<Ability> abilities)
        {
            _game = game;
			_abilities = abilities;
			_character = character;
			this.LoadControls();
		}

        public void LoadControls()
        {
            this.Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight - 70);
            this.Name = "StatsControl";
            this.Orientation = Orientation.Vertical;
            // Clearing first lets LoadControls be called again to rebuild the labels rather than
            // add a second content panel.
            this.Items.Clear();
            StackPanel content = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            foreach (var ability in _abilities)
            {
                // Abilities at level zero or below get no label.
                if(ability.Level > 0)
                    content.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                    {
                        c.Tag = ability.Id;
                        c.Text = $"({ability.Level})  {ability.Data.name}";
                        // The ability itself is passed as the sender, which AbilityClicked casts
                        // back to Ability.
                        c.PointerUp += (object sender, PointerEventArgs e) => AbilityClicked(ability, e);
                    }));
            }
            this.Items.Add(content);
        }

        private async void AbilityClicked(object sender, PointerEventArgs e)
        {
            var ability = sender as Ability;

            var abilityDlg = new SpellDialog(_game, ability.Data, _character);
            var gs = _game.Services.GetService<GuiSystem>();
            gs.Screens.Add(abilityDlg);
            // ReturnScreen must be read before the active screen is hidden, so that it can be
            // shown again once the awaited dialog finishes.
            abilityDlg.ReturnScreen = gs.ActiveScreen;
            gs.ActiveScreen.IsVisible = false;
            await abilityDlg.ShowDialog();
            gs.Screens.Remove(abilityDlg);
            abilityDlg.ReturnScreen.Show();

        }
    }
}
