/*
 * Shows a dialog holding an empty vertical scroll panel and a Cancel button, built fresh each time
 * Show runs. Cancel and the Escape key both set DialogResult to Cancel and hide the dialog. Hiding
 * also removes the dialog from its parent's screen list.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;

namespace Fenmevan.Gui.Dialogs
{
	public class UpgradeStatModDialog : DialogScreen
	{
		public UpgradeStatModDialog() : base()
		{
		}

		private void LoadDialog()
		{
			// The scroll panel is given no items here.
			SliderPanel scrollPanel = new SliderPanel()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				Orientation = Orientation.Vertical,
				Size = new Size(250, GameConfig.GuiHeight - 100),
				Name = "ScrollPanel"
			};
			StackPanel mainPanel = new StackPanel()
			{
				Orientation = Orientation.Vertical,
			};

			mainPanel.Items.Add(scrollPanel);

			mainPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
			{
				c.Text = "Cancel";
				c.Size = new Size(80, 48);
				c.Clicked += (object sender, EventArgs args) => Cancel();
			}));
			var dialogPanel = Skin.Default.Create<StackPanel>("dialog", c =>
			{
			});
			dialogPanel.Items.Add(mainPanel);
			// Replacing Content, rather than adding to it, keeps repeated Show calls from stacking
			// copies of the panel.
			this.Content = dialogPanel;
		}
		
		public override void Hide()
		{
			base.Hide();
			// A dialog with no parent is only hidden.
			if (Parent != null)
				Parent.Screens.Remove(this);
		}

		private void Cancel()
		{
			this.DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		private void StatModSelected(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Hide();
		}
		public override void Show()
		{

			// The layout is built before base.Show so that the content exists when the dialog
			// appears.
			this.LoadDialog();
			base.Show();
		}
		public override void OnKeyPressed(KeyboardEventArgs e)
		{
			// Other keys are ignored, and the base handler is not called.
			if (e.Key == Keys.Escape)
				this.Cancel();
		}
	}
}
