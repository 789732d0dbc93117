/*
 * Shows the player's achievements in two phases. Showing the screen sends an achievement request
 * and displays a wait message. When the reply packet arrives, LoadPacket fills a per-achievement
 * subtitle table and builds a scrollable list of buttons. Each button carries its AchievementData
 * in Tag and opens the detail dialog; Back or Escape closes the screen and returns to
 * ReturnScreen. Because Show always reloads, every return to this screen sends a fresh request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs;

public class AchievementsDialog : DialogScreen
{
    #region Fields, Properties and Let us introduce...

    public Game Game { get; set; }
    /// <summary>
    /// Subtitle for each achievement id, filled only by LoadPacket; LoadAchievements indexes it for
    /// every achievement, so it must run after LoadPacket.
    /// </summary>
    private Dictionary<int, string> _desc { get; set; }

    #endregion

    #region Constructor

    public AchievementsDialog(Game game)
    {
        Name = nameof(AchievementsDialog);

        Game = game;
    }

    #endregion

    #region Load

    public void LoadAchievements()
    {
        var header = new HeaderControl(DbManager.FindMessage("Achievements"));
        // create our background box in code using code
        var sp = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(256, GameConfig.GuiHeight - 20);
            }
        );
        var scrollPanel = new SliderPanel()
        {
            Name = "ScrollPanel",
            Orientation = Orientation.Vertical,
            Height = GameConfig.GuiHeight - 110,
            Margin = new Thickness(4),
        };
        var isComplete = Account.Instance.Achievements.Data;
        // add skills list
        List<Button> skillButtons = new();
        foreach (var data in DbManager.Achievements)
        {
            var btn = Skin.Default.Create<Button2>("square-button", c =>
            {
                c.Text = data.name;
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.SubText = _desc[data.id];
                c.SubTextFont = GameConfig.Fonts["smallFont"];
                c.SubTextColor = isComplete[data.id] ? Color.Goldenrod : Color.MonoGameOrange;
                c.Tag = data;
                c.Clicked += AchievementClicked;
            });
            skillButtons.Add(btn);

        }

        // All buttons go into one inner StackPanel, so the SliderPanel scrolls them as a single
        // block.
        scrollPanel.Items.Add(new StackPanel()
        {
            Items = { skillButtons.ToArray() }
        });

        var btnClose = Skin.Default.Create<Button>("square-button", c =>
        {
            c.Text = DbManager.FindMessage("Back");
            c.Size = new Size(75, 48);
            c.Margin = new Thickness(4);
            c.Clicked += Back;
            c.BackgroundColor = Color.Red;
        });

        sp.Items.Add(header);
        sp.Items.Add(scrollPanel);
        sp.Items.Add(btnClose);

        Content = sp;
    }

    private void LoadDialog()
    {
        Send.CP_GET_ACHIEVEMENTS();
        // show loading screen to make user wait for content to load
        var sp = Skin.Default.Create<StackPanel>("dialog", c => { });

        sp.Items.Add(new Label(DbManager.FindMessage("PleaseWait")));

        Content = sp;
    }

    #endregion

    #region Event Handlers

    private async void AchievementClicked(object sender, EventArgs e)
    {
        var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
        // A click that ends a drag of the list is ignored, so scrolling does not open a detail
        // dialog.
        if (scrollPanel.IsSliding) return;
        var btn = (Button)sender;
        var achievement = (AchievementData)btn.Tag;
        var dlg = new AchievementDetailDialog(Game, achievement) { ReturnScreen = this };
        Parent.Screens.Add(dlg);
        Hide();
        // This screen stays hidden until the detail dialog completes. Show then runs LoadDialog
        // again, which replaces the list with the wait message until a new packet arrives.
        await dlg.ShowDialog();
        Show();
    }

    private void Back(object sender, EventArgs e)
    {
        Close();
    }

    #endregion
    #region Input Handler
    public override void OnKeyPressed(KeyboardEventArgs args)
    {
            if (args.Key == Keys.Escape)
                Close();
            base.OnKeyPressed(args);
    }
    #endregion
    #region Methods

    public override void Show()
    {
        LoadDialog();
        base.Show();
    }

    /// <summary>
    /// Close needs ReturnScreen and Parent to be set, because both are used without null checks;
    /// going back to the main screen also clears the player's emote.
    /// </summary>
    public void Close()
    {
        Hide();
        ReturnScreen.Show();
        Parent.Screens.Remove(this);
        if (ReturnScreen.Name == ScreenIndex.MainScreen.ToString())
            Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
    }

    internal void LoadPacket(Packet packet)
    {
        _desc = new Dictionary<int, string>();
        var isComplete = Account.Instance.Achievements.Data;
        foreach (var allAchievement in DbManager.Achievements)
            _desc.Add(allAchievement.id, isComplete[allAchievement.id] ? "Complete" : "Incomplete");

        // The packet carries fourteen integers read in this fixed order. Each one replaces the
        // subtitle of one fixed achievement id with its number, so the read order must match the
        // order the sender wrote them, or values land on the wrong achievement.
        _desc[19] = packet.GetInt().ToString();
        _desc[6] = packet.GetInt().ToString();
        _desc[4] = packet.GetInt().ToString();
        _desc[8] = packet.GetInt().ToString();
        _desc[13] = packet.GetInt().ToString();
        _desc[12] = packet.GetInt().ToString();
        _desc[7] = packet.GetInt().ToString();
        _desc[16] = packet.GetInt().ToString();
        _desc[10] = packet.GetInt().ToString();
        _desc[34] = packet.GetInt().ToString();
        _desc[25] = packet.GetInt().ToString();
        _desc[24] = packet.GetInt().ToString();
        _desc[18] = packet.GetInt().ToString();
        _desc[36] = packet.GetInt().ToString();

        LoadAchievements();
        // The content has been swapped from the wait message to the list, so measurement is
        // invalidated to force a new layout for it.
        Content.InvalidateMeasure();
    }
    #endregion
}
