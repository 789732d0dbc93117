/*
 * Builds and runs the home menu: a full-size panel holding the title image, a panel for the
 * current hero and a column of clickable labels, placed side by side in landscape or stacked in
 * portrait. LoadLogin builds the whole widget tree from GameConfig and the account's current
 * player. Hide drops that tree by nulling Content, and Show prunes extra screens and rebuilds it,
 * so each return to this screen reads the player data again. A click handler either sends a
 * request, opens another screen, or hides this screen while a dialog is awaited and then shows it
 * again.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using System;
using Fenmevan.WorldContent;
using Fenmevan.Network;

namespace Fenmevan.Gui.GuiScreens
{
    /// <summary>
    /// Game is kept so handlers can reach GuiSystem through Game.Services; some handlers cast it to
    /// FenmevanGame.
    /// </summary>
    class HomeScreen : Screen
	{
		public Game Game { get; set; }

		public HomeScreen(Game game)
		{ 
			Game = game;
			// Show compares against this name, so screens carrying it are kept in the collection
			// during its cleanup.
			Name = ScreenIndex.HomeScreen.ToString();

			// Content is built here once and built again on every Show, since Hide discards it.
			LoadLogin();
		}

		public void LoadLogin()
		{
            // Menu labels sit left in the 160-wide landscape column and are centred across the
            // full-width portrait column.
            HorizontalAlignment ha = GameConfig.Orientation == WindowOrientation.Landscape
                ? HorizontalAlignment.Left
                : HorizontalAlignment.Centre;
            // The root fills the whole GUI area; a horizontal stack puts the menu column and the
            // title column side by side in landscape.
            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
			{
				c.Size = new Size(GameConfig.GuiWidth,GameConfig.GuiHeight);
                c.Orientation = GameConfig.Orientation == WindowOrientation.Landscape ? Orientation.Horizontal : Orientation.Vertical;
                c.HorizontalAlignment = HorizontalAlignment.Left;
				c.VerticalAlignment = VerticalAlignment.Top;
			});

            var imgTitle = new Image(GameConfig.Atlas.GetRegion("fenmevan-title"))
            {
                Size = new Size(342, 150), ImageSize = new Size2(342, 150)
            };

            // Every entry is 46 pixels high, and the spacer math below assumes seven such entries,
            // so adding one, removing one or changing this height also means changing the 322 used
            // there.
            var play = Skin.Default.Create<Label>("white-label", c =>
			{
				c.Text = DbManager.FindMessage("Play");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f,2.5f);
				c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
            });

			var swapHero = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("SwapHero");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
            });

			var accountSetings = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Account");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
            });

			var exit = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("CloseApp");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
            });

            var credits = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Credits");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
            });

            var rules = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("Rules");
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
            });

            // This entry has no text; only the atlas icon shows.
            var discord = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Height = 46;
                c.Font = GameConfig.Fonts["smallFont"];
                c.Padding = new Thickness(10);
                c.Image = GameConfig.Atlas.GetRegion("discord-icon");
                c.HorizontalImageAlignment = HorizontalAlignment.Left;
                c.PressedColor = Color.Goldenrod;
                c.TextScale = new Vector2(2.5f, 2.5f);
                c.HorizontalTextAlignment = HorizontalAlignment.Left;
                c.HorizontalAlignment = ha;
                c.Origin = new Point(6, 6);
            });

            play.Clicked += (sender, args) => Play();
            swapHero.Clicked += (sender, args) => SwapHero();
            accountSetings.Clicked += (sender, args) => ShowAccount();
            exit.Clicked += (sender, args) => Exit();
            credits.Clicked += (sender, args) => Credits();
            rules.Clicked += (sender, args) => Rules();
            discord.Clicked += (sender, args) => Discord();

            // The hero panel is built before the sizes are worked out, because the portrait
            // heights subtract its Height.
            StackPanel heroPanel = CreateHeroPanel();
            int left = GameConfig.Orientation == WindowOrientation.Landscape
                ? 160
                : GameConfig.GuiWidth;
            // In portrait with GuiWidth 720 and GuiHeight 1280, the hero panel is 360 high, so
            // down is 1280 - 150 - 360 = 770 and the spacer gets 770 - 322 = 448.
            int down = GameConfig.Orientation == WindowOrientation.Landscape
                ? GameConfig.GuiHeight
                : GameConfig.GuiHeight - imgTitle.Height - heroPanel.Height;
            // The spacer label takes this height so the seven 46-pixel entries (322 in total) sit
            // near the bottom. With GuiHeight 720 in landscape, the spacer is 398.
            int up = GameConfig.Orientation == WindowOrientation.Landscape
                ? GameConfig.GuiHeight - 322
                : GameConfig.GuiHeight - imgTitle.Height- heroPanel.Height - 322;
            // The spacer label comes first so it pushes the seven entries toward the bottom of the
            // column.
            StackPanel mainPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Width = left,
                Height = down,
                HorizontalAlignment = HorizontalAlignment.Left,
                Items = {
                        new Label { Height = up},
                        play,
                        swapHero,
                        accountSetings,
                        exit,
                        credits,
                        rules,
                        discord
                        }
            };


            StackPanel content;
            // In landscape the menu column is added first so it sits left, with title and hero
            // stacked to its right; in portrait title, hero and menu run top to bottom.
            if (GameConfig.Orientation == WindowOrientation.Landscape)
            {
                StackPanel title = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    Items = { imgTitle, heroPanel }
                };
                content = title;
                panel.Items.Add(mainPanel);
                panel.Items.Add(content);
            }
            else
            {
                panel.Items.Add(imgTitle);
                panel.Items.Add(heroPanel);
                panel.Items.Add(mainPanel);
            }
                
            // Assigning Content shows the tree; Hide sets it back to null.
            Content = panel;
       	}		

		void Discord()
		{
            ((FenmevanGame)Game).OnOpenBrowser("https://discord.gg/XXXXXXX");
		}
		/// <summary>
		/// With no player selected, the click does nothing; otherwise it sends a request carrying
		/// the player's Index and leaves this screen unchanged.
		/// </summary>
		void Play()
		{
            if (Account.Instance.Player != null)
                Send.CP_GET_CHARACTER(Account.Instance.Player.Index);
        }

        /// <summary>
        /// The active screen is hidden, which drops this screen's content if it is the one showing,
        /// and a new selection screen is built, added and shown on every click.
        /// </summary>
        void SwapHero()
        {
            GuiSystem gs = Game.Services.GetService<GuiSystem>();
            gs.ActiveScreen.Hide();
            var charList = (SelectCharacterScreen)gs.Screens.GetScreen(ScreenIndex.CharacterSelectionScreen.ToString());
            SelectCharacterScreen charListNew = new SelectCharacterScreen(Game);
            gs.Screens.Add(charListNew);
            charListNew.Show();
        }

        /// <summary>
        /// This screen is not hidden here, and each click adds a new AccountScreen to the
        /// collection.
        /// </summary>
        void ShowAccount()
		{
            GuiSystem gs = Game.Services.GetService<GuiSystem>();
            AccountScreen accScreen = new AccountScreen((FenmevanGame)Game);
            gs.Screens.Add(accScreen);
            accScreen.Show();
        }

		/// <summary>
		/// The dialog is added before Hide, and once its ShowDialog task completes, ReturnScreen
		/// (this screen) is shown again, which rebuilds the menu.
		/// </summary>
		async void Credits()
		{ 
			GuiSystem gs = Game.Services.GetService<GuiSystem>();
			CreditsDialog creditDlg = new CreditsDialog { ReturnScreen = this };
			Parent.Screens.Add(creditDlg);
			
			Hide();
			await creditDlg.ShowDialog();
			creditDlg.ReturnScreen.Show();
		}
        async void Rules()
        {
            GuiSystem gs = Game.Services.GetService<GuiSystem>();
            // Same flow as Credits, but with an OK-only dialog holding the rules text.
            GeneralDialog creditDlg = new GeneralDialog(DialogType.OK, DbManager.GetRules()) { ReturnScreen = this };
            Parent.Screens.Add(creditDlg);

            Hide();
            await creditDlg.ShowDialog();
            creditDlg.ReturnScreen.Show();
        }

        /// <summary>
        /// Hiding first drops the menu while the confirmation is open; Cancel calls Show, which
        /// prunes screens and rebuilds the menu.
        /// </summary>
        async void Exit()
		{
			Hide();

			GeneralDialog logoutDlg = new GeneralDialog(DialogType.OK_Cancel, DbManager.FindMessage("ExitFenmevan"));
			GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
			guiSystem.Screens.Add(logoutDlg);
			
			if (await logoutDlg.ShowDialog() == DialogResult.OK)
                Game.Exit();
			else
                Show();
		}

        /// <summary>
        /// Without a player, both labels are empty and the image region is null.
        /// </summary>
        StackPanel CreateHeroPanel()
        {
            string name = "";
            string level = "";
            TextureRegion2D img = null;
            Player player = Account.Instance.Player;
            if (player != null)
            {
                name = player.Name;
                img = player.Appearance.GetImage();
                // The number is appended straight after the message text, with no separator added.
                level = DbManager.FindMessage("Level") + player.Level.ToString();
            }
            // Landscape with GuiHeight 720 gives 360; portrait with GuiWidth 720 and GuiHeight
            // 1280 gives min(360, 540) = 360.
            float height = 200;
            if (GameConfig.Orientation == WindowOrientation.Landscape)
                 height = GameConfig.GuiHeight * 0.5f;
            else
                height = Math.Min(GameConfig.GuiWidth * 0.5f, (GameConfig.GuiHeight - 200) * 0.5f); 

            // The landscape width leaves 200 pixels for the menu column's side of the screen.
            StackPanel lvStep = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Width = GameConfig.Orientation == WindowOrientation.Landscape? GameConfig.GuiWidth - 200 : GameConfig.GuiWidth,
				Height = (int)height,
                Items = {
						new Label(level){ TextColor = Color.White, Font= GameConfig.Fonts["smallFont"], TextScale = new Vector2(1.5f, 1.5f), Height=30, Origin = new Point(-10,0)},
						new Image(img){Size = new Size((int)height-60, (int)height-60)},
						new Label(name){ TextColor = Color.White, Font= GameConfig.Fonts["smallFont"], TextScale = new Vector2(1.5f, 1.5f), Height = 30, Width = 120, Origin = new Point(-10,0)},
						}
            };
            return lvStep;
        }

        public override void Show()
        {
            // Any exception during cleanup or rebuild is swallowed, and base.Show is then skipped.
            try
            {
                GuiSystem gSystem = Game.Services.GetService<GuiSystem>();
                if (gSystem.Screens.Count > 1)
                {
                    // The loop runs from the last index down to 2, so the screens at indexes 0 and
                    // 1 are never touched; each non-null screen above them is disposed, and
                    // removed as well unless it carries the home screen's name.
                    for (int i = gSystem.Screens.Count - 1; i > 1; i--)
                    {
                        Screen appWindow = gSystem.Screens[i];
                        if (appWindow != null && appWindow.Name != ScreenIndex.HomeScreen.ToString())
                            gSystem.Screens.Remove(appWindow);
                        if (appWindow != null)
                            appWindow.Dispose();
                    }
                }
                // The content must be rebuilt before base.Show because Hide left Content null.
                LoadLogin();
                base.Show();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Nulling Content throws away the widget tree, so nothing built by LoadLogin outlives a
        /// hide.
        /// </summary>
        public override void Hide()
        {
            Content = null;
            base.Hide();
        }
    }
}
