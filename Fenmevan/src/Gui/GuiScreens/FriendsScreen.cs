/*
 * Shows the player's friend list as a scrollable column of buttons and lets the player pick one.
 * Entries with a true value in `FriendList` carry the "online" image and come first. The layout is
 * rebuilt from `FriendList` on every `Show`. Clicking a friend sends a request for that player's
 * appearance and closes the screen. `Close` hides this screen, shows `ReturnScreen` if one is set
 * (clearing the emote when that is the main screen), and removes this screen from its parent. As a
 * quick item, `Activate` opens the screen and `GetImage` supplies its icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Content;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Gui;
using Fenmevan.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using Fenmevan.Utils;
using MonoGame.Extended.Gui;

namespace Fenmevan.Gui.GuiScreens {

    public class FriendsScreen : Screen, IQuickItem, IScreen {

        private Game _game;

        public short Id {
            get { return 9; }
        }

        public int Time {
            get { return 0; }
        }

        public Screen ReturnScreen { get; set; }


        public FriendsScreen(Game game) {
            this._game = game;
            Name = ScreenIndex.Friends.ToString();
        }

        private void LoadScreen() {
            var wg = new List<Control>();
            var dFriends = Account.Instance.Player.FriendList;
            // OrderByDescending on the bool puts true entries before false ones, and ties sort by
            // key; for example {b:false, c:true, a:true} becomes a, c, b.
            var friends = dFriends.OrderByDescending(x => x.Value).ThenBy(x => x.Key);

            var lblHeader = new HeaderControl(DbManager.FindMessage("Friends"));

            var imgOnline = GameConfig.Atlas.GetRegion("online");

            foreach (var friend in friends) {
                wg.Add(Skin.Default.Create<Button>("square-button", c => {
                    c.Content = friend.Key;
                    // True entries get the "online" region and are left-aligned beside it; the
                    // others have no image and centred text.
                    c.Image = friend.Value ? imgOnline : null;
                    c.HorizontalImageAlignment =
                        friend.Value ? HorizontalAlignment.Left : HorizontalAlignment.Centre;
                    c.Size = new Size(236, 48);
                    // Every friend button shares one handler, which tells them apart only by the
                    // button's Content.
                    c.Clicked += FriendClicked;
                }));
            }

            // The placeholder label is added only when no friend buttons were created, so the
            // panel always shows something.
            if (wg.Count == 0)
                wg.Add(Skin.Default.Create<Label>("white-label", c => {
                    c.Text = DbManager.FindMessage("NoFriends");
                    c.Size = new Size(236, 30);
                }));

            // The name "ScrollPanel" is the key FriendClicked passes to FindControl, so renaming
            // it breaks click handling.
            var scrollPanel = new SliderPanel {
                Name = "ScrollPanel",
                Offset = new Vector2(0, 8),
                Orientation = Orientation.Vertical,
                Margin = new MonoGame.Extended.Thickness(4),
                Height = GameConfig.GuiHeight - 150
            };
            foreach (var control in wg)
                scrollPanel.Items.Add(control);

            var wgGameMenu = new StackPanel {
                Orientation = Orientation.Vertical
            };
            wgGameMenu.Items.Add(scrollPanel);
            wgGameMenu.Items.Add(new Label(" "));
            wgGameMenu.Items.Add(Skin.Default.Create<Button>("square-button", c => {
                c.Content = DbManager.FindMessage("Back");
                c.Size = new Size(236, 48);
                c.Clicked += CloseMenu;
                c.BackgroundColor = Color.Red;
            }));

            var wgMenu = Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new Size(256, GameConfig.GuiHeight - 30); });
            wgMenu.Items.Add(lblHeader);
            wgMenu.Items.Add(wgGameMenu);
            Content = wgMenu;
        }

        /// <summary>
        /// LoadScreen runs before base.Show on every show, replacing Content so the list matches
        /// the current FriendList.
        /// </summary>
        public override void Show() {
            LoadScreen();
            base.Show();
        }

        private void CloseMenu(object sender, EventArgs e) {
            Close();
        }

        private void FriendClicked(object sender, EventArgs e) {
            var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            // Clicks that arrive while the panel is sliding are ignored, so scrolling by drag
            // doesn't open a friend.
            if (scrollPanel.IsSliding) return;
            var btn = (Button)sender;
            // Content was set to the friend key in LoadScreen, so this cast recovers the player
            // name to request.
            var player = (string)btn.Content;

            Send.CP_GET_PLAYER_APPEARANCE(player);
            Close();
        }

        public override void OnKeyPressed(KeyboardEventArgs args) {
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                CloseMenu(this, EventArgs.Empty);
            base.OnKeyPressed(args);
        }

        #region IQuickItem implementation

        public bool Activate() {
            Show();
            return true;
        }

        public TextureRegion2D GetImage() {
            return GameConfig.Atlas.GetRegion("friends");
        }

        #endregion

        public void Close() {
            Hide();
            if (ReturnScreen != null) {
                ReturnScreen.Show();
                if (ReturnScreen.Name == ScreenIndex.MainScreen.ToString())
                    Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
            }

            // Parent is used without a null check, so Close requires this screen to have been
            // added to a parent.
            Parent.Screens.Remove(this);
        }
    }
}
