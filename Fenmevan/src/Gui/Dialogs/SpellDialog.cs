/*
 * Shows the details of one ability for a given character: its name, the character's current level
 * against the maximum, a description with placeholders filled from the ability data, mana cost,
 * required equipment and a price in aurum. The constructor only stores its inputs; LoadDialog
 * builds the controls and runs on every Show, so the level and price reflect the character's state
 * at that moment. Cancel, reached by the Back button or Escape, sets the dialog result and removes
 * the screen from its parent. Condition names produced by GetValLabel open a separate OK dialog
 * with the condition's description when clicked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using System;
using System.Linq;

namespace Fenmevan.Gui.Dialogs
{
    public class SpellDialog : DialogScreen
    {
        private readonly AbilityData _ability;
        private WorldContent.ICharacter _character;
        private StackPanel _mainDialog;
        private readonly Game _game;
        public SpellDialog(Game game, AbilityData ability, WorldContent.ICharacter character)
        {
            _game = game;
            _character = character;
            _ability = ability;
            Name = "SpellDialog";
        }
        public void LoadDialog()
        {
            var curAbility = _character.Abilities.Get(_ability.id);
            // A character that lacks the ability counts as level 0.
            int curLevel = curAbility != null ? curAbility.Level : 0;
            var title = Skin.Default.Create<Label>("white-label", c => { c.Text = _ability.name; });
            var lvlLabel = new Label { Text = "Current Level: (" + curLevel + "/" + _ability.maxLevel + ")", HorizontalTextAlignment = HorizontalAlignment.Right };
            var desc = _ability.desc;
            // The int cast truncates: a value of 0.25 gives 1.25 * 100 = 125, shown as "125%".
            desc = desc.Replace("[x]", ((int)((1 + _ability.value) * 100)) + "%");
            // A chance of 0.3 is shown as "30%".
            desc = desc.Replace("[y]", ((int)(_ability.chance * 100)) + "%");
            // Shows the total at maximum level, for example maxLevel 5 times value 2 gives "10".
            desc = desc.Replace("[z]", (_ability.maxLevel * _ability.value).ToString());
            var titles = new Label[_ability.bonus.Count];
            var labels = new Label[_ability.bonus.Count];
            var counter = 0;
            // Each bonus entry fills the title and value label at the same index; keys with no
            // case in the helpers leave null in that slot.
            foreach (var kvp in _ability.bonus)
            {
                titles[counter] = GetValTitle(kvp.Key);
                labels[counter] = GetValLabel(kvp.Key, kvp.Value);
                counter++;
            }
            var statsPanel = Skin.Default.Create<SliderPanel>("stack-panel", c =>
            {
                c.Orientation = Orientation.Vertical;
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Name = "ScrollPanel";
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Height = GameConfig.GuiHeight - 140;
                c.Padding = new Thickness(2);
            });
            // The mana line follows a blank line and appears only for a nonzero cost.
            if (_ability.mana != 0)
            {
                desc += "\n\n";
                desc += DbManager.FindMessage("Mana");
                desc += _ability.mana + "MP";
            }
            if (_ability.equip != null && _ability.equip.Length != 0)
            {
                desc += " \n";
                desc += DbManager.FindMessage("Req3");
                // Each number is cast to EquipType and printed by name on its own line; a number
                // with no named member prints as digits.
                foreach (int t in _ability.equip)
                {
                    Utils.Const.EquipType type = (Utils.Const.EquipType)t;
                    desc += " \n";
                    desc += type.ToString();
                }
            }          
            // AutoFit with a fixed width of 196 lets the label grow in height to fit the text
            // inside the scroll panel.
            var descLabel = new Label { Name = "DescLabel", Text = desc, AutoFit = true, TextColor = Color.Black, Width = 196, HorizontalTextAlignment = HorizontalAlignment.Left, Padding = new Thickness(4) };
            statsPanel.Items.Add(descLabel);
            MoneyControl MoneyControl = null;
            Button cancelBtn = null;
            // The price depends on how many active abilities the character already has: none costs
            // 0, one costs 500, and so on. With 12 or more the last price in the table is
            // used.
            var prices = new[] { 0, 500, 1000, 2000, 4000, 8000, 16000, 32000, 64000, 125000, 250000, 500000 };
            // Only non-passive abilities the character owns are counted toward the price.
            var countNoPassive = _character.Abilities.GetList().Count(f => !f.Data.passive);
            MoneyControl = new MoneyControl(_game, prices[Math.Min(countNoPassive, prices.Length - 1)], Utils.Const.CurrencyType.aurum);
            cancelBtn = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(2);
                c.Clicked += (s,e) => Cancel();
                c.BackgroundColor = Color.Red;
            });

            var mainPanel = new StackPanel { Orientation = Orientation.Vertical };
            mainPanel.HorizontalAlignment = HorizontalAlignment.Centre;
            mainPanel.Items.Add(title);
            mainPanel.Items.Add(lvlLabel);
            mainPanel.Items.Add(statsPanel);
            mainPanel.Items.Add(MoneyControl);
            var sp1 = new StackPanel { Orientation = Orientation.Horizontal }; sp1.Height = 50;
            sp1.Items.Add(cancelBtn);
            mainPanel.Items.Add(sp1);


            _mainDialog = Skin.Default.Create<StackPanel>("dialog", c => { });
            _mainDialog.Items.Add(mainPanel);           
            Content = _mainDialog;
        }
        /// <summary>
        /// Both damage-type keys share one "Damage" title; unknown keys return null.
        /// </summary>
        private Label GetValTitle(string key)
        {
            switch (key)
            {
                case "valByLvl":
                case "dmgByPlyr": return new Label(DbManager.FindMessage("Damage") + ":");
                case "cnd": return new Label(DbManager.FindMessage("Condition") + ":");
                case "critX": return new Label("Crit%:");
                case "critY": return new Label("Crit Mult:");
                case "spd": return new Label("Speed:");
                default: return null;
            }
        }
        private Label GetValLabel(string key, string value)
        {
            switch (key)
            {
                // Uses the same truncated percentage as the [x] placeholder.
                case "valByLvl": return new Label(((int)((1 + _ability.value) * 100)) + "%") { TextColor = Color.Goldenrod };
                // Scales with the character's level: level 10 and value 1.5 give 15.
                case "dmgByPlyr": return new Label(((int)(_character.Level * _ability.value)).ToString()) { TextColor = Color.Goldenrod };
                case "cnd":
                    short cndId;
                    // A value that does not parse leaves cndId at 0, and that id is then looked
                    // up.
                    short.TryParse(value, out cndId);
                    var condition = DbManager.FindCondition(cndId);
                    // The condition is kept in Tag so OnConditionClicked can read its name and
                    // description.
                    var label = new Label(condition.name) { TextColor = Color.LimeGreen, Tag = condition };
                    label.Clicked += OnConditionClicked;
                    return label;
                default: return null;
            }
        }
        /// <summary>
        /// Takes the GuiSystem from the game's services and awaits an OK dialog that shows the
        /// condition's name and description.
        /// </summary>
        private async void OnConditionClicked(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            var condition = (ConditionData)lbl.Tag;
            var condString = condition.name + " - " + condition.desc;
            var gs = _game.Services.GetService<GuiSystem>();
            await gs.ShowDialog(condString, DialogType.OK);
        }
        private void Cancel()
        {
            // Sets the result before leaving, so code waiting on this dialog sees Cancel.
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
        }
        public override void Show()
        {
            // Rebuilds the controls on every Show, since the constructor builds none.
            LoadDialog();
            base.Show();
        }
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape cancels the dialog; the base handler still receives the key afterwards.
            if (args.Key == Keys.Escape) Cancel();
            base.OnKeyPressed(args);
        }
    }
}
