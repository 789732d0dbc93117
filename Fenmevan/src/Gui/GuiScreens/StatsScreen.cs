/*
 * Builds a stats screen: a stats panel above a row of Help, Reset and Back buttons, which can be
 * swapped for a scrolling help page and back again. Show and Refresh rebuild the content through
 * LoadScreen. While the player's stat reset time is still ahead of server time, a one-second
 * thread-pool timer sets a volatile flag, and Update consumes that flag on the game thread to
 * rewrite the reset button's countdown. Resetting asks for confirmation, sends the reset request
 * and closes toward the main screen. Close hides this screen, shows ReturnScreen, removes itself
 * from the parent's screens and disposes the timer.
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
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Threading;

namespace Fenmevan.Gui.GuiScreens;

public class StatsScreen : Screen, IQuickItem, IScreen
{
  /// <summary>
  /// Created only when a reset is still pending. It is replaced on each such LoadScreen and
  /// disposed in Close.
  /// </summary>
  private Timer _timer;
  private Button _resetBtn;
  private Player _player;
  /// <summary>
  /// Volatile because the timer thread writes it and Update reads it on the game thread.
  /// </summary>
  private volatile bool _tickPending;

  public StatsScreen(Game game)
  {
    Game = game;
    Name = ScreenIndex.StatsScreen.ToString();
    // Captured once here and used by SetResetButton, while LoadScreen and ResetStats read
    // Account.Instance.Player each time.
    _player = Account.Instance.Player;
  }

  public Game Game { get; set; }
  public short Id => 5;
  public int Time => 0;
  public Screen ReturnScreen { get; set; }

  private void LoadScreen()
  {
    var statsControl = new StatsControl(Game, Account.Instance.Player)
      { Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight - 60) };

    // Negative means the reset time lies ahead, e.g. server 10:00 and reset 11:30 give -90.
    var minutes = (Account.Instance.ServerTime - Account.Instance.Player.Settings.StatResetTime).TotalMinutes;
    if (minutes < 0)
    {
      // Dropping any earlier timer keeps repeated Show or Refresh calls from leaving several
      // timers ticking.
      _timer?.Dispose();
      _timer = new Timer(OnResetTimerTick);
      _timer.Change(1000, 1000);
    }

    // Must run before _resetBtn is added to the panel below, because the first call is what
    // creates the button.
    SetResetButton();

    // An empty label used only as horizontal spacing, e.g. a GuiWidth of 800 gives (800 - 320) / 2
    // = 240.
    var backLbl = new Label { Width = (GameConfig.GuiWidth - 320) / 2 };

    var btnPanel = new StackPanel
    {
      Orientation = Orientation.Horizontal,
      Size = new Size(GameConfig.GuiWidth, 50),
      HorizontalAlignment = HorizontalAlignment.Left
    };

    btnPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
    {
      c.Text = DbManager.FindMessage("Help");
      c.Clicked += Help;
      c.Size = new Size(75, 48);
    }));

    btnPanel.Items.Add(backLbl);
    btnPanel.Items.Add(_resetBtn);
    btnPanel.Items.Add(backLbl);

    btnPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
    {
      c.Text = DbManager.FindMessage("Back");
      c.Clicked += Back;
      c.Size = new Size(75, 48);
      c.BackgroundColor = Color.Red;
    }));

    var statsAndButtonPanel = new StackPanel { Orientation = Orientation.Vertical };
    statsAndButtonPanel.Items.Add(statsControl);
    statsAndButtonPanel.Items.Add(btnPanel);

    var dialogPanel = Skin.Default.Create<StackPanel>("dialog",
      c => { c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight); });
    dialogPanel.Items.Add(statsAndButtonPanel);
    Content = dialogPanel;
  }

  /// <summary>
  /// Runs on a thread-pool thread, not the game loop, once per second while the timer lives. It
  /// only marks the tick; Update refreshes the button on the game thread.
  /// </summary>
  private void OnResetTimerTick(object state)
  {
    _tickPending = true;
  }

  public override void Update(GameTime gameTime)
  {
    base.Update(gameTime);
    // The flag is cleared before refreshing, so a tick that lands during the refresh triggers one
    // more refresh on the next frame.
    if (!_tickPending) return;
    _tickPending = false;
    SetResetButton();
  }

  private void SetResetButton()
  {
    // The button is built once and reused across rebuilds, so ResetStats is attached to Clicked
    // only once.
    if (_resetBtn == null)
      _resetBtn = Skin.Default.Create<Button>("square-button", c =>
      {
        c.Size = new Size(150, 48);
        c.Margin = new Thickness(2);
        c.Clicked += ResetStats;
        c.BackgroundColor = Color.LimeGreen;
      });

    var minutes = (Account.Instance.ServerTime - _player.Settings.StatResetTime).TotalMinutes;
    if (minutes < 0)
    {
      // Example: -90.5 minutes becomes 1:30:30, which formats as "1h 30m".
      var ts = TimeSpan.FromMinutes(-minutes);
      var timeString = ts.ToString("h\\h\\ m\\m");
      _resetBtn.Text = DbManager.FindMessage("ResetIn") + timeString;
      // The button stays disabled until a later timer tick finds the minutes no longer negative.
      _resetBtn.IsEnabled = false;
    }
    else
    {
      _resetBtn.IsEnabled = true;
      _resetBtn.Text = DbManager.FindMessage("Reset");
    }
  }

  private async void ResetStats(object sender, EventArgs e)
  {
    var stats = Account.Instance.Player.Stats;
    // Returns without any dialog when stats are already at base: all four stats are 1 and max HP
    // and MP minus their bonuses are 50.
    if (stats.Strength == 1 && stats.Magic == 1 && stats.Dexterity == 1 &&
        stats.Defense == 1 && stats.MaxHp - stats.BonusHP == 50 &&
        stats.MaxMp - stats.BonusMP == 50)
      return;

    if (await Parent.ShowDialog(DbManager.FindMessage("ResetSpellsConfirm"), DialogType.Yes_No) == DialogResult.OK)
    {
      CharacterSend.CP_RESET(false);
      // Set before Close, so Close shows the main screen and clears the emote.
      ReturnScreen = Parent.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
      Close();
    }
  }

  /// <summary>
  /// Replaces Content with the help page. Its Back button rebuilds the stats view rather than
  /// closing the screen.
  /// </summary>
  private void LoadHelp()
  {
    var text = DbManager.FindMessage("StatHelp");

    var descriptionLabel = new Label
    {
      Name = "DescLabel",
      Text = text,
      AutoFit = true,
      TextColor = Color.Black,
      Width = GameConfig.GuiWidth - 20,
      Margin = new Thickness(6),
      HorizontalTextAlignment = HorizontalAlignment.Left
    };

    var scrollPanel = Skin.Default.Create<SliderPanel>("stack-panel", c =>
    {
      c.Orientation = Orientation.Vertical;
      c.HorizontalAlignment = HorizontalAlignment.Left;
      c.Name = "ScrollPanel";
      c.VerticalAlignment = VerticalAlignment.Top;
      // Leaves 80 pixels of the GUI height for the title and the back button.
      c.Height = GameConfig.GuiHeight - 80;
      c.Items.Add(descriptionLabel);
    });

    var backBtn = Skin.Default.Create<Button>("square-button", c =>
    {
      c.Text = DbManager.FindMessage("Back");
      c.Size = new Size(90, 48);
      c.BackgroundColor = Color.Red;
      c.Clicked += (sender, args) => LoadScreen();
    });

    var descriptionPanel =
      Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight); });

    var labelPanel = Skin.Default.Create<StackPanel>("stack-panel",
      c => { c.Items.Add(Skin.Default.Create<Label>("white-label", d => { d.Text = DbManager.FindMessage("Help"); })); });

    descriptionPanel.Items.Add(labelPanel);
    descriptionPanel.Items.Add(scrollPanel);
    descriptionPanel.Items.Add(backBtn);

    Content = descriptionPanel;
  }

  private void Help(object sender, EventArgs e)
  {
    LoadHelp();
  }

  private void Back(object sender, EventArgs e)
  {
    Close();
  }

  public void Refresh()
  {
    LoadScreen();
  }

  public override void Show()
  {
    LoadScreen();
    base.Show();
  }

  public override void OnKeyPressed(KeyboardEventArgs args)
  {
    // Escape closes the screen, and the key is still passed on to the base handler.
    if (args.Key == Keys.Escape) Close();

    base.OnKeyPressed(args);
  }

  public override void Hide()
  {
    Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
    base.Hide();
  }

  public bool Activate()
  {
    // Always shows the screen and reports success.
    Show();
    return true;
  }

  public TextureRegion2D GetImage()
  {
    return GameConfig.Atlas.GetRegion("stats");
  }

  public void Close()
  {
    Hide();
    // ReturnScreen must be set before Close runs, since it is dereferenced here without a check.
    ReturnScreen.Show();
    Parent.Screens.Remove(this);

    if(_timer != null) _timer.Dispose();
    // Hide already cleared the emote; when returning to the main screen, it is cleared once more
    // after that screen is shown.
    if (ReturnScreen.Name == ScreenIndex.MainScreen.ToString())
      Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
  }
}
