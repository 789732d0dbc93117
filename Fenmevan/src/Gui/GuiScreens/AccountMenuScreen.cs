/*
 * Builds a menu screen whose content is a header, a horizontally sliding panel of ten buttons and
 * a red Back button. The content is rebuilt by LoadScreen both in the constructor and on every
 * Show. Most buttons go through ChangeMenu, which switches on the button's Tag string; Account,
 * Support, SwapHero and Logout have their own handlers. Child dialogs are added to the parent
 * GuiSystem's screen list, this screen hides, and in most handlers it is shown again after the
 * awaited dialog. Switching hero and logging out first check the player's combat state, then
 * disconnect the chat and channel clients.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;

namespace Fenmevan.Gui.GuiScreens
{
    /// <summary>
    /// Account menu: buttons open friends, achievements, store, guild, leaderboard, bestiary,
    /// account and support views, switch hero or log out; Back and Escape both go through Close.
    /// </summary>
    public class AccountMenuScreen : Screen, IScreen
    {
        public Game Game { get; set; }
        public Screen ReturnScreen { get; set; }
        public AccountMenuScreen(Game game)
        {
            Game = game;
            // The screen is registered under the SettingsMenuScreen index name, so any lookup by
            // that name returns this menu.
            Name = ScreenIndex.SettingsMenuScreen.ToString();
            LoadScreen();
        }

        private void LoadScreen()
        {
            // Clearing Content first drops the previous control tree, because LoadScreen runs
            // again on each Show and builds new buttons with new handlers.
            Content = null;
            HeaderControl header = new HeaderControl(DbManager.FindMessage("MainMenu"));
            // Heights come from GuiHeight: with a GuiHeight of 480 the dialog is 460 tall and the
            // scroll panel 370, which leaves room for the header and Back button.
            var dialog = Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new Size(256, GameConfig.GuiHeight - 20); });

            // The name "ScrollPanel" is what the click handlers use with FindControl to read
            // IsSliding.
            SliderPanel scrollPanel = new SliderPanel()
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Horizontal,
                Height = GameConfig.GuiHeight - 110,
                Margin = new Thickness(4)
            };
            // Each button is 236 wide, which fits inside the 256-wide dialog once the panel's
            // 4-pixel margin is added.
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Friends");
                // ChangeMenu dispatches on Tag, not on the shown text; the LB button carries the
                // tag "Leaderboard".
                c.Tag = "Friends";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += ChangeMenu;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Achievements");
                c.Tag = "Achievements";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += ChangeMenu;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Guild");
                c.Tag = "Guild";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += ChangeMenu;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Store");
                c.Tag = "Store";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += ChangeMenu;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("LB");
                c.Tag = "Leaderboard";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += ChangeMenu;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Bestiary");
                c.Tag = "Bestiary";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += ChangeMenu;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Account");
                c.Tag = "Account";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += AccountClicked;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Support2");
                c.Tag = "Support";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += SupportClicked;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("SwapHero");
                c.Tag = "SwapHero";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += SwitchPlayer;
            }));
            stackPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Logout");
                c.Tag = "Logout";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += Logout;
            }));
            scrollPanel.Items.Add(stackPanel);

            var backButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(4);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });

            dialog.Items.Add(header);
            dialog.Items.Add(scrollPanel);
            dialog.Items.Add(backButton);
            Content = dialog;
        }
        private async void SwitchPlayer(object sender, EventArgs e)
        {
            // Parent is captured up front because later steps remove screens and then use the same
            // GuiSystem.
            var gui = Parent;
            // The player counts as in combat if there is at least one attacker or the left emote
            // is Skull, Shield or SkullAbuser. In that case a confirmation dialog is shown, and
            // Cancel stops the switch.
            if (Account.Instance.Player.Attackers.Count > 0 || Account.Instance.Player.EmoteLeft == Const.EmoteType.Skull ||
                Account.Instance.Player.EmoteLeft == Const.EmoteType.Shield || Account.Instance.Player.EmoteLeft == Const.EmoteType.SkullAbuser)
                if (await gui.ShowDialog(DbManager.FindMessage("CharacterAggro"), DialogType.OK_Cancel) == DialogResult.Cancel) return;
            var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            // A click that arrives while the panel is sliding is ignored.
            if (scrollPanel.IsSliding) return;

            Account.Instance.SwitchCharacter = GameConfig.SaveCredentials;
            var entityComponent = Game.Services.GetService<EntityRenderer>();
            // All rendered entities are destroyed before the chat and channel connections are
            // closed.
            entityComponent.DestroyAll();
            FenmevanClient.Chat.Disconnect();
            FenmevanClient.Channel.Disconnect();
            if (gui.Screens.Count > 1)
            {
                // The loop walks backwards so that RemoveAt does not shift the indexes still to be
                // visited. It stops above index 1, so the first two screens stay. For example,
                // with five screens it removes and disposes 4, 3 and 2.
                for (int i = gui.Screens.Count - 1; i > 1; i--)
                {
                    Screen screen = gui.Screens[i];
                    gui.Screens.RemoveAt(i);
                    screen.Dispose();
                }
            }
            // This blocks the calling thread for 500 ms before the login screen is looked up.
            System.Threading.Thread.Sleep(500);
            // The sign-in screen is found by its index name and cast to LoginScreen. Initialize
            // runs before Show.
            var login = (LoginScreen)gui.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
            login.Initialize();
            login.Show();
        }
        private void ChangeMenu(object sender, EventArgs e)
        {
            var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            if (scrollPanel.IsSliding) return;
            var button = (Button)sender;
            // ChangeMenu gets the GuiSystem from the game services, while the other handlers use
            // Parent.
            var gui = Game.Services.GetService<GuiSystem>();
            Screen screen = null;
            switch (button.Tag)
            {
                case "Friends":
                    FriendsScreen friendScreen = new FriendsScreen(Game) { ReturnScreen = this };
                    gui.Screens.Add(friendScreen);
                    // The new friends screen is fetched back by its index name. The other tags
                    // leave screen null because their helpers handle their own display.
                    screen = gui.Screens.GetScreen(ScreenIndex.Friends.ToString());
                    break;
                case "Achievements":
                    ShowAchievements();
                    break;
                case "Store":
                    ShowPurchases(gui);
                    break;
                case "Guild":
                    ShowGuilds(gui);
                    break;
                case "Leaderboard":
                    ShowLeaderboard(gui);
                    break;
                case "Bestiary":
                    ShowBestiary(gui);
                    break;
            }
            if (screen != null)
            {
                // The current active screen is hidden only when it is not already the target, so
                // the same screen is never hidden and shown again.
                if (gui.ActiveScreen != screen)
                {
                    gui.ActiveScreen.Hide();
                    screen.Show();
                }
            }
        }
        private async void ShowAchievements()
        {
            AchievementsDialog dlg = new AchievementsDialog(Game) { ReturnScreen = this };
            // The menu hides before the dialog is added, and nothing here shows it again after the
            // await, unlike the leaderboard and bestiary paths.
            Hide();
            Parent.Screens.Add(dlg);
            await dlg.ShowDialog();
        }
        private async void ShowGuilds(GuiSystem guiSystem)
        {
            // The guild button only shows an OK message dialog; no guild screen is opened.
            await guiSystem.ShowDialog(DbManager.FindMessage("GuildsNotImplemented"), DialogType.OK);
        }
        private async void ShowPurchases(GuiSystem guiSystem)
        {
            StoreDialog dlg = new StoreDialog(Game) { ReturnScreen = this };
            Hide();
            Parent.Screens.Add(dlg);
            await dlg.ShowDialog();
        }
        private async void Logout(object sender, EventArgs e)
        {
            var gui = Parent;
            // The result starts as Cancel. The combat path sets OK once the player confirms, and
            // the normal path copies OK from the logout dialog.
            var dlgResult = DialogResult.Cancel;

            if (Account.Instance.Player.Attackers.Count > 0 || Account.Instance.Player.EmoteLeft == Const.EmoteType.Skull ||
                Account.Instance.Player.EmoteLeft == Const.EmoteType.Shield || Account.Instance.Player.EmoteLeft == Const.EmoteType.SkullAbuser)
            {
                // Cancelling the combat prompt returns right away, so this screen is not shown
                // again on that path.
                if (await gui.ShowDialog(DbManager.FindMessage("CharacterAggro"), DialogType.OK_Cancel) == DialogResult.Cancel) return;
                dlgResult = DialogResult.OK;
            }
            else
            {
                GeneralDialog logoutDlg = new GeneralDialog(DialogType.OK_Cancel, DbManager.FindMessage("ExitFenmevan")) { Name = "Logout" };
                // The active screen is hidden before the logout confirmation is added and shown.
                gui.ActiveScreen.Hide();
                gui.Screens.Add(logoutDlg);
                if (await logoutDlg.ShowDialog() == DialogResult.OK) dlgResult = DialogResult.OK;
            }
            // On OK only the chat and channel clients are disconnected. Otherwise Show rebuilds
            // and redisplays this menu.
            if (dlgResult == DialogResult.OK)
            {
                FenmevanClient.Chat.Disconnect();
                FenmevanClient.Channel.Disconnect();
            }
            else Show();
        }
        private async void ShowLeaderboard(GuiSystem guiSystem)
        {
            LeaderBoardDialog lbDlg = new LeaderBoardDialog(Game) { ReturnScreen = this };
            guiSystem.Screens.Add(lbDlg);
            Hide();
            await lbDlg.ShowDialog();
            // ReturnScreen is this menu, so after the dialog completes the menu is shown again and
            // its content rebuilt.
            lbDlg.ReturnScreen.Show();
        }
        private async void ShowBestiary(GuiSystem guiSystem)
        {
            BestiaryDialog lbDlg = new BestiaryDialog(Game) { ReturnScreen = this };
            guiSystem.Screens.Add(lbDlg);
            Hide();
            await lbDlg.ShowDialog();
            lbDlg.ReturnScreen.Show();
        }
        private async void AccountClicked(object sender, EventArgs e)
        {
            var gs = Parent;
            Hide();
            // AccountDialog takes the concrete FenmevanGame, so Game must be that type for the
            // cast to succeed.
            AccountDialog dlg = new AccountDialog((FenmevanGame)Game);
            dlg.ReturnScreen = this;
            gs.Screens.Add(dlg);
            await dlg.ShowDialog();
            // Show is overridden to call LoadScreen, so returning from the account dialog yields a
            // freshly built menu.
            Show();
        }
        private async void SupportClicked(object sender, EventArgs e)
        {
            var gs = Parent;
            Hide();
            SupportDialog dlg = new SupportDialog(Game);
            dlg.ReturnScreen = this;
            gs.Screens.Add(dlg);
            await dlg.ShowDialog();
            Show();
        }
        private void Back(object sender, EventArgs e)
        {
            // Back and Escape share Close, so both remove the screen from the parent and reset the
            // emote.
            Close();
        }
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            // After Escape closes the screen, the key is still passed to the base handler.
            if (args.Key == Keys.Escape) Close();
            base.OnKeyPressed(args);
        }
        public override void Show()
        {
            // Rebuilding before base.Show means every display, including each return from a child
            // dialog, starts from a new control tree.
            LoadScreen();
            base.Show();
        }
        public void Close()
        {
            Hide();
            // Removal is skipped when the screen has no parent. Hide still runs first, in every
            // case.
            if (Parent != null) Parent.Screens.Remove(this);
            // The player's emote is set to None only when a player exists, so Close also works
            // with no active character.
            if (Account.Instance.Player != null) Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
        }
    }
}
