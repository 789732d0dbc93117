/*
 * Builds a modal screen where the player spends unassigned stat points and vitality points before
 * sending the increases to the server. LoadDialog reads the remaining points and builds one
 * StatLabelControl per stat in two panels: HP and MP in the vitality panel, the rest in the stats
 * panel. Each control reports its group's remaining points through StatChanged, which stores the
 * count and refreshes the group's controls and heading. Confirm compares each control's value with
 * the player's current stat and sends only positive differences. Show must run before use, because
 * it builds the content that the handlers rely on.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    internal class ModStatsDialog : DialogScreen
    {
        public Stats ModStats { get; set; }

        /// <summary>
        /// Player passed in by the caller; LoadDialog reads the point pools from it, while the base
        /// stat values come from Account.Instance.Player.
        /// </summary>
        private Player _player;
        private StackPanel _statsPanel, _vitalityPanel;
        private Label _statsLabel, _vitalityLabel;
        private Game _game;

        /// <summary>
        /// Points still unspent in each pool while the dialog is open. Rebuilding the dialog resets
        /// them from the player's stats.
        /// </summary>
        private int _statToDistribute, _vitalityToDistribute;

        public ModStatsDialog(Game game, Player player)
        {
            _game = game;
            _player = player;
        }

        /// <summary>
        /// Rebuilds every control from scratch and replaces Content, so pending choices are lost
        /// each time it runs (Show, Back, Reset).
        /// </summary>
        private void LoadDialog()
        {
            _statToDistribute = _player.Stats.StatPoints;
            _vitalityToDistribute = _player.Stats.VitalityPoints;

            var statPanel = new StackPanel
            { Orientation = Orientation.Vertical, };

            _statsLabel = Skin.Default.Create<Label>("white-label", (c) =>
            {
                c.TextColor = Color.White;
                c.Text = DbManager.FindMessage("StatPoints") + _statToDistribute;
                c.Image = GameConfig.Atlas.GetRegion("atk-def-stat");
                c.HorizontalImageAlignment = HorizontalAlignment.Left;
                c.HorizontalTextAlignment = HorizontalAlignment.Right;
            });

            _vitalityLabel = Skin.Default.Create<Label>("white-label", (c) =>
            {
                c.TextColor = Color.White;
                c.Text = DbManager.FindMessage("VitalityPoints") + _vitalityToDistribute;
                c.Image = GameConfig.Atlas.GetRegion("hp-mp-stat");
                c.HorizontalImageAlignment = HorizontalAlignment.Left;
                c.HorizontalTextAlignment = HorizontalAlignment.Right;
            });

            var line1 = new LineControl { Size = new MonoGame.Extended.Size(200, 2), BackgroundColor = Color.Black };

            _vitalityPanel = new StackPanel
            { Orientation = Orientation.Vertical, Height = 100 };

            _statsPanel = new StackPanel
            { Orientation = Orientation.Vertical, Height = GameConfig.GuiHeight - 210 };

            var stats = Account.Instance.Player.Stats;
            var atlas = GameConfig.Atlas;

            // The HP and MP rows start from the maximum minus the bonus part, so a bonus of 20 on
            // a maximum of 120 shows a base of 100. Rows whose pool is empty are disabled, so
            // nothing can be raised from zero points.
            var hpStat = new StatLabelControl(atlas, StatIndex.Hp, stats.MaxHp - stats.BonusHP, _vitalityToDistribute)
            { Size = new MonoGame.Extended.Size(340, 40), IsEnabled = _vitalityToDistribute > 0 };
            var mpStat = new StatLabelControl(atlas, StatIndex.Mp, stats.MaxMp - stats.BonusMP, _vitalityToDistribute)
            { Size = new MonoGame.Extended.Size(340, 40), IsEnabled = _vitalityToDistribute > 0 };
            var defStat = new StatLabelControl(atlas, StatIndex.Defense, stats.Defense, _statToDistribute)
            { Size = new MonoGame.Extended.Size(340, 40), IsEnabled = _statToDistribute > 0 };
            var strStat = new StatLabelControl(atlas, StatIndex.Strength, stats.Strength, _statToDistribute)
            { Size = new MonoGame.Extended.Size(340, 40), IsEnabled = _statToDistribute > 0 };
            var magStat = new StatLabelControl(atlas, StatIndex.Magic, stats.Magic, _statToDistribute)
            { Size = new MonoGame.Extended.Size(340, 40), IsEnabled = _statToDistribute > 0 };
            var dexStat = new StatLabelControl(atlas, StatIndex.Dexterity, stats.Dexterity, _statToDistribute)
            { Size = new MonoGame.Extended.Size(340, 40), IsEnabled = _statToDistribute > 0 };

            var confirmPanel = new StackPanel
            { Orientation = Orientation.Horizontal };

            var cancelButton = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Text = DbManager.FindMessage("Cancel");
                c.Margin = new MonoGame.Extended.Thickness(4, 1);
                c.Clicked += Cancel;
                c.Size = new MonoGame.Extended.Size(75, 48);
            });

            var confirmButton = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Right;
                c.Text = DbManager.FindMessage("Confirm");
                c.Margin = new MonoGame.Extended.Thickness(4, 1);
                c.Clicked += Confirm;
                c.Size = new MonoGame.Extended.Size(75, 48);
            });

            confirmPanel.Items.Add(cancelButton);
            confirmPanel.Items.Add(new Label { Width = 50 });
            confirmPanel.Items.Add(confirmButton);

            _vitalityPanel.Items.Add(hpStat, mpStat);
            _statsPanel.Items.Add(defStat, strStat, magStat, dexStat);

            // Each lambda captures its own loop variable, so every handler reports the stat of the
            // control that raised the event. StatChanged uses that stat to choose which pool to
            // update.
            foreach (var statCtrl in _vitalityPanel.Items.OfType<StatLabelControl>())
                statCtrl.StatChanged += (s, e) => StatChanged(statCtrl.Stat, e);

            foreach (var statCtrl in _statsPanel.Items.OfType<StatLabelControl>())
                statCtrl.StatChanged += (s, e) => StatChanged(statCtrl.Stat, e);

            statPanel.Items.Add(_vitalityLabel);
            statPanel.Items.Add(line1);
            statPanel.Items.Add(_vitalityPanel);
            statPanel.Items.Add(_statsLabel);
            statPanel.Items.Add(line1);
            statPanel.Items.Add(_statsPanel);
            statPanel.Items.Add(confirmPanel);

            var mainPanel = Skin.Default.Create<StackPanel>("dialog", (c) =>
            {
                c.Size = new MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            mainPanel.Items.Add(statPanel);

            Content = mainPanel;
        }

        /// <summary>
        /// Replaces the dialog content with a scrollable help text and a Back button. Returning
        /// rebuilds the stat page through LoadDialog, so points assigned before opening help are
        /// reset.
        /// </summary>
        private void LoadHelp()
        {
            var text = DbManager.FindMessage("Blacksmith");
            var descriptionLabel = new Label
            {
                Name = "DescLabel",
                Text = text,
                AutoFit = true,
                TextColor = Color.Black,
                Width = GameConfig.GuiWidth - 20,
                Margin = new MonoGame.Extended.Thickness(10),
                HorizontalTextAlignment = HorizontalAlignment.Left,
            };

            var panel = Skin.Default.Create<SliderPanel>("stack-panel", (c) =>
            {
                c.Orientation = Orientation.Vertical;
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Name = "ScrollPanel";
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Height = GameConfig.GuiHeight - 80;
                c.Items.Add(descriptionLabel);
            });

            var button = Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new MonoGame.Extended.Size(90, 48);
                c.BackgroundColor = Color.Red;
                c.Clicked += (sender, args) => Back();
            });

            var mainPanel = Skin.Default.Create<StackPanel>("dialog", (c) =>
            {
                c.Size = new MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            var headerPanel = Skin.Default.Create<StackPanel>("stack-panel", (c) =>
            {
                c.Items.Add(Skin.Default.Create<Label>("white-label", (d) =>
                {
                    d.Text = DbManager.FindMessage("Help");
                }));
            });



            mainPanel.Items.Add(headerPanel);
            mainPanel.Items.Add(panel);
            mainPanel.Items.Add(button);

            Content = mainPanel;
        }

        /// <summary>
        /// Swaps the help page back to a freshly built stat page.
        /// </summary>
        private void Back()
        {
            LoadDialog();
        }

        private void Help(object sender, EventArgs e)
        {
            LoadHelp();
        }

        /// <summary>
        /// The value is the new remaining count for the group of the changed stat: HP and MP share
        /// the vitality pool, and every other stat uses the stat pool. An unchanged value returns
        /// early, which avoids pointless refreshes.
        /// </summary>
        private void StatChanged(StatIndex stat, int value)
        {
            if (stat == StatIndex.Hp || stat == StatIndex.Mp)
            {
                if (value == _vitalityToDistribute)
                    return;

                _vitalityToDistribute = value;
                // The direct cast holds because LoadDialog puts only StatLabelControls into this
                // panel. Every row in the pool gets the new count, so rows can react when the
                // shared pool runs out.
                foreach (StatLabelControl statControl in _vitalityPanel.Items)
                    statControl.RefreshStats(value, _vitalityToDistribute);

                _vitalityLabel.Text = DbManager.FindMessage("VitalityPoints") + _vitalityToDistribute;
                // The heading text length can change, for example from 10 to 9 points, so layout
                // is measured again.
                Content.InvalidateMeasure();
            }
            else
            {
                if (value == _statToDistribute)
                    return;

                _statToDistribute = value;
                foreach (StatLabelControl statControl in _statsPanel.Items)
                    statControl.RefreshStats(value, _statToDistribute);

                _statsLabel.Text = DbManager.FindMessage("StatPoints") + _statToDistribute;
                Content.InvalidateMeasure();
            }
        }

        /// <summary>
        /// For each row, the amount sent is the row value minus the player's current stat, and rows
        /// with no increase send nothing. For example, a Strength value of 17 against a current 15
        /// sends 2.
        /// </summary>
        private void Confirm(object sender, EventArgs e)
        {
            foreach (var stat in _statsPanel.Items.OfType<StatLabelControl>())
            {
                if (stat.Value - Account.Instance.Player.Stats.GetStat(stat.Stat) > 0)
                {
                    var value = stat.Value - Account.Instance.Player.Stats.GetStat(stat.Stat);
                    CharacterSend.CP_INC_STAT(stat.Stat, (short)value);
                }
            }
            foreach (var stat in _vitalityPanel.Items.OfType<StatLabelControl>())
            {
                if (stat.Value - Account.Instance.Player.Stats.GetStat(stat.Stat) > 0)
                {
                    var value = stat.Value - Account.Instance.Player.Stats.GetStat(stat.Stat);
                    // An HP or MP increase is divided by 5 with integer division before sending. A
                    // rise of 50 sends 10, and a rise of 7 sends 1, losing the remainder. The
                    // check is always true in this loop, because the panel holds only the HP and
                    // MP rows.
                    if (stat.Stat == StatIndex.Hp || stat.Stat == StatIndex.Mp)
                        value /= 5;

                    // The difference is narrowed to short for the packet.
                    CharacterSend.CP_INC_STAT(stat.Stat, (short)value);
                }
            }

            // The dialog closes before the result is set, so anything watching the result sees the
            // screen already removed.
            Hide();
            DialogResult = DialogResult.OK;
        }

        private void Reset(object sender, EventArgs e)
        {
            LoadDialog();
        }

        /// <summary>
        /// Closes without sending anything. Pending choices are dropped and rebuilt from the
        /// player's stats on the next Show.
        /// </summary>
        private void Cancel(object sender, EventArgs e)
        {
            Hide();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Content is built before the base class shows the screen, so the screen never appears
        /// without its controls.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Besides hiding, the dialog takes itself off its parent's screen list. When there is no
        /// parent, it is only hidden.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        /// <summary>
        /// Escape closes the dialog the same way as the Cancel button. The key is still passed to
        /// the base handler afterwards.
        /// </summary>
        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs args)
        {
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel(null, EventArgs.Empty);

            base.OnKeyPressed(args);
        }
    }
}
