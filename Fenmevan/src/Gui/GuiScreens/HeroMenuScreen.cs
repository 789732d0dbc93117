/*
 * Hero menu that routes the player to inventory, stats, spells, appearance, settings and
 * quick-slot screens. Each menu button carries a string Tag that ChangeMenu switches on.
 * Inventory, stats and spells screens are created with this screen as their ReturnScreen and added
 * to the GuiSystem. Each is then looked up by its ScreenIndex name and swapped in for the active
 * screen. The other three options go through helpers that hide this menu and open a settings
 * screen or await a dialog, sending a network update when the dialog returns OK. The layout is
 * built in the constructor and rebuilt on every Show. Close detaches the menu and resets the
 * player's emote.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.GuiScreens
{
	public class HeroMenuScreen:Screen,IScreen
	{
		public Game Game { get; set; }

		public Screen ReturnScreen { get; set; }

		public HeroMenuScreen(Game game)
		{
			Game = game;
			Name = ScreenIndex.SettingsMenuScreen.ToString();
			LoadScreen();
		}

		void LoadScreen()
		{
			// Content is cleared first so the rebuilt menu replaces, rather than sits beside, the
			// previous one.
			Content = null;

			var lblHeader = new HeaderControl(DbManager.FindMessage("HeroMenu"));

			var menu = Skin.Default.Create<StackPanel>("dialog", c =>
			                                           c.Size = new Size(256, GameConfig.GuiHeight - 20));

			// "ScrollPanel" is the name ChangeMenu looks up to check whether the panel is sliding.
			var scrollPanel = new SliderPanel {
				Name = "ScrollPanel",
				Orientation = Orientation.Vertical,
				Height = GameConfig.GuiHeight - 110,
				Margin = new Thickness(4)
			};
			var wgGameMenu = new StackPanel {
				Orientation = Orientation.Vertical,
				Items = {
					Skin.Default.Create<Button>("square-button", c => {
						c.Text = DbManager.FindMessage("Inventory");
						// The Tag, not the localized Text, is the key ChangeMenu matches, so Tag
						// values must stay equal to the case labels there.
						c.Tag = "Inventory";
						c.Size = new Size(236, 48);
						c.Margin = new Thickness(0, 2);
						c.Clicked += ChangeMenu;
					}),
					Skin.Default.Create<Button>("square-button", c => {
						c.Text = DbManager.FindMessage("Stats");
						c.Tag = "Stats";
						c.Size = new Size(236, 48);
						c.Margin = new Thickness(0, 2);
						c.Clicked += ChangeMenu;
					}),
					Skin.Default.Create<Button>("square-button", c => {
						c.Text = DbManager.FindMessage("Spells");
						c.Tag = "Spells";
						c.Size = new Size(236, 48);
						c.Margin = new Thickness(0, 2);
						c.Clicked += ChangeMenu;
					}),
					Skin.Default.Create<Button>("square-button", c => {
						c.Text = DbManager.FindMessage("Appearance");
						c.Tag = "Appearance";
						c.Size = new Size(236, 48);
						c.Margin = new Thickness(0, 2);
						c.Clicked += ChangeMenu;
					}), 
					Skin.Default.Create<Button>("square-button", c => {
						c.Text = DbManager.FindMessage("Settings");
						c.Tag = "Settings";
						c.Size = new Size(236, 48);
						c.Margin = new Thickness(0, 2);
						c.Clicked += ChangeMenu;
					}),
					Skin.Default.Create<Button>("square-button", c => {
						c.Text = DbManager.FindMessage("QuickSlots");
						c.Tag = "QuickSlots";
						c.Size = new Size(236, 48);
						c.Margin = new Thickness(0, 2);
						c.Clicked += ChangeMenu;
					})
				}
			};

			var wgBack = Skin.Default.Create<Button>("square-button", c => {
				c.Text = DbManager.FindMessage("Back");
				c.Size = new Size(75, 48);
				c.Margin = new Thickness(4);
				c.Clicked += Back;
				c.BackgroundColor = Color.Red;
			});

			scrollPanel.Items.Add(wgGameMenu);
			menu.Items.Add(lblHeader);
			menu.Items.Add(scrollPanel);
			menu.Items.Add(wgBack);
			Content = menu;
		}

		void ChangeMenu(object sender, EventArgs e)
		{
			var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
			// Clicks that arrive while the panel is sliding are ignored, so dragging the list
			// doesn't open a submenu.
			if (scrollPanel.IsSliding) return;
			var button = (Button)sender;
			var guiHelper = Game.Services.GetService<GuiSystem>();
			Screen screen = null;
			switch (button.Tag as string) {
				case "Inventory":
					var inventoryScreen = new InventoryScreen(Game) { ReturnScreen = this };
					guiHelper.Screens.Add(inventoryScreen);
					// After adding the new screen it is fetched back by its ScreenIndex name; if
					// the lookup yields null, the block at the end shows nothing.
					screen = guiHelper.Screens.GetScreen(ScreenIndex.InventoryScreen.ToString());
					break;
				case "Stats":
					var statsScreen = new StatsScreen(Game) { ReturnScreen = this };
					guiHelper.Screens.Add(statsScreen);
					screen = guiHelper.Screens.GetScreen(ScreenIndex.StatsScreen.ToString());
					break;
				case "Spells":
					var spellsScreen = new SpellsScreen(Game) { ReturnScreen = this };
					guiHelper.Screens.Add(spellsScreen);
					screen = guiHelper.Screens.GetScreen(ScreenIndex.AbilitiesScreen.ToString());
					break;
				case "Appearance":
					ShowAppearance(guiHelper);
					// Appearance returns here, while Settings and QuickSlots break, but all three
					// leave screen null, so the swap below is skipped.
					return;
				case "Settings":
					ShowSettings(guiHelper);
					break;
				case "QuickSlots":
					ShowQuickSlots(guiHelper);
					break;
			}
			if (screen != null) {
				// The hide/show swap is skipped when the target is already active, so the current
				// screen isn't hidden and reshown.
				if (guiHelper.ActiveScreen != screen) {
					guiHelper.ActiveScreen.Hide();
					screen.Show();
				}
			}
		}

		void ShowSettings(GuiSystem guiSystem)
		{
			var settingsMenuScreen = new SettingsMenuScreen(Game) { ReturnScreen = this };
			guiSystem.Screens.Add(settingsMenuScreen);
			Hide();
			settingsMenuScreen.Show();
		}

		/// <summary>
		/// Being async void, ChangeMenu does not wait for this method. The dialog is opened for the
		/// hero's current gender and loaded with the current appearance, and the chosen appearance
		/// is sent only when the result is OK.
		/// </summary>
		async void ShowAppearance(GuiSystem guiSystem)
		{
			var appearance = (HeroAppearance)Account.Instance.Player.Appearance;
            var appearanceDlg = new Screens.Dialogs.HeroAppearanceDialog(Game, appearance.Gender, false, Const.SkinShop.All);
            appearanceDlg.ReturnScreen = this;
            guiSystem.Screens.Add(appearanceDlg);
            Hide();
            appearanceDlg.LoadAppearance(Account.Instance.Player.Appearance);
            if (await appearanceDlg.ShowDialog() == Screens.Dialogs.DialogResult.OK)
                Send.CP_CHANGE_APPEARANCE(appearanceDlg.Appearance);
		}

		/// <summary>
		/// The menu is hidden while the dialog is open and the settings are sent only on OK, but
		/// Show runs whatever the result, rebuilding the menu via LoadScreen.
		/// </summary>
		async void ShowQuickSlots(GuiSystem guiSystem)
		{
			Hide();
			var dlg = new Screens.Dialogs.QuickSlotDialog(Game);
			dlg.ReturnScreen = this;
			guiSystem.Screens.Add(dlg);
			if(await dlg.ShowDialog() == Screens.Dialogs.DialogResult.OK)
				CharacterSend.CP_UPDATE_SETTINGS((FenmevanGame)Game);
			Show();
		}

		void Back(object sender, EventArgs e)
		{
			Close();
		}

		public override void OnKeyPressed(KeyboardEventArgs args)
		{
			if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
				Close();
			base.OnKeyPressed(args);
		}

		/// <summary>
		/// LoadScreen runs before base.Show so every reopen, including the one after the quick-slot
		/// dialog, gets a fresh layout.
		/// </summary>
		public override void Show()
		{
			LoadScreen();
			base.Show();
		}

		#region IScreen implementation

		/// <summary>
		/// Unlike a ReturnScreen-based close, no other screen is shown here. The parent removal is
		/// skipped when Parent is null, and the emote is reset every time.
		/// </summary>
		public void Close()
		{
			Hide();
			if (Parent != null)
				Parent.Screens.Remove(this);
			Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
		}

		#endregion
	}
}
