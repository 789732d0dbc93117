/*
 * Builds a vertical stats sheet for one character inside a SliderPanel: level, base stat values,
 * and, for a Player, item bonuses in brackets. The constructor fills a stat-to-colour map and then
 * calls LoadControls, which clears the panel and creates every label from the character's current
 * Stats. When the character is the logged-in player, the sheet also shows experience, behavior
 * points with a countdown, available points, and a button that opens ModStatsDialog. Update
 * rewrites the countdown label about once a second by finding it through its "PvPTime" name.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;

namespace Fenmevan.Gui.Controls
{
    class StatsControl : SliderPanel
    {
        /// <summary>
        /// The character whose values are displayed; it is read on every LoadControls call, so
        /// rebuilding shows its latest stats.
        /// </summary>
        private ICharacter _character;
        /// <summary>
        /// Used to look up the GuiSystem service and to construct the stat dialog in
        /// DistributeStats.
        /// </summary>
        private Game _game;
        /// <summary>
        /// Seconds since the PvP countdown label was last refreshed; Update resets it to zero after
        /// each refresh.
        /// </summary>
        private float _time;

        /// <summary>
        /// Text colour for each stat row; stats that are not listed fall back to white through
        /// GetColor.
        /// </summary>
        private Dictionary<StatIndex, Color> _itemStatColor;

        public StatsControl(Game game, ICharacter character)
        {
            _game = game;
            _character = character;

            // The map must exist before LoadControls runs, because every stat label's setup lambda
            // calls GetColor.
            _itemStatColor = new Dictionary<StatIndex, Color>
            {
                { StatIndex.Hp,         Color.Green },
                { StatIndex.Mp,         Color.DodgerBlue },
                { StatIndex.Agility,    Color.White },
                { StatIndex.Defense,    Color.Tan },
                { StatIndex.Strength,   Color.Tomato },
                { StatIndex.Magic,      Color.Cyan },
                { StatIndex.Dexterity,  Color.Yellow },
                { StatIndex.Accuracy,   Color.Magenta },
                { StatIndex.Speed,      Color.Goldenrod },
                { StatIndex.CritX,      Color.MonoGameOrange },
                { StatIndex.CritY,      Color.Red },
                { StatIndex.AtkRate,    Color.Lavender },
                { StatIndex.Block,      Color.SkyBlue }
            };

            LoadControls();
        }

        /// <summary>
        /// Public and starting with Items.Clear, so a caller can run it again to rebuild the sheet
        /// after the stats change.
        /// </summary>
        public void LoadControls()
        {
            Size = new MonoGame.Extended.Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight - 70);
            Name = "StatsControl";
            Orientation = Orientation.Vertical;
            HorizontalAlignment = HorizontalAlignment.Left;

            Items.Clear();

            Stats stats = _character.Stats;

            var levelLabel = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = Color.Black;
                c.Text = DbManager.FindMessage("RecLevel") + _character.Level.ToString();
            });

            Label expLabel = null;
            StackPanel pvpPanel = null;
            LineControl lineControl = null;
            StackPanel statPanel = null;

            // The owner-only controls are built only when this character's handle equals the
            // logged-in player's handle; otherwise these four stay null.
            if (_character.Handle == Account.Instance.Player.Handle)
            {
                var correctButton = Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Clicked += DistributeStats;
                    c.Text = DbManager.FindMessage("DistributePoints");
                    c.Margin = new MonoGame.Extended.Thickness(4, 0);
                });

                expLabel = Skin.Default.Create<Label>("white-label", c =>
                {
                    c.TextColor = Color.White;
                    c.Text = "Exp: " + _character.Stats.Exp.ToString() + "/" + _character.Stats.MaxExp.ToString();
                });

                string pvpTime = "";

                // The countdown is the time left in a 7.5-minute window since LastPkPoint. For
                // example, 2 minutes elapsed gives 5:30, shown as "05:30". At 100 points or more
                // the text stays empty.
                if (Account.Instance.Player.Settings.PkPoints < 100) pvpTime = (TimeSpan.FromMinutes(7.5) - (DateTime.Now - Account.Instance.Player.Settings.LastPkPoint)).ToString("mm\\:ss");

                pvpPanel = new StackPanel { Orientation = Orientation.Horizontal };
                pvpPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    c.TextColor = Color.White;
                    c.Text = DbManager.FindMessage("BehaviorPoints") + ": " + Account.Instance.Player.Settings.PkPoints.ToString();
                }));
                pvpPanel.Items.Add(new Label { Width = 10 });                
                pvpPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    // This name is what Update uses with FindControl to refresh the countdown text
                    // later.
                    c.Name = "PvPTime";
                    c.TextColor = Color.White;
                    c.Text = pvpTime;
                }));

                lineControl = new LineControl
                {
                    Size = new MonoGame.Extended.Size(320, 2),
                    BackgroundColor = Color.Black
                };

                statPanel = new StackPanel { Orientation = Orientation.Vertical };

                var dlg = new StackPanel { Orientation = Orientation.Horizontal };
                dlg.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    c.TextColor = Color.Black;
                    c.Text = DbManager.FindMessage("AvailablePoints");
                }));
                // Vitality points are drawn over the hp-mp icon and stat points over the atk-def
                // icon, separated by a plain " / " label.
                dlg.Items.Add(new Label(_character.Stats.VitalityPoints.ToString())
                {
                    Image = GameConfig.Atlas.GetRegion("hp-mp-stat"),
                    HorizontalImageAlignment = HorizontalAlignment.Left,
                    HorizontalTextAlignment = HorizontalAlignment.Center,
                    Width = 56,
                    TextColor = Color.White
                });
                dlg.Items.Add(new Label(" / ") { TextColor = Color.Black });
                dlg.Items.Add(new Label(_character.Stats.StatPoints.ToString())
                {
                    Image = GameConfig.Atlas.GetRegion("atk-def-stat"),
                    HorizontalImageAlignment = HorizontalAlignment.Left,
                    HorizontalTextAlignment = HorizontalAlignment.Center,
                    Width = 56,
                    TextColor = Color.White
                });

                statPanel.Items.Add(dlg);
                // The distribute button is added only while unspent points remain. The taller
                // 52-pixel size then leaves room for the points row plus the button row.
                if (_character.Stats.StatPoints > 0 || _character.Stats.VitalityPoints > 0)
                {
                    statPanel.Items.Add(correctButton);
                    statPanel.Size = new MonoGame.Extended.Size(320, 52);
                }
            }

            // Добавляем бонусные очки за вещи
            string bonusHP = "";
            string bonusMP = "";
            string bonusAgi = "";
            string bonusDef = "";
            string bonusStr = "";
            string bonusMag = "";
            string bonusDex = "";
            string bonusAcc = "";
            string bonusCritX = "";
            string bonusCritY = "";
            string bonusSpeed = "";
            string bonusBlock = "";
            string bonusAtkRate = "";

            // Only a Player has an Inventory to read bonuses from. For any other character every
            // bonus string stays empty, and speed is shown without an inventory adjustment.
            Player player = _character as Player;

            if (player != null)
            {
                // A zero bonus leaves its string empty, so the label shows only the base value
                // with no brackets.
                if (player.Inventory.InventoryStats.MaxHp != 0) bonusHP += " (" + player.Inventory.InventoryStats.MaxHp.ToString() + ")";
                if (player.Inventory.InventoryStats.MaxMp != 0) bonusMP += " (" + player.Inventory.InventoryStats.MaxMp.ToString() + ")";
                if (player.Inventory.InventoryStats.Agility != 0) bonusAgi += " (" + player.Inventory.InventoryStats.Agility.ToString() + ")";
                if (player.Inventory.InventoryStats.Defense != 0) bonusDef += " (" + player.Inventory.InventoryStats.Defense.ToString() + ")";
                if (player.Inventory.InventoryStats.Strength != 0) bonusStr += " (" + player.Inventory.InventoryStats.Strength.ToString() + ")";
                if (player.Inventory.InventoryStats.Magic != 0) bonusMag += " (" + player.Inventory.InventoryStats.Magic.ToString() + ")";
                if (player.Inventory.InventoryStats.Dexterity != 0) bonusDex += " (" + player.Inventory.InventoryStats.Dexterity.ToString() + ")";
                if (player.Inventory.InventoryStats.Accuracy != 0) bonusAcc += " (" + player.Inventory.InventoryStats.Accuracy.ToString() + ")";
                // Crit chance is a fraction shown as a percent with one decimal. For example,
                // 0.075 becomes " (7.5%)".
                if (player.Inventory.InventoryStats.CritChance != 0) bonusCritX += " (" + Math.Round(player.Inventory.InventoryStats.CritChance * 100, 1).ToString() + "%)";
                if (player.Inventory.InventoryStats.CritMultiplier != 0) bonusCritY += " (" + Math.Round(player.Inventory.InventoryStats.CritMultiplier, 2).ToString() + ")";
                // The sign is written explicitly and the magnitude is rounded separately, so -0.25
                // becomes " (-0.25)" and 0.25 becomes " (+0.25)".
                if (player.Inventory.InventoryStats.Speed != 0) bonusSpeed += " (" + (player.Inventory.InventoryStats.Speed >= 0 ? "+" : "-") + Math.Round(Math.Abs(player.Inventory.InventoryStats.Speed), 2).ToString() + ")";
                // Block is a fraction shown as a signed percent. For example, -0.02 gives "
                // (-2%)".
                if (player.Inventory.InventoryStats.Block != 0) bonusBlock += " (" + (player.Inventory.InventoryStats.Block >= 0 ? "+" : "-") + Math.Round(Math.Abs(player.Inventory.InventoryStats.Block) * 100, 1).ToString() + "%)";
                // Combined attack rate is divided by 25 and 100 is subtracted. For example, a base
                // of 2500 plus an item value of 250 gives 2750 / 25 = 110, shown as " (10%)".
                if (player.Inventory.InventoryStats.AttackRate != 0) bonusAtkRate += " (" + (Math.Round((_character.Stats.AttackRate + player.Inventory.InventoryStats.AttackRate) / 25f) - 100).ToString() + "%)";
            }

            var labelHP = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Hp);
                c.Width = 200;
                // BonusHP is subtracted from MaxHp so the number before the brackets excludes it.
                // MP is handled the same way with BonusMP.
                c.Text = DbManager.FindMessage("HP") + (_character.Stats.MaxHp - _character.Stats.BonusHP).ToString() + bonusHP;
            });

            var labelMP = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Mp);
                c.Width = 200;
                c.Text = DbManager.FindMessage("MP") + (_character.Stats.MaxMp - _character.Stats.BonusMP).ToString() + bonusMP;
            });

            var labelDefense = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Defense);
                c.Width = 200;
                c.Text = DbManager.FindMessage("Defense") + _character.Stats.Defense.ToString() + bonusDef;
            });

            var labelStrength = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Strength);
                c.Width = 200;
                c.Text = DbManager.FindMessage("Strength") + _character.Stats.Strength.ToString() + bonusStr;
            });

            var labelMagic = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Magic);
                c.Width = 200;
                c.Text = DbManager.FindMessage("Magic") + _character.Stats.Magic.ToString() + bonusMag;
            });

            var labelDexterity = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Dexterity);
                c.Width = 200;
                c.Text = DbManager.FindMessage("Dexterity") + _character.Stats.Dexterity.ToString() + bonusDex;
            });

            var labelAgility = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Agility);
                c.Width = 200;
                c.Text = DbManager.FindMessage("Agility") + _character.Stats.Agility.ToString() + bonusAgi;
            });

            var labelAccuracy = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Accuracy);
                c.Width = 200;
                c.Text = DbManager.FindMessage("Accuracy") + _character.Stats.Accuracy.ToString() + bonusAcc;
            });

            Label labelSpeed = null;
            if (player != null)
                labelSpeed = Skin.Default.Create<Label>("white-label", c =>
                {
                    c.TextColor = GetColor(StatIndex.Speed);
                    c.Width = 200;
                    // Inventory speed is subtracted here so that the bracketed bonus can be shown
                    // apart from it. For example, a Speed of 1.25 with a 0.25 item bonus shows "1
                    // (+0.25)".
                    c.Text = DbManager.FindMessage("Speed") + Math.Round(_character.Speed - player.Inventory.InventoryStats.Speed, 2).ToString() + bonusSpeed;
                });
            else
                labelSpeed = Skin.Default.Create<Label>("white-label", c =>
                {
                    c.TextColor = GetColor(StatIndex.Speed);
                    c.Width = 200;
                    c.Text = DbManager.FindMessage("Speed") + Math.Round(_character.Speed, 2).ToString() + bonusSpeed;
                });

            var labelAtkRate = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.AtkRate);
                c.Width = 200;
                // The base part of this row is always the fixed text "100%". Only the bracketed
                // part comes from the stats.
                c.Text = DbManager.FindMessage("AtkRate") + "100%" + bonusAtkRate;
            });

            var labelCritX = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.CritY);
                c.Width = 200;
                // The base crit chance is shown as a percent with one decimal, followed by the
                // item bonus string built above.
                c.Text = DbManager.FindMessage("CritX") + Math.Round((_character.Stats.CritChance * 100), 1).ToString() + bonusCritX;
            });

            var labelCritY = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.CritY);
                c.Width = 200;
                // The crit multiplier is rounded to one decimal here, while its item bonus above
                // is rounded to two.
                c.Text = DbManager.FindMessage("CritY") + Math.Round(_character.Stats.CritMultiplier, 1).ToString() + bonusCritY;
            });

            var labelBlock = Skin.Default.Create<Label>("white-label", c =>
            {
                c.TextColor = GetColor(StatIndex.Block);
                c.Width = 200;
                // Block is stored as a fraction, so it is multiplied by 100 and a "%" is appended
                // before the bonus text.
                c.Text = DbManager.FindMessage("Block") + Math.Round(_character.Stats.Block * 100, 1).ToString() + "%" + bonusBlock;
            });

            var nameLabel = new Label { Width = 10 };

            // The full layout is chosen when the character is of player type and its name matches
            // the logged-in player's name. It lists every owner-only control and all thirteen stat
            // rows.
            if (_character.EntityType == Const.EntityType.Player && _character.Name == Account.Instance.Player.Name)
            {
                Items.Add(new Control[]
                {
                    levelLabel,                    
                    expLabel,
                    pvpPanel,
                    statPanel,
                    lineControl,
                    labelHP,
                    labelMP,
                    labelDefense,
                    labelStrength,
                    labelMagic,
                    labelDexterity,
                    labelAgility,
                    labelAccuracy,
                    labelSpeed,
                    labelAtkRate,
                    labelCritX,
                    labelCritY,
                    labelBlock
                });
            }
            else
            {
                // expLabel, statPanel and lineControl are null for other characters, so empty
                // panels take their place in this list.
                Items.Add(new Control[]
                {
                    levelLabel,                    
                    expLabel ?? (Control)new StackPanel(),
                    statPanel ?? new StackPanel(),
                    lineControl ?? (Control)new StackPanel(),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelHP);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelMP);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelDefense);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelStrength);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelMagic);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelDexterity);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {
                        c.Items.Add(labelAgility);
                    }),
                    new StackPanel { Orientation = Orientation.Horizontal }.With(c =>
                    {                        
                        c.Items.Add(labelAccuracy);
                    })
                });
            }            
        }

        /// <summary>
        /// Returns the mapped colour, or white for a stat that has no entry in the map.
        /// </summary>
        private Color GetColor(StatIndex stat)
        {
            if (_itemStatColor.ContainsKey(stat))
                return _itemStatColor[stat];
            else
                return Color.White;
        }

        /// <summary>
        /// This is an async void click handler, so the await below returns control to the GUI loop
        /// while the dialog stays open. It always edits Account.Instance.Player, not _character.
        /// </summary>
        private async void DistributeStats(object sender, EventArgs e)
        {
            var guiSystem = _game.Services.GetService<GuiSystem>();

            var statDlg = new ModStatsDialog(_game, Account.Instance.Player);
            // The current screen is stored before it is hidden, so the dialog knows which screen
            // to bring back.
            statDlg.ReturnScreen = guiSystem.ActiveScreen;
            guiSystem.Screens.Add(statDlg);
            guiSystem.ActiveScreen.Hide();
            statDlg.Show();
            // The handler resumes here only when the dialog produces its result.
            var result = await statDlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                var bt = sender as Button;
                // After a confirmed distribution the button is disabled, so it cannot be used
                // again on this sheet. Any other result leaves the button and the screens
                // unchanged in this handler.
                bt.IsEnabled = false;
                statDlg.ReturnScreen.Show();
            }
        }

        public override void Update(IGuiContext context, float deltaSeconds)
        {
            // The timer reads the player's settings, so nothing runs until a player is logged in.
            if (Account.Instance.Player != null)
            {
                // Waiting until more than one second has accumulated limits the string formatting
                // and control search to about once a second. No refresh happens at 100 points or
                // more.
                if (Account.Instance.Player.Settings.PkPoints < 100 && _time > 1f)
                {
                    string pvpTime = (TimeSpan.FromMinutes(7.5) - (DateTime.Now - Account.Instance.Player.Settings.LastPkPoint)).ToString("mm\\:ss");

                    // FindControl returns null when the sheet has no countdown label, such as when
                    // another character is shown, so the null check skips the update.
                    var label = FindControl<Label>("PvPTime");
                    if (label != null)
                        label.Text = pvpTime;

                    _time = 0f;
                }
                // The time is added after the check, so right after a reset the counter holds this
                // frame's delta instead of zero.
                _time += deltaSeconds;
            }

            // The base update still runs every frame, so the panel's children keep updating
            // whether or not the timer fired.
            base.Update(context, deltaSeconds);
        }
    }
}
