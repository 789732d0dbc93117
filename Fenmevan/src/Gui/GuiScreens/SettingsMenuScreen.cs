/*
 * Builds a settings menu whose buttons open dialog screens for scaling, keyboard controls (PC
 * only), PvP mode and support, then applies the chosen value. Each button handler hides this
 * screen, adds a dialog to the parent's screen list with ReturnScreen pointing back here, and
 * awaits its result. Scaling and PvP choices are written to the player's settings and sent with
 * CharacterSend.CP_UPDATE_SETTINGS. The keyboard layout is stored in GameConfig and the local
 * account settings, and is also pushed to the player movement system. Whenever this screen is
 * shown again, its content is rebuilt so the button sub-texts reflect the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Entities.Systems.Update;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.GuiScreens
{
    public class SettingsMenuScreen : Screen, IScreen
    {
        public Game Game { get; set; }
        public Screen ReturnScreen { get; set; }
        /// <summary>
        /// Builds the content once here so the screen has controls before its first Show. Show
        /// rebuilds them again later.
        /// </summary>
        public SettingsMenuScreen(Game game)
        {
            Game = game;
            this.Name = ScreenIndex.SettingsMenuScreen.ToString();
            LoadScreen();
        }
        /// <summary>
        /// Rebuilds every control from the current settings and replaces Content. Click handlers
        /// are attached to the new controls each time, so a rebuild never stacks handlers on old
        /// buttons.
        /// </summary>
        private void LoadScreen()
        {
            this.Content = null;
            var header = new HeaderControl(DbManager.FindMessage("SettingsMenu"));
            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(256, GameConfig.GuiHeight - 20);
            });
            var scrollPanel = new SliderPanel
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Vertical,
                Height = GameConfig.GuiHeight - 110,
                Margin = new Thickness(4),
            };
            var btnScaling = Skin.Default.Create<Button2>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Scaling");
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                // The sub-text is the enum name of the current scaling, not the localized label
                // used in the dialog.
                c.SubText = Account.Instance.Player.Settings.Scaling.ToString();
                c.SubTextFont = GameConfig.Fonts["smallFont"];
                c.SubTextColor = Color.Goldenrod;
                c.Clicked += ScalingClicked;
            });
            // PvPMode is cast to int and used to index this three-entry array, so the enum values
            // must be 0 to 2 in the same order as these labels.
            string[] pvpOptions = { DbManager.FindMessage("PvPOpt1"), DbManager.FindMessage("PvPOpt2"), DbManager.FindMessage("PvPOpt3") };
            var btnPvp = Skin.Default.Create<Button2>("square-button", c =>
            {
                c.Text = "PvP";
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.SubText = pvpOptions[(int)Account.Instance.Player.Settings.PvPMode];
                c.SubTextFont = GameConfig.Fonts["smallFont"];
                c.SubTextColor = Color.Goldenrod;
                c.Clicked += PvPClicked;
            });
            var btnControls = Skin.Default.Create<Button2>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Controls");
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.SubText = GameConfig.KeyboardLayout.ToString();
                c.SubTextFont = GameConfig.Fonts["smallFont"];
                c.SubTextColor = Color.Goldenrod;
                c.Clicked += ControlsClicked;
            });
            var btnSupport = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Support2");
                c.Size = new Size(236, 48);
                c.Margin = new Thickness(0, 2);
                c.Clicked += SupportClicked;
            });
            // The order of these adds sets the vertical order of the buttons: scaling, controls,
            // PvP, support.
            var panel2 = new StackPanel { Orientation = Orientation.Vertical };
            panel2.Items.Add(btnScaling);
            // On non-PC platforms the controls button is left out of the list.
            if (GameConfig.IsPC)
                panel2.Items.Add(btnControls);
            panel2.Items.Add(btnPvp);
            panel2.Items.Add(btnSupport);
            scrollPanel.Items.Add(panel2);
            var btnBack = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(4);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });
            panel.Items.Add(header);
            panel.Items.Add(scrollPanel);
            panel.Items.Add(btnBack);
            Content = panel;
        }
        /// <summary>
        /// Only works as a handler on a ComboBox, because the sender is cast to one. The selected
        /// index becomes the PvP mode, and the settings are then sent to the server.
        /// </summary>
        private void PvpChanged(object sender, EventArgs e)
        {
            var combo = (ComboBox)sender;
            Account.Instance.Player.Settings.PvPMode = (PvPModeSetting)combo.SelectedIndex;
            var game = (FenmevanGame)Game;
            CharacterSend.CP_UPDATE_SETTINGS(game);
        }
        private async void ScalingClicked(object sender, EventArgs e)
        {
            // Parent is captured first so the dialog can be added to the same screen list this
            // screen belongs to.
            var gs = Parent;
            Hide();
            // These keys line up by position with the localized labels below. IndexOf on the
            // current scaling name gives the starting selection, for example "large" gives 3. A
            // name missing from the list gives -1.
            var optionsScale = new List<string>() { "xsmall", "small", "normal", "large", "xlarge" };
            var options = new [] { DbManager.FindMessage("xsmall"), DbManager.FindMessage("small"), DbManager.FindMessage("normal"), DbManager.FindMessage("large"), DbManager.FindMessage("xlarge") };
            var dlg = new ComboDialog(DbManager.FindMessage("ScalingMode"), options, optionsScale.IndexOf(Account.Instance.Player.Settings.Scaling.ToString()));
            dlg.ReturnScreen = this;
            gs.Screens.Add(dlg);
            var result = await dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                var game = (FenmevanGame)Game;
                // The chosen position is mapped back to its key and parsed into ScalingEnum. If
                // the key matched no member, TryParse leaves scaleIndex at the enum's default
                // value.
                var scale = optionsScale[dlg.SelectedIndex];
                Enum.TryParse(scale, out ScalingEnum scaleIndex);
                Account.Instance.Player.Settings.Scaling = scaleIndex;
                CharacterSend.CP_UPDATE_SETTINGS(game);
                game.InitializeViewports = true;
            }
            Show();
        }
        private async void PvPClicked(object sender, EventArgs e)
        {
            var gs = Parent;
            Hide();
            var dlg = new PvpDialog(DbManager.FindMessage("PvPMode"));
            dlg.ReturnScreen = this;
            gs.Screens.Add(dlg);
            var result = await dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                var game = (FenmevanGame)Game;
                // The dialog index is cast directly to PvPModeSetting, so the dialog's choices
                // must follow the enum order.
                Account.Instance.Player.Settings.PvPMode = (PvPModeSetting)dlg.SelectedIndex;
                CharacterSend.CP_UPDATE_SETTINGS(game);
            }
        }
        private async void ControlsClicked(object sender, EventArgs e)
        {
            var gs = Parent;
            Hide();
            // Enum.GetNames lists names in value order, so casting the current layout to int for
            // the starting index assumes the Keyboards values run 0, 1, 2 and so on without gaps.
            var options = Enum.GetNames(typeof(Keyboards));
            var dlg = new ComboDialog(DbManager.FindMessage("Controls"), options, (int)GameConfig.KeyboardLayout);
            dlg.ReturnScreen = this;
            gs.Screens.Add(dlg);
            var result = await dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                var game = (FenmevanGame)Game;
                var keyboard = (Keyboards)dlg.SelectedIndex;
                // The layout is set in GameConfig for this session and also saved in the account
                // settings object that Utility loads and saves.
                GameConfig.KeyboardLayout = keyboard;
                var account = Utility.LoadSettings(Game);
                account.Keyboard = (int)keyboard;
                Utility.SaveSettings(account);
                // Looks up the World among the game components so its PlayerMovementSystem can
                // take the new keys at once. SetKeys is skipped if that system is not found.
                var world = (World)Game.Components.Where(f => f is World).FirstOrDefault();
                var comp = (PlayerMovementSystem)world.GetUpdateSystem<PlayerMovementSystem>();
                if (comp != null)
                    comp.SetKeys(keyboard);
            }
            Show();
        }
        private async void SupportClicked(object sender, EventArgs e)
        {
            var gs = Parent;
            Hide();
            var dlg = new SupportDialog(Game);
            dlg.ReturnScreen = this;
            gs.Screens.Add(dlg);
            await dlg.ShowDialog();
            Show();
        }
        private void Back(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Escape does the same as the Back button. The key is still passed on to the base handler
        /// afterwards.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            if (args.Key == Keys.Escape)
                Close();
            base.OnKeyPressed(args);
        }
        /// <summary>
        /// Rebuilds the content before showing, so values changed in a dialog appear on the
        /// buttons.
        /// </summary>
        public override void Show()
        {
            LoadScreen();
            base.Show();
        }
        /// <summary>
        /// Hides this screen, shows the return screen if there is one, then removes this screen
        /// from its parent's list.
        /// </summary>
        public void Close()
        {
            Hide();
            if (ReturnScreen != null)
                ReturnScreen.Show();
            Parent.Screens.Remove(this);
            // When the return screen is the main screen, the player's emote is reset to None.
            if (ReturnScreen != null && ReturnScreen.Name == ScreenIndex.MainScreen.ToString())
                Account.Instance.Player.SetEmote(EmoteType.None, true, true);
        }
    }
}
