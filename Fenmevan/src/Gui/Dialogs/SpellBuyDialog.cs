/*
 * Shows a spell shop for one category: every non-passive spell of that category the player does
 * not already own appears as a button in a wrapping grid. Tapping a button selects it, fills the
 * right or lower panel with its description, and adds a snapping row of level cards with cost and
 * scaled values. Acquire checks capacity, then spell points, then asks for confirmation before
 * sending the purchase and closing. LoadScreen rebuilds the whole layout from the constructor and
 * on every Show. The fields _spell, _level and _spellSize carry the current selection and totals
 * between handlers.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;


namespace Fenmevan.Gui.Dialogs
{
    public class SpellBuyDialog : DialogScreen
    {
        public Game Game { get; set; }

        /// <summary>
        /// Spell-point cost per level, indexed by level minus one: level 1 is free and level 10
        /// costs 25, so only levels 1 to 10 are valid.
        /// </summary>
        private readonly int[] _points = { 0, 1, 2, 4, 6, 9, 12, 16, 20, 25 };
        private string _category;
        private Player _character;
        private Label _capacityLabel;
        /// <summary>
        /// Chosen purchase level in 1..10; SpellClicked resets it to 1 and OnValueSnap sets it from
        /// the slider position.
        /// </summary>
        private int _level = 1;
        /// <summary>
        /// Sum of sizes of the player's non-passive abilities, recomputed on each LoadScreen and
        /// compared with SpellCapacity.
        /// </summary>
        private int _spellSize;
        private AbilityData _spell;
        private Button _okButton;
        /// <summary>
        /// Set while Acquire awaits its dialogs, so a Show during that time returns from LoadScreen
        /// early and keeps the current selection and layout instead of rebuilding them.
        /// </summary>
        private bool _preventReload;

        public SpellBuyDialog(Game game, string category)
        {
            Game = game;
            _category = category;
            _character = Account.Instance.Player;
            // The content is built right away, so the dialog is complete before it is first shown.
            LoadScreen();
        }

        #region Loading

        private void LoadScreen()
        {
            if (_preventReload) return;
            // A rebuild starts with no selection, and the recreated Acquire button starts
            // disabled, so an old choice cannot be bought after reopening.
            Content = null;
            _spell = null;
            HeaderControl header = new HeaderControl($"{_category} {DbManager.FindMessage("Spells")}");
            StackPanel hor_sack = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            // Landscape puts the list and detail panels side by side, each half the width;
            // portrait stacks them, each about half the height.
            var orientation = GameConfig.Orientation == WindowOrientation.Landscape ? Orientation.Horizontal : Orientation.Vertical;

            SliderPanel topScrollView = new SliderPanel
            {
                Name = "topScrollPanel",
                Orientation = Orientation.Vertical,
                Margin = new Thickness(2),
                Height = orientation == Orientation.Horizontal ? GameConfig.GuiHeight - 120 : (GameConfig.GuiHeight / 2 - 120),
                Width = orientation == Orientation.Horizontal ? (GameConfig.GuiWidth / 2 - 5) : (GameConfig.GuiWidth - 10)
            };

            StackPanel hstack = new StackPanel
            {
                Name = "horStackPanel",
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(2),
                Height = 80,
                Width = topScrollView.Width
            };

            StackPanel vstack = new StackPanel
            {
                Name = "verStackPanel",
                Orientation = Orientation.Vertical,
                Margin = new Thickness(2),
                Width = topScrollView.Width
            };

            // Spells of this category minus the data of owned non-passive abilities, smallest size
            // first; owned passive abilities are not removed from the list.
            var abilities = DbManager.Spells.Where(f => f.category == _category);

            var owned = Account.Instance.Player.Abilities.GetList().Where(f => !f.Data.passive).Select(f => f.Data);

            abilities = abilities.Except(owned);

            abilities = abilities.OrderBy(f => f.size);

            // Width already used in the current row. With zero button margins and a 400-wide row,
            // buttons of 140 fill 140, then 280; the third would reach 420, so a new row starts
            // and the counter restarts at 140.
            int sizeTrack = 0;
            foreach (var item in abilities)
            {
                // A level-1 Ability is created here only to get the icon for the button.
                Ability newAbility = new Ability(Game, item.id, 1);
                Button btn = new Button()
                {
                    Text = item.name,
                    Image = newAbility.GetImage(),
                    ImageSize = new Size2(48, 48),
                    BackgroundColor = Color.Transparent,
                    VerticalImageAlignment = VerticalAlignment.Top,
                    VerticalTextAlignment = VerticalAlignment.Bottom,
                    Size = new Size(140, 80),
                    Tag = item
                };
                btn.Clicked += SpellClicked;
                if (sizeTrack + btn.Width + btn.Margin.Width > hstack.Width)
                {
                    vstack.Items.Add(hstack);
                    hstack = new StackPanel
                    {
                        Name = "horStackPanel",
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(2),
                        Height = 80,
                        Width = topScrollView.Width
                    };
                    hstack.Items.Add(btn);
                    sizeTrack = btn.Width + btn.Margin.Width;
                }
                else
                {
                    hstack.Items.Add(btn);
                    sizeTrack += btn.Width + btn.Margin.Width;
                }
            }
            // The last row is added only if it holds buttons; with no spells to offer, vstack
            // stays empty and gets a height of 0.
            if (hstack.Items.Count > 0) vstack.Items.Add(hstack);
            // Each row gets 110 pixels of scroll height, although its panel is 80 tall.
            vstack.Height = vstack.Items.Count * 110;
            topScrollView.Items.Add(vstack);

            // Left empty here; SpellClicked finds it by name and fills it with the selected
            // spell's details.
            StackPanel bottomPanel = new StackPanel
            {
                Name = "bottomPanel",
                Orientation = Orientation.Vertical,
                Margin = new Thickness(2),
                Height = orientation == Orientation.Horizontal ? GameConfig.GuiHeight - 90 : (GameConfig.GuiHeight / 2),
                Width = orientation == Orientation.Horizontal ? (GameConfig.GuiWidth / 2 - 5) : (GameConfig.GuiWidth - 10)
            };

            var backBtn = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(2);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });

            _okButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = DbManager.FindMessage("Acquire");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(2);
                // Stays disabled until UpdateAcquireButton runs after a spell is selected.
                c.IsEnabled = false;
                c.Clicked += Acquire;
                c.BackgroundColor = Color.Green;
            });

            var helpButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Help");
                c.Clicked += Help;
                c.Size = new Size(75, 48);
            });

            Label space = new Label()
            {
                Width = (GameConfig.GuiWidth - 250) / 2
            };

            StackPanel buttonStack = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            buttonStack.Items.Add(helpButton);
            buttonStack.Items.Add(space);
            buttonStack.Items.Add(_okButton);
            buttonStack.Items.Add(space);
            buttonStack.Items.Add(backBtn);

            _spellSize = 0;
            // Only non-passive abilities count toward the used capacity, the same rule that
            // filtered the list above.
            foreach (Ability spell in Account.Instance.Player.Abilities.GetList())
            {
                if (!spell.Data.passive)
                    _spellSize += spell.Data.size;
            }

            // Shows "used/capacity"; SpellClicked overwrites it with a preview that includes the
            // selected spell.
            _capacityLabel = new Label
            {
                Text = _spellSize.ToString() + "/" + Account.Instance.Player.Stats.SpellCapacity.ToString(),
                TextColor = Color.LimeGreen
            };

            StackPanel leftPanel = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            var items = leftPanel.Items;

            StackPanel pointsPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };

            pointsPanel.Items.Add(new Label(DbManager.FindMessage("AvailablePoints") + Account.Instance.Player.Stats.SpellPoints.ToString()));
            pointsPanel.Items.Add(new Label { Width = 40 });

            var sItems = pointsPanel.Items;
            StackPanel sizePanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            sizePanel.Items.Add(new Label(DbManager.FindMessage("Capacity")));
            sizePanel.Items.Add(_capacityLabel);
            // The capacity panel sits inside the points row, so both show on one line above the
            // list.
            sItems.Add(sizePanel);

            items.Add(pointsPanel);
            leftPanel.Items.Add(new LineControl { Width = 220 });
            leftPanel.Items.Add(topScrollView);

            StackPanel panelStack = new StackPanel
            {
                Orientation = orientation
            };
            panelStack.Items.Add(leftPanel);
            panelStack.Items.Add(bottomPanel);
            // Order on screen: header, then the list and detail panels, then the button row.
            hor_sack.Items.Add(header, panelStack, buttonStack);
            Content = hor_sack;
        }

        private async void Acquire(object sender, EventArgs e)
        {
            if (_spell == null) return;
            _preventReload = true;

            // Capacity is checked first. For example, 8 used plus a size-3 spell against a
            // capacity of 10 gives 11, so the purchase is refused.
            if ((_spellSize + _spell.size) > Account.Instance.Player.Stats.SpellCapacity)
            {
                await Parent.ShowDialog(DbManager.FindMessage("CannotAcquireSpell"), DialogType.OK);
                _preventReload = false;
                return;
            }

            // Cost of the chosen level: at level 4, _points[3] is 4 points, refused if the player
            // has fewer.
            if (_points[_level - 1] > Account.Instance.Player.Stats.SpellPoints)
            {
                await Parent.ShowDialog(DbManager.FindMessage("InsufficientSpellPoints"), DialogType.OK);
                _preventReload = false;
                return;
            }

            // The confirmation text fills [x] with the spell name, [y] with the level and [z] with
            // the point cost.
            string message = DbManager.FindMessage("ConfirmSpellPurchase").Replace("[x]", _spell.name);
            message = message.Replace("[y]", _level.ToString());
            message = message.Replace("[z]", _points[_level - 1].ToString());
            DialogResult ret = await Parent.ShowDialog(message, DialogType.Yes_No);
            // Only a confirmed answer sends the request with the level as a byte and closes; the
            // player's abilities are not changed locally here.
            if (ret == DialogResult.OK)
            {
                CharacterSend.CP_ACQUIRE_SPELL(_spell.id, (byte)_level);
                Close();
            }
            // Each exit path clears the flag, so later Show calls rebuild the screen again.
            _preventReload = false;
        }

        /// <summary>
        /// This screen is hidden while the help text shows and comes back only on OK; since Show
        /// calls LoadScreen, the current selection is lost.
        /// </summary>
        private async void Help(object sender, EventArgs e)
        {
            GeneralDialog helpDlg = new GeneralDialog(DialogType.OK, DbManager.FindMessage("SpellHelp"));
            Parent.Screens.Add(helpDlg);
            Hide();
            var res = await helpDlg.ShowDialog();
            if (res == DialogResult.OK) Show();
        }

        private void SpellClicked(object sender, EventArgs e)
        {
            try
            {
                var panel = FindControl<SliderPanel>("topScrollPanel");
                // Taps that end a drag of the list are ignored, so scrolling does not select a
                // spell.
                if (panel.IsSliding) return;
                // Unhighlight other spell cards
                foreach (var _child1 in panel.Items)
                {
                    // The casts follow the structure LoadScreen builds: the scroll panel holds one
                    // vertical stack, which holds row stacks of buttons; a different structure
                    // throws and the catch below ends the handler silently.
                    var hor = (StackPanel)_child1;
                    foreach (var _child2 in hor.Items)
                    {
                        foreach (var _child3 in ((StackPanel)_child2).Items)
                        {
                            var btn = (Button)_child3;
                            btn.SetStyle(null);
                        }
                    }
                }

                var bottomPanel = FindControl<StackPanel>("bottomPanel");
                // The previous spell's description and level cards are removed before new ones are
                // added.
                bottomPanel.Items.Clear();

                Button tappedBtn = (Button)sender;
                AbilityData _clickedSpell = (AbilityData)tappedBtn.Tag;
                _spell = _clickedSpell;
                // Level 1 matches the card GetValuesControls highlights first.
                _level = 1;
                tappedBtn.SetStyle("button-highlight");
                string descString = _clickedSpell.desc;
                // Placeholders become numbers: with value 0.25, [x] becomes 125%; with chance 0.3,
                // [y] becomes 30%; [z] is maxLevel times value. The int casts drop fractions.
                descString = descString.Replace("[x]", ((int)((1 + _clickedSpell.value) * 100)).ToString() + "%");
                descString = descString.Replace("[y]", ((int)((_clickedSpell.chance) * 100)).ToString() + "%");
                descString = descString.Replace("[z]", (_clickedSpell.maxLevel * _clickedSpell.value).ToString());

                descString += "\n\n";
                descString += DbManager.FindMessage("Mana");
                descString += _clickedSpell.mana + "MP\n";
                descString += DbManager.FindMessage("Cooldown");
                descString += _clickedSpell.cool + DbManager.FindMessage("Seconds") + "\n";
                descString += DbManager.FindMessage("Size");
                descString += (_clickedSpell.size).ToString();
                if (_clickedSpell.equip != null && _clickedSpell.equip.Length > 0)
                {
                    descString += " \n";
                    descString += DbManager.FindMessage("Req3");
                    foreach (int eq in _clickedSpell.equip)
                    {
                        // Each required equipment id is shown by its EquipType name, one per line.
                        Const.EquipType equip = (Const.EquipType)eq;
                        descString += " \n";
                        descString += equip.ToString();
                    }
                }

                Label desc = new Label
                {
                    Text = descString,
                    AutoFit = true,
                    TextColor = Color.Black,
                    Width = bottomPanel.Width - 14,
                    HorizontalTextAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(4)
                };

                SliderPanel descPanel = Skin.Default.Create<SliderPanel>("stack-panel", (c) =>
                {
                    c.Name = "topScrollPanel";
                    c.Orientation = Orientation.Vertical;
                    c.Margin = new Thickness(2);
                    c.Height = bottomPanel.Height - 150;
                    c.Width = bottomPanel.Width-10;
                });
                descPanel.Items.Add(desc);

                // Name "valuePanel" is how OnValueSnap and OnConditionClicked find this panel;
                // snapping stops the row on a card, which triggers OnValueSnap.
                SliderPanel valuesPanel = new SliderPanel
                {
                    Name = "valuePanel",
                    DoesSnap = true,
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(2),
                    Height = 110,
                    Width = bottomPanel.Width
                };
                valuesPanel.Items.Add(GetValuesControls(_clickedSpell));
                valuesPanel.OnSnap += OnValueSnap;

                bottomPanel.Items.Add(descPanel);
                bottomPanel.Items.Add(valuesPanel);

                // Preview of capacity after buying: 8 used plus size 3 against capacity 10 shows
                // "11/10" in orange-red; Acquire still makes its own check.
                int newSize = _spellSize + _clickedSpell.size;
                _capacityLabel.Text = newSize.ToString() + "/" + Account.Instance.Player.Stats.SpellCapacity.ToString();
                _capacityLabel.TextColor = (newSize > Account.Instance.Player.Stats.SpellCapacity) ? Color.OrangeRed : Color.LimeGreen;
                UpdateAcquireButton();
            }
            catch { }
        }

        /// <summary>
        /// Only enables the button; it becomes disabled again only when LoadScreen recreates it.
        /// </summary>
        private void UpdateAcquireButton()
        {
            if (_spell != null) _okButton.IsEnabled = true;
        }

        private void OnValueSnap(object sender, EventArgs e)
        {
            var panel = FindControl<SliderPanel>("valuePanel");

            // Cards are 200 wide and the slider moves left with a negative X, so X = -600 gives x
            // = 3, level 4; integer division truncates any partial offset.
            int x = (-panel.SliderPosition.X) / 200;
            _level = x + 1;
            // The eleventh card is an empty spacer, so x can pass the last real card. In that case
            // the panel is pushed back to -1800, the position of card 9 (level 10), and _level is
            // set back to 10 to match.
            if (x > 9)
            {
                _level = 10;
                panel.SliderPosition = new Point(-1800, 0);
            }
            else
            {
                // Highlight based on lvl and points
                string newStyle = "stack-panel";
                string postStyle = "stack-panel-disable";

                // Count - 1 skips the trailing spacer; the ten level cards are restyled so those
                // the player can afford look normal and the rest look disabled.
                for (int i = 0; i < panel.Items.Count - 1; i++)
                {
                    var newControl = (StackPanel)panel.Items[i];
                    string _style = Account.Instance.Player.Stats.SpellPoints >= _points[i] ? newStyle : postStyle;
                    newControl.SetStyle(_style);
                }

                // The snapped card is highlighted only if affordable, but _level is set either
                // way, and Acquire refuses levels the player cannot pay for.
                if (Account.Instance.Player.Stats.SpellPoints >= _points[x])
                    panel.Items[x].SetStyle("stack-panel-highlight");
            }
        }

        /// <summary>
        /// Builds eleven slots: ten 200-wide level cards and an empty spacer at index 10, which
        /// OnValueSnap relies on.
        /// </summary>
        private Control[] GetValuesControls(AbilityData data)
        {
            StackPanel p = FindControl<StackPanel>("bottomPanel");
            string highStyle = "stack-panel-highlight";
            string newStyle = "stack-panel";
            string postStyle = "stack-panel-disable";
            StackPanel[] sa = new StackPanel[11];


            for (int i = 1;i<11;i++)
            {
                // Card 1 always starts highlighted, matching _level = 1; other cards are styled by
                // whether the player's points cover that level's cost.
                string _style = i == 1 ? highStyle : (Account.Instance.Player.Stats.SpellPoints >= _points[i - 1] ? newStyle : postStyle);
                var tmplt = Skin.Default.Create<StackPanel>(_style, c =>
                {
                    c.Orientation = Orientation.Vertical;
                    c.Width = 200;
                    c.HorizontalAlignment = HorizontalAlignment.Left;
                });

                Label pts = null;
                // Level 1 costs 0, so its pts label stays null; a cost of 1 uses the singular
                // "pt".
                if (_points[i - 1] > 1) pts = new Label("(" + _points[i - 1].ToString() + " pts)");
                else if (_points[i - 1] == 1) pts = new Label("(" + _points[i - 1].ToString() + " pt)");

                var qritems = tmplt.Items;
                //quick reference
                StackPanel q1 = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(8, 0)
                };

                q1.Items.Add(new Label(DbManager.FindMessage("Level")));
                q1.Items.Add(new Label(i.ToString()));
                q1.Items.Add(pts);

                qritems.Add(q1);
                tmplt.Items.Add(new LineControl { Width = 180 });

                // One row per bonus entry: the key picks the title and the value string picks how
                // the number for this level is computed.
                foreach (var item in data.bonus)
                {
                    StackPanel stk = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(8, 0)
                    };
                    var child = stk;
                    child.Items.Add(GetValTitle(item.Key));
                    child.Items.Add(GetValLabel(data, i, item.Key, item.Value));
                    tmplt.Items.Add(child);
                }
                sa[i - 1] = tmplt;
            }
            sa[10] = new StackPanel { Width = 200 };
            return sa;
        }

        /// <summary>
        /// Maps a bonus key to its row title; unknown keys give null.
        /// </summary>
        private Label GetValTitle(string key)
        {
            switch (key)
            {
                case "dmg":
                    return new Label(DbManager.FindMessage("Damage") + ":");
                case "cnd":
                case "cnd2":
                    return new Label(DbManager.FindMessage("Condition") + ":");
                case "critX":
                    return new Label("Crit%:");
                case "critY":
                    return new Label("Crit Mult:");
                case "spd":
                    return new Label("Speed:");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the value label for one bonus at one level. Numeric keys with "valByLvl" return
        /// right away; their other value strings fall through to the checks after the switch, and
        /// condition keys always return inside it.
        /// </summary>
        private Label GetValLabel(AbilityData data, int level, string key, string value)
        {
            switch (key)
            {
                case "dmg":
                case "critX":
                case "critY":
                case "spd":
                    if (value == "valByLvl")
                    {
                        // Percent that grows linearly with level: value 0.5, maxLevel 10 at level
                        // 4 gives 1 + 0.2, shown as 120%.
                        return new Label(((int)Math.Round((1 + (data.value * level / data.maxLevel)) * 100)).ToString() + "%")
                        { TextColor = Color.Goldenrod };
                    }
                    break;
                case "cnd":
                case "cnd2":
                    // The value string holds a condition id; if parsing fails, cndId is 0 and that
                    // id is looked up.
                    short.TryParse(value, out short cndId);
                    var cnd = DbManager.FindCondition(cndId);
                    var chnc = (int)Math.Round((data.chance * 100));
                    // A chance above zero is shown after the condition name, e.g. chance 0.15
                    // gives "15%"; tapping the label opens the condition's description.
                    if (chnc > 0)
                    {
                        Label newlbl = new Label(cnd.name + " " + chnc.ToString() + "%")
                        {
                            TextColor = Color.LimeGreen,
                            Tag = cnd
                        };
                        newlbl.Clicked += OnConditionClicked;
                        return newlbl;
                    }
                    else
                    {
                        Label newlbl = new Label(cnd.name)
                        {
                            TextColor = Color.LimeGreen,
                            Tag = cnd
                        };
                        newlbl.Clicked += OnConditionClicked;
                        return newlbl;
                    }
                default:
                    return null;
            }
            if (value == "valByLvl2")
            {
                // Grows with the square of the level: value 2, level 3, maxLevel 10 gives 18 / 10
                // = 1.8.
                float newVal = (float)Math.Round(data.value * level * level / data.maxLevel, 4);
                return new Label(newVal.ToString())
                { TextColor = Color.Goldenrod };
            }
            if (value == "valByPlyr")
            {
                // Scales with the character's level, with level / 2 as a floor: character level
                // 20, value 0.5, level 4, maxLevel 10 gives 4, above the floor of 2.
                int newVal = Math.Max((int)Math.Round(_character.Level * data.value * level / data.maxLevel), level / 2);
                return new Label(newVal.ToString())
                { TextColor = Color.Goldenrod };
            }
            if (value == "valByPer")
            {
                // Percent of value times level to one decimal: value 0.02 at level 3 gives 6.
                float newVal = (float)Math.Round(data.value * level * 100, 1);
                return new Label(newVal.ToString())
                { TextColor = Color.Goldenrod };
            }
            if (value == "val2")
            {
                // Twice the base value, the same at every level.
                float newVal = (float)Math.Round(data.value * 2, 2);
                return new Label(newVal.ToString())
                { TextColor = Color.Goldenrod };
            }

            return null;
        }

        private async void OnConditionClicked(object sender, EventArgs e)
        {
            var panel = FindControl<SliderPanel>("valuePanel");
            // Taps while the level row is being dragged are ignored.
            if (panel.IsSliding) return;

            Label clickedLbl = (Label)sender;
            var condition = (ConditionData)clickedLbl.Tag;
            string condString = condition.name +" - "+ condition.desc;

            // The condition text is shown through the GuiSystem service instead of Parent, so this
            // screen is not hidden.
            GuiSystem gs = Game.Services.GetService<GuiSystem>();
            await gs.ShowDialog(condString, DialogType.OK);
        }

        private void Back(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Utils

        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // Escape closes the dialog before the base class handles the key.
            if (args.Key == Keys.Escape) Back(null, EventArgs.Empty);
            base.OnKeyPressed(args);
        }

        public override void Show()
        {
            // Every Show rebuilds the layout, unless Acquire has set _preventReload.
            LoadScreen();
            base.Show();
        }

        public TextureRegion2D GetImage()
        {
            // Returns the "abilities" region of the shared atlas.
            return GameConfig.Atlas.GetRegion("abilities");
        }

        public void Close()
        {
            // Hides the dialog and removes it from its parent's screens, then shows the return
            // screen; going back to the main screen also clears the player's emote.
            Hide();
            if(Parent != null)Parent.Screens.Remove(this);
            if (ReturnScreen != null)
            {
                ReturnScreen.Show();
                if (ReturnScreen.Name == ScreenIndex.MainScreen.ToString())
                    Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
            }
        }
        #endregion
    }
}
