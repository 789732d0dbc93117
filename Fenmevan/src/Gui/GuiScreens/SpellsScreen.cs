/*
 * Shows the player's non-passive abilities as a grid of buttons and lets the player level the
 * selected one or reset them all, sending the request through CharacterSend. Show rebuilds the
 * whole control tree through LoadScreen, unless _preventReload is set while a confirmation dialog
 * is awaited. Clicking a spell stores it in _spell, highlights its button and fills the panel
 * named "bottomPanel" with its description and a snapping slider of per-level panels; clicking it
 * again clears _spell and rebuilds. SetLevelButton switches the shared _levelBtn between level-up
 * and reset mode from _spell, and a one-second timer keeps the reset countdown current while the
 * reset time lies ahead.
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
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Fenmevan.Gui.GuiScreens
{
	/// <summary>
	/// Acts both as a GUI screen and as a quick item: Activate opens it and GetImage supplies its
	/// icon from the atlas.
	/// </summary>
	public class SpellsScreen : Screen, IQuickItem, IScreen
	{
		private Player _character;
		private Ability _spell;
		/// <summary>
		/// Indexed by spell level: from Level L the next level costs _points[L] - _points[L - 1],
		/// and GetValuesControls takes differences of it to show remaining totals.
		/// </summary>
		private int[] _points;
		private Button _levelBtn;
		/// <summary>
		/// _preventReload makes LoadScreen return at once while LevelUp or ResetSpells awaits a
		/// dialog; _tick makes a timer callback return if the previous one is still running.
		/// </summary>
		private bool _preventReload, _tick;
		/// <summary>
		/// Created in LoadScreen only while the reset time lies in the future, and disposed in
		/// Close.
		/// </summary>
		private Timer _timer;

		public Game Game { get; set; }
		public Screen ReturnScreen { get; set; }
		public short Id { get { return 6; } }
		public int Time { get { return 0; } }


		public SpellsScreen(Game game)
		{
			_points = new int[] { 0, 1, 2, 4, 6, 9, 12, 16, 20, 25 }; //total point requirements at each level

			Game = game;
			// Captured once; the reset time and character level come from this reference, while
			// the ability list is read from Account.Instance.Player on each rebuild.
			_character = Account.Instance.Player;

			Name = ScreenIndex.AbilitiesScreen.ToString();
		}


		private void LoadScreen()
		{
			// Keeps the current controls and _spell while a confirmation dialog is pending.
			if (_preventReload) return;

			// Negative minutes mean the next allowed reset lies in the future; the timer then
			// refreshes the button's countdown every second.
			double time = (Account.Instance.ServerTime - _character.Settings.SpellResetTime).TotalMinutes;

			if (time < 0)
			{
				_timer = new Timer(OnResetTimerTick);
				_timer.Change(1000, 1000);
			}
			//-------------------

			Content = null;
			// Each rebuild starts with no spell selected, so the level button opens in reset mode.
			_spell = null;
			HeaderControl header = new HeaderControl(DbManager.FindMessage("Spells"));

			StackPanel gui = Skin.Default.Create<StackPanel>("dialog", c =>
			{
				c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
			});

			//------
			var orientation = GameConfig.Orientation == WindowOrientation.Landscape ? Orientation.Horizontal : Orientation.Vertical;

			SliderPanel top = new SliderPanel()
			{
				Name = "topScrollPanel",
				Orientation = Orientation.Vertical,
				Margin = new Thickness(2),
				Height = orientation == Orientation.Horizontal ? GameConfig.GuiHeight - 120 : GameConfig.GuiHeight / 2 - 120,
				Width = orientation == Orientation.Horizontal ? GameConfig.GuiWidth / 2 - 5 : GameConfig.GuiWidth - 10,
			};

			StackPanel horPanel = new StackPanel()
			{
				Name = "horStackPanel",
				Orientation = Orientation.Horizontal,
				Margin = new Thickness(2),
				Height = 80,
				Width = top.Width
			};

			StackPanel verPanel = new StackPanel()
			{
				Name = "verStackPanel",
				Orientation = Orientation.Vertical,
				Margin = new Thickness(2),
				Width = top.Width
			};

			// Passive abilities are left out of the grid, of the capacity total and of the reset
			// check.
			var spells = Account.Instance.Player.Abilities.GetList().Where(f => !f.Data.passive);

			int currWidth = 0;

			foreach (var spell in spells)
			{
				AbilityData data = spell.Data;

				Button sBtn = new Button()
				{
					Text = data.name,
					Image = spell.GetImage(),
					ImageSize = new Size2(48, 48),
					BackgroundColor = Color.Transparent,
					VerticalImageAlignment = VerticalAlignment.Top,
					VerticalTextAlignment = VerticalAlignment.Bottom,
					Size = new Size(110, 80),
					Tag = spell
				};

				sBtn.Clicked += SpellClicked;

				// Wraps to a new row when the button would overflow: with a 395-wide row and
				// 110-wide buttons without margin, the fourth button (330 + 110 = 440) starts a
				// new row and currWidth restarts at 110.
				if (currWidth + sBtn.Width + sBtn.Margin.Width > horPanel.Width) //start new hor row, add prev to vert
				{
					verPanel.Items.Add(horPanel);
					horPanel = new StackPanel()
					{
						Name = "horStackPanel",
						Orientation = Orientation.Horizontal,
						Margin = new Thickness(2),
						Height = 80,
						Width = top.Width
					};

					horPanel.Items.Add(sBtn);
					currWidth = sBtn.Width + sBtn.Margin.Width;
					continue;
				}

				horPanel.Items.Add(sBtn);
				currWidth += sBtn.Width + sBtn.Margin.Width;
			}

			// The last row is added only if it holds a button, so with no spells verPanel has no
			// rows and zero height.
			if (horPanel.Items.Count > 0) verPanel.Items.Add(horPanel);
			// Each row is given 110 pixels, so three rows make 330.
			verPanel.Height = verPanel.Items.Count * 110;
			top.Items.Add(verPanel);

			//-------------------

			StackPanel bottom = new StackPanel()
			{
				Name = "bottomPanel",
				Orientation = Orientation.Vertical,
				Margin = new Thickness(2),
				Height = orientation == Orientation.Horizontal ? GameConfig.GuiHeight - 90 : GameConfig.GuiHeight / 2,
				Width = orientation == Orientation.Horizontal ? GameConfig.GuiWidth / 2 - 5 : GameConfig.GuiWidth - 10,
			};
			//------
			Button back = Skin.Default.Create<Button>("square-button", c =>
			{
				c.Content = DbManager.FindMessage("Back");
				c.Size = new Size(75, 48);
				c.Margin = new Thickness(2);
				c.Clicked += Back;
				c.BackgroundColor = Color.Red;
			});
			//-------------------

			SetLevelButton();

			Button help = Skin.Default.Create<Button>("square-button", c =>
			{
				c.Text = DbManager.FindMessage("Help");
				c.Clicked += Help;
				c.Size = new Size(75, 48);
			});

			// Width of the gap placed on each side of the level button; with GuiWidth 800 it is
			// 240.
			Label spacer = new Label() { Width = (GameConfig.GuiWidth - 320) / 2 };

			// Holds the help, level and back buttons; it has no name, unlike the panel named
			// "bottomPanel" that SpellClicked finds and fills.
			StackPanel bottomPanel = new StackPanel() { Orientation = Orientation.Horizontal };

			bottomPanel.Items.Add(help);
			bottomPanel.Items.Add(spacer);
			bottomPanel.Items.Add(_levelBtn);
			bottomPanel.Items.Add(spacer);
			bottomPanel.Items.Add(back);
			//------
			int total = 0; foreach (Ability ability in Account.Instance.Player.Abilities.GetList()) { if (!ability.Data.passive) total += ability.Data.size; }
			// Shows used capacity, the summed size of non-passive abilities, against the capacity
			// stat, e.g. "7/10".
			Label sizeLabel = new Label() { Text = total.ToString() + "/" + Account.Instance.Player.Stats.SpellCapacity.ToString(), TextColor = Color.LimeGreen };

			StackPanel rightPanel = new StackPanel() { Orientation = Orientation.Vertical };
			var items = rightPanel.Items;
			//------
			StackPanel lblPanel = new StackPanel() { Orientation = Orientation.Horizontal };

			lblPanel.Items.Add(new Label(DbManager.FindMessage("AvailablePoints") + Account.Instance.Player.Stats.SpellPoints.ToString()));
			lblPanel.Items.Add(new Label() { Width = 40 });
			//------
			var sizePanel = lblPanel.Items;
			//------
			StackPanel sizePanel2 = new StackPanel() { Orientation = Orientation.Horizontal };

			sizePanel2.Items.Add(new Label(DbManager.FindMessage("Capacity")));
			sizePanel2.Items.Add(sizeLabel);

			sizePanel.Add(sizePanel2);

			//------
			items.Add(lblPanel);
			rightPanel.Items.Add(new LineControl() { Width = 220 });
			rightPanel.Items.Add(top);
			//-------------------
			StackPanel mainPanel = new StackPanel() { Orientation = orientation };

			mainPanel.Items.Add(rightPanel);
			mainPanel.Items.Add(bottom);

			// Order sets the layout: header on top, the two content panels, then the button row.
			gui.Items.Add(header, mainPanel, bottomPanel);
			Content = gui;
		}


		/// <summary>
		/// Runs on a timer thread every second and only refreshes the level button's text and
		/// state.
		/// </summary>
		private void OnResetTimerTick(object state)
		{
			if (_tick) return;
			_tick = true;
			SetLevelButton();
			_tick = false;
		}


		private void SetLevelButton()
		{
			// Created once and reused across rebuilds, so the LevelUp handler is attached only
			// once.
			if (_levelBtn == null)
			{
				_levelBtn = Skin.Default.Create<Button>("square-button", c =>
				{
					c.Size = new Size(150, 48);
					c.Margin = new Thickness(2);
					c.Clicked += LevelUp;
					c.BackgroundColor = Color.LimeGreen;
				});
			}

			_levelBtn.IsEnabled = true;

			// With no spell selected the button offers a reset; it is disabled and shows the
			// remaining time while the reset time lies ahead.
			if (_spell == null)
			{
				double time = (Account.Instance.ServerTime - _character.Settings.SpellResetTime).TotalMinutes;

				if (time < 0)
				{
					System.TimeSpan t = System.TimeSpan.FromMinutes(-time);
					// Formats the hours and minutes parts, e.g. 90.5 minutes give "1h 30m".
					string str = t.ToString(@"h\h\ m\m");
					_levelBtn.Text = DbManager.FindMessage("ResetIn") + str;
					_levelBtn.IsEnabled = false;
				}
				else _levelBtn.Text = DbManager.FindMessage("Reset");
			}
			else
			{
				_levelBtn.Text = DbManager.FindMessage("LevelUp");
				// At max level the button is hidden rather than disabled.
				if (_spell.Level < _spell.MaxLevel) _levelBtn.IsVisible = true;
				else _levelBtn.IsVisible = false;
			}
		}


		private async void LevelUp(object sender, EventArgs e)
		{
			// With no spell selected the same button runs the reset.
			if (_spell == null)
			{
				ResetSpells();
				return;
			}

			_preventReload = true;
			// Cost of the next level, e.g. from Level 3: _points[3] - _points[2] = 4 - 2 = 2.
			// Level serves as an index here, so it must lie between 1 and 9.
			int levelPoints = _points[_spell.Level] - _points[_spell.Level - 1];

			if (levelPoints > Account.Instance.Player.Stats.SpellPoints)
			{
				_ = await Parent.ShowDialog(DbManager.FindMessage("InsufficientSpellPoints2"), DialogType.OK);
				_preventReload = false;
				return;
			}

			// The [x] in the message becomes the level the spell will reach.
			DialogResult dRes = await Parent.ShowDialog(DbManager.FindMessage("LevelSpell").Replace("[x]", (_spell.Level + 1).ToString()), DialogType.Yes_No);
			if (dRes == DialogResult.OK)
			{
				_preventReload = false;
				// Only the request is sent; no level change is made locally, and the content is
				// replaced by a wait label.
				CharacterSend.CP_LEVEL_SPELL(_spell.Data.id);

				Content = new Label(DbManager.FindMessage("PleaseWait"));
			}

			_preventReload = false;
		}


		private async void ResetSpells()
		{
			_preventReload = true;
			// A reset needs at least one non-passive ability.
			List<Ability> spells = Account.Instance.Player.Abilities.GetList().Where(f => !f.Data.passive).ToList();

			if (spells.Count == 0)
			{
				_ = await Parent.ShowDialog(DbManager.FindMessage("NoSpells"), DialogType.OK);
				_preventReload = false;
				return;
			}

			DialogResult dRes = await Parent.ShowDialog(DbManager.FindMessage("ResetSpellsConfirm"), DialogType.Yes_No);
			if (dRes == DialogResult.OK)
			{
				// After the request the screen closes to the main screen, which Close shows and
				// whose emote it clears.
				CharacterSend.CP_RESET(true);
				ReturnScreen = Parent.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
				Close();
			}

			_preventReload = false;
		}


		private async void Help(object sender, EventArgs e)
		{
			// The help dialog is added as its own screen while this one is hidden; this screen
			// shows again, and so rebuilds, only on OK.
			GeneralDialog helpDlg = new GeneralDialog(DialogType.OK, DbManager.FindMessage("SpellHelp"));
			Parent.Screens.Add(helpDlg);

			Hide();
			var result = await helpDlg.ShowDialog();
			if (result == DialogResult.OK) Show();
		}


		private void SpellClicked(object sender, EventArgs e)
		{
			try
			{
				SliderPanel topPanel = FindControl<SliderPanel>("topScrollPanel");
				// No selection change happens while the spell list is still sliding.
				if (topPanel.IsSliding) return;

				var ps = topPanel.Items;

				// Clears the highlight on every spell button by walking the vertical panel, its
				// row panels and their buttons.
				foreach (StackPanel stackSpells in ps)
				{
					var pp = stackSpells.Items;

					foreach (var item in pp)
					{
						var btns = ((StackPanel)item).Items;

						foreach (Button btn in btns) btn.SetStyle(null);
					}
				}

				StackPanel bottomPanel = FindControl<StackPanel>("bottomPanel");
				// The detail panel is emptied before either deselecting or showing the new spell.
				bottomPanel.Items.Clear();

				Button sender2 = (Button)sender;
				Ability ability = (Ability)sender2.Tag;

				// A second click on the selected spell deselects it; Show rebuilds through
				// LoadScreen, which puts the level button back in reset mode.
				if (_spell == ability) //clicked on the same
				{
					_spell = null;
					Show(); //to set it properly
					return;
				}

				AbilityData data = ability.Data;

				_spell = ability;
				sender2.SetStyle("button-highlight");

				string desc = data.desc;
				// Fills placeholders from the data, e.g. value 0.25 gives [x] = 125%, chance 0.3
				// gives [y] = 30%, and maxLevel 10 with value 0.25 gives [z] = 2.5.
				desc = desc.Replace("[x]", ((int)((1.0 + data.value) * 100.0)).ToString() + "%");
				desc = desc.Replace("[y]", ((int)(data.chance * 100.0)).ToString() + "%");
				desc = desc.Replace("[z]", (data.maxLevel * data.value).ToString());

				desc += "\n\n";
				desc += DbManager.FindMessage("Mana");
				desc += data.mana.ToString() + DbManager.FindMessage("MP") + "\n";
				desc += DbManager.FindMessage("Cooldown");
				desc += data.cool.ToString() + DbManager.FindMessage("Seconds") + "\n";
				desc += DbManager.FindMessage("Size");
				desc += data.size.ToString();

				// Required equipment types are listed by their enum names, one per line.
				if (data.equip != null && data.equip.Length > 0)
				{
					desc += " \n";
					desc += DbManager.FindMessage("Req3");

					foreach (int i in data.equip)
					{
						Fenmevan.Utils.Const.EquipType type = (Fenmevan.Utils.Const.EquipType)i;

						desc += " \n";
						desc += type.ToString();
					}
				}

				Label title = new Label()
				{
					Text = desc,
					AutoFit = true,
					TextColor = Color.Black,
					Width = bottomPanel.Width - 14,
					HorizontalTextAlignment = HorizontalAlignment.Left,
					Padding = new Thickness(4)
				};

				// Holds the scrollable description, leaving 150 pixels of the panel height for the
				// level slider.
				SliderPanel topCont = Skin.Default.Create<SliderPanel>("stack-panel", c =>
				{
					c.Name = "topScrollPanel";
					c.Orientation = Orientation.Vertical;
					c.Margin = new Thickness(2);
					c.Height = bottomPanel.Height - 150;
					c.Width = bottomPanel.Width - 10;
				});

				topCont.Items.Add(title);

				// Slider of the per-level panels; OnValueSnap limits how far it may go.
				SliderPanel bottomCont = new SliderPanel()
				{
					Name = "valuePanel",
					DoesSnap = true,
					Orientation = Orientation.Horizontal,
					Margin = new Thickness(2),
					Height = 110,
					Width = bottomPanel.Width,
				};

				bottomCont.Items.Add(GetValuesControls(data));
				bottomCont.OnSnap += OnValueSnap;

				bottomPanel.Items.Add(topCont);
				bottomPanel.Items.Add(bottomCont);
				// Brings the current level's panel to the left edge: panel i sits at (i - 1) *
				// 200, so Level 3 slides to -400.
				bottomCont.AnimateSlide(new Point(-(_spell.Level * 200) + 200, 0));

				SetLevelButton();
			}
			catch
			{

			}
		}


		private void OnValueSnap(object sender, EventArgs e)
		{
			SliderPanel valPanel = FindControl<SliderPanel>("valuePanel");

			// Index of the leftmost panel, e.g. an X of -1000 gives 5, the level 6 panel.
			int pos = -valPanel.SliderPosition.X / 200;

			// Past index 9 the trailing empty panel would be leftmost, so the slider is set back
			// to show the level 10 panel first.
			if (pos > 9)
			{
				//value before the last
				valPanel.SliderPosition = new Point(-9 * 200, 0);
			}
		}


		/// <summary>
		/// Returns eleven 200-wide controls: panels for levels 1 to 10 at indexes 0 to 9, the
		/// current level's panel highlighted, then an empty panel.
		/// </summary>
		private Control[] GetValuesControls(AbilityData data)
		{
			StackPanel outer = FindControl<StackPanel>("bottomPanel");

			string stackPanelStyleH = "stack-panel-highlight";
			string stackPanelStyle = "stack-panel";

			StackPanel[] pnls = new StackPanel[11];

			//we start at one
			for (int i = 1; i < 11; i++)
			{
				string style = i == _spell.Level ? stackPanelStyleH : stackPanelStyle;

				StackPanel panel = Skin.Default.Create<StackPanel>(style, c =>
				{
					c.Orientation = Orientation.Vertical;
					c.Width = 200;
					c.HorizontalAlignment = HorizontalAlignment.Left;
				});

				Label pointsLbl = null;

				int[] pointsArr = new int[10];

				pointsArr[0] = 0;
				int currPoints = 0;

				// currPoints sums the costs of levels already reached, so pointsArr[j] is the
				// extra total needed for level j + 1 and 0 for owned levels. With Level 3,
				// currPoints becomes 2 and levels 4 and 5 show 4 - 2 = 2 and 6 - 2 = 4.
				for (int j = 1; j < pointsArr.Length; j++)
				{
					if (_spell.Level >= j + 1) currPoints += _points[j] - _points[j - 1];
					pointsArr[j] = Math.Max(0, _points[j] - currPoints);
				}

				// pointsArr[i - 1] is the cost shown on the panel for level i. At zero pointsLbl
				// stays null, and no cost label is added below.
				if (pointsArr[i - 1] > 1) pointsLbl = new Label($"({pointsArr[i - 1].ToString()} pts)");
				else if (pointsArr[i - 1] == 1) pointsLbl = new Label($"({pointsArr[i - 1].ToString()} pt)");

				ControlCollection pItems = panel.Items;

				StackPanel panel1 = new StackPanel() { Orientation = Orientation.Horizontal };
				panel1.HorizontalAlignment = HorizontalAlignment.Left;
				panel1.Margin = new Thickness(8, 0);

				panel1.Items.Add(new Label(DbManager.FindMessage("Level")));
				panel1.Items.Add(new Label(i.ToString()));
				if (pointsLbl != null) panel1.Items.Add(pointsLbl);
				pItems.Add(panel1);

				panel.Items.Add(new LineControl() { Width = 180 });

				// One row per bonus entry: the key picks the title and the value names the formula
				// GetValLabel uses for this level.
				foreach (var kv in data.bonus)
				{
					StackPanel panel2 = new StackPanel() { Orientation = Orientation.Horizontal };
					panel2.HorizontalAlignment = HorizontalAlignment.Left;
					panel2.Margin = new Thickness(8, 0);
					var panel3 = panel2;

					panel3.Items.Add(GetValTitle(kv.Key));
					panel3.Items.Add(GetValLabel(data, i, kv.Key, kv.Value));

					panel.Items.Add(panel3);
				}

				pnls[i - 1] = panel;
			}

			// Trailing empty panel after the level 10 panel; OnValueSnap keeps it from being the
			// leftmost.
			pnls[10] = new StackPanel() { Width = 200 };
			return pnls;
		}


		/// <summary>
		/// Returns null for keys other than the six listed.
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
			}

			return null;
		}


		/// <summary>
		/// Computes the figure for one level from data.value, level and data.maxLevel by the
		/// formula named in value; returns null for unlisted keys or formula names.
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
						// E.g. value 0.5, level 5, maxLevel 10 give (1 + 0.25) * 100 = 125%.
						int i = (int)Math.Round((1f + data.value * level / data.maxLevel) * 100);
						return new Label(i.ToString() + "%") { TextColor = Color.Goldenrod };
					}
					else if (value == "valByLvl2")
					{
						// Grows with the square of the level, e.g. value 0.5, level 4, maxLevel 10
						// give 0.8.
						float i = (float)Math.Round((data.value * level * level / data.maxLevel), 4);
						return new Label(i.ToString()) { TextColor = Color.Goldenrod };
					}
					else if (value == "valByPlyr")
					{
						// Scales with character level, with level / 2 as a floor, e.g. character
						// level 20, value 0.5, level 4, maxLevel 10 give max(4, 2) = 4.
						int i = Math.Max((int)Math.Round(_character.Level * data.value * level / data.maxLevel), level / 2);
						return new Label(i.ToString()) { TextColor = Color.Goldenrod };
					}
					else if (value == "valByPer")
					{
						// E.g. value 0.05 at level 3 gives 15.
						float i = (float)Math.Round((data.value * level * 100), 1);
						return new Label(i.ToString()) { TextColor = Color.Goldenrod };
					}
					else if (value == "val2")
					{
						// Ignores the level, so every panel shows the same figure.
						float i = (float)Math.Round((data.value * 2), 2);
						return new Label(i.ToString()) { TextColor = Color.Goldenrod };
					}
					break;
				case "cnd":
				case "cnd2":
					//set up labels for this screen
					short.TryParse(value, out short cndId);
					ConditionData condition = DbManager.FindCondition(cndId);
					int i2 = (int)Math.Round((data.chance * 100));

					// The chance is appended as a percentage only when it rounds above zero, e.g.
					// 0.25 shows "25%".
					if (i2 > 0)
					{
						Label lbl1 = new Label(condition.name + " " + i2.ToString() + "%")
						{
							TextColor = Color.LimeGreen,
							Tag = condition
						};

						// Clicking the condition name shows its description in a dialog.
						lbl1.Clicked += OnConditionClicked;

						return lbl1;
					}
					else
					{
						Label lbl = new Label(condition.name)
						{
							TextColor = Color.LimeGreen,
							Tag = condition
						};

						lbl.Clicked += OnConditionClicked;

						return lbl;
					}
			}

			return null;
		}


		private async void OnConditionClicked(object sender, EventArgs e)
		{
			SliderPanel sliderPanel = FindControl<SliderPanel>("valuePanel");
			// Ignores clicks made while the level slider is being dragged.
			if (sliderPanel.IsSliding) return;

			Label sender2 = (Label)sender;
			ConditionData condition = (ConditionData)sender2.Tag;
			string condString = condition.name + " - " + condition.desc;
			GuiSystem gs = Game.Services.GetService<GuiSystem>();

			_ = await gs.ShowDialog(condString, DialogType.OK);
		}


		private void Back(object sender, EventArgs e)
		{
			Close();
		}


		public override void OnKeyPressed(KeyboardEventArgs args)
		{
			// Escape closes the screen like Back, then base handling still runs.
			if (args.Key == Keys.Escape) Back(null, EventArgs.Empty);
			base.OnKeyPressed(args);
		}


		public override void Show()
		{
			// Each Show rebuilds the content first, unless _preventReload is set.
			LoadScreen();
			base.Show();
		}


		public bool Activate()
		{
			Show();
			return true;
		}


		public TextureRegion2D GetImage()
		{
			return GameConfig.Atlas.GetRegion("abilities");
		}


		public void Close()
		{
			// Stops the countdown callbacks before the screen leaves its parent.
			if (_timer != null) _timer.Dispose();
			Hide();
			if (Parent != null) Parent.Screens.Remove(this);
			if (ReturnScreen != null)
			{
				ReturnScreen.Show();
				// Returning to the main screen also clears the player's emote.
				if (ReturnScreen.Name == ScreenIndex.MainScreen.ToString()) Account.Instance.Player.SetEmote(Fenmevan.Utils.Const.EmoteType.None, true, true);
			}
		}
	}
}
