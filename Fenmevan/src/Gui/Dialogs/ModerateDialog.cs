/*
 * Builds a moderation dialog that lists each given player's name, level, last-played time and IP
 * address, with a Bot button per player and one shared Moderate button. Show rebuilds the panel
 * tree through LoadDialog on every call before the base dialog becomes visible. Moderate hides
 * this dialog, adds a RapSheetDialog that returns here, and requests the rap sheet for the first
 * player's account. Bot, the Close button and Escape all end in Close, which removes the dialog
 * from its parent and shows ReturnScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System.Collections.Generic;

namespace Fenmevan.Gui.Dialogs
{
	class ModerateDialog : Screens.Dialogs.DialogScreen
	{
		List<Player> _characters;
		Game _game;
		string _name;
		public ModerateDialog(Game game, string name, List<Player> characters)
		{
			_game = game;
			_name = name;
			_characters = characters;
		}

		void LoadDialog()
		{
			var dlg = Skin.Default.Create<StackPanel>("dialog", c =>
			{
			});

			var stack = new StackPanel() { Orientation = MonoGame.Extended.Gui.Orientation.Vertical };

			foreach (var character in _characters)
			{
				// The "g" format gives the current culture's short date plus short time.
				var levelText = new Label("Level: " + character.Level + " \nLast Played: " + character.LastPlayed.ToString("g") + " \nIP Address: " + character.IpAddress);

				var field = new StackPanel() { Orientation = MonoGame.Extended.Gui.Orientation.Vertical};
				var fieldstack = new StackPanel() { Orientation = MonoGame.Extended.Gui.Orientation.Horizontal};
				field.Items.Add(new Label(character.Name) { TextColor = Color.Black });
				field.Items.Add(new LineControl() { Width = 220, BackgroundColor = Color.Black });
				field.Items.Add(levelText);

				var botBtn = Skin.Default.Create<Button>("square-button", c =>
				{
					c.Text = "Bot";
					c.Size = new MonoGame.Extended.Size(60, 54);
					c.BackgroundColor = Color.CornflowerBlue;
					c.Margin = new MonoGame.Extended.Thickness(4);
					c.Clicked += (sender, args) => Bot(sender, args);
					c.Name = "Bot";
					// The player name rides on Tag so Bot can read it back from the sender.
					c.Tag = character.Name;
					// Visible when Authority is below 3 or exactly 4, so a value of 3 or 5 hides
					// it.
					c.IsVisible = Account.Instance.Authority < 3 || Account.Instance.Authority == 4;
				});

				fieldstack.Items.Add(field);
				fieldstack.Items.Add(botBtn);

				stack.Items.Add(fieldstack);
			}

			var buttonStack = new StackPanel() { Orientation = MonoGame.Extended.Gui.Orientation.Horizontal,};

			buttonStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
			{
				c.Text = "Moderate";
				c.Size = new MonoGame.Extended.Size(100, 54);
				c.BackgroundColor = Color.Purple;
				c.Margin = new MonoGame.Extended.Thickness(4);
				c.Clicked += (sender, args) => Moderate();
				c.Name = "Moderate";
				c.IsVisible = Account.Instance.Authority < 3 || Account.Instance.Authority == 4;
			}));
			// This empty label of width 100 only spaces Moderate apart from Close.
			buttonStack.Items.Add(new Label() { Width = 100});

			buttonStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
			{
				c.Text = "Close";
				c.Name = "Close";
				c.Size = new MonoGame.Extended.Size(75, 48);
				c.HorizontalAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Left;
				c.Clicked += (sender, args) => Close();
				c.BackgroundColor = Color.Red;
			}));
			buttonStack.VerticalAlignment = MonoGame.Extended.Gui.VerticalAlignment.Bottom;

			dlg.Items.Add(stack);
			dlg.Items.Add(buttonStack);

			Content = dlg;
		}

		async void Moderate()
		{
			var modDlg = new RapSheetDialog(_game, _name, 2);
			// Setting ReturnScreen lets the rap sheet dialog come back to this dialog.
			modDlg.ReturnScreen = this;
			Hide();
			Parent.Screens.Add(modDlg);
			// Only the first entry's AccountId is sent, so the list must hold at least one player;
			// an empty list throws here.
			Network.Send.CP_GET_RAP_SHEET(_characters[0].AccountId);
			await modDlg.ShowDialog();

		}

		void Bot(object sender, System.EventArgs e)
		{
			// Close runs before the send, but the sender button still carries its Tag.
			Close();
			var charName = (string)((Button)sender).Tag;
			Network.Send.CP_BOT(charName);
		}

		void Close()
		{
			// A result already set is kept; only a dialog closed without one becomes Cancel.
			if (DialogResult == DialogResult.None)
				DialogResult = DialogResult.Cancel;

			if (Parent != null)
				Parent.Screens.Remove(this);

			// ReturnScreen is used without a null check, so it must be set before Close runs.
			ReturnScreen.Show();
		}

		public override void Show()
		{
			// Content is rebuilt on every Show, replacing the previous panels.
			LoadDialog();
			base.Show();
		}

		public override void OnKeyPressed(KeyboardEventArgs e)
		{
			if (e.Key == Keys.Escape)
				Close();
		}
	}
}
