/*
 * Shows a message with up to two buttons chosen by DialogType and records the answer in
 * DialogResult. Each Show rebuilds the layout: a label holding Message sits inside a slider panel
 * whose height is capped for tall text, above a centred row of Cancel/No, a spacer and OK/Yes. OK
 * or Enter sets DialogResult to OK and removes the dialog from its parent. Cancel, Escape or any
 * Hide sets it to Cancel, removes the dialog and shows ReturnScreen if one is set.
 */
using System.Collections.Generic;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;
using MonoGame.Extended.BitmapFonts;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using Microsoft.Xna.Framework.Input;

namespace Fenmevan.Gui.Dialogs
{
    class GeneralDialog : DialogScreen
    {
        public DialogType DialogType { get; set; }
        public string Message { get; set; }
        public GeneralDialog(Game _game)
        {
            DialogType = DialogType.OK;
        }
        /// <summary>
        /// With the default arguments this gives an OK-only dialog with an empty message.
        /// </summary>
        public GeneralDialog(DialogType dialogType = DialogType.OK, string message = "")
        {
            DialogType = dialogType;
            Message = message;
        }
        private void LoadDialog()
        {
            Button buttonCancel = null;
            // Cancel/No is created for OK_Cancel, Cancel and Yes_No, and OK/Yes is created for
            // OK_Cancel, OK and Yes_No. The spacer is created only when both buttons exist, and
            // Yes_No switches the captions to No and Yes.
            if (DialogType == DialogType.OK_Cancel || DialogType == DialogType.Cancel || DialogType == DialogType.Yes_No)
            {
                buttonCancel = Skin.Default.Create<Button>("square-button", (d) =>
                {
                    d.Text = DialogType == DialogType.Yes_No ? DbManager.FindMessage("No") : DbManager.FindMessage("Cancel");
                    d.Size = new MonoGame.Extended.Size(75, 48);
                    d.Margin = new MonoGame.Extended.Thickness(1);
                    d.Clicked += (sender, args) => CancelClicked();
                });
            }
            Label spacer = null;
            
            if (DialogType == DialogType.OK_Cancel || DialogType == DialogType.Yes_No)
                spacer = Skin.Default.Create<Label>("white-label", (c) =>
                {
                    c.Text = "";
                    c.Name = "Spacer";
                    c.Width = 50;
                });
            Button buttonOK = null;
            if (DialogType == DialogType.OK_Cancel || DialogType == DialogType.OK || DialogType == DialogType.Yes_No)
            {
                buttonOK = Skin.Default.Create<Button>("square-button", (d) =>
                {
                    d.Text = DialogType == DialogType.Yes_No ? DbManager.FindMessage("Yes") : DbManager.FindMessage("OK");
                    d.Size = new MonoGame.Extended.Size(75, 48);
                    d.Margin = new MonoGame.Extended.Thickness(1);
                    d.Clicked += (sender, args) => OKClicked();
                });
            }
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            // Controls not created for this DialogType are still null here; the order places
            // Cancel on the left and OK on the right.
            panel.Items.Add(buttonCancel);
            panel.Items.Add(spacer);
            panel.Items.Add(buttonOK);
            var panel2 = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            panel2.HorizontalAlignment = HorizontalAlignment.Centre;
            panel2.Items.Add(panel);
            var labelText = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = Message;
                c.AutoFit = true;
                c.Width = 350;
                c.Name = "Label";
                c.Padding = 2;
            });
            // The label's content size is measured against Parent so the scroll area can be sized
            // before layout.
            var txtSize = labelText.GetContentSize(Parent);
            var sliderHeight = 0;
            // The height stays 0 unless the text is taller than GuiHeight minus 100, in which case
            // it is set to that limit; with a GuiHeight of 480, text taller than 380 gets a
            // 380-high area.
            if (txtSize.Height > GameConfig.GuiHeight - 100) sliderHeight = GameConfig.GuiHeight - 100;
            var spanel = new SliderPanel()
            {
                Orientation = Orientation.Vertical
            };
            spanel.Items.Add(labelText);
            spanel.VerticalAlignment = VerticalAlignment.Top;
            spanel.HorizontalAlignment = HorizontalAlignment.Centre;
            spanel.Height = sliderHeight;
            var mainPanel = Skin.Default.Create<StackPanel>("dialog", (c) =>
            {

            });
            mainPanel.Items.Add(spanel);
            mainPanel.Items.Add(panel2);
            Content = mainPanel;
        }

        private void CancelClicked()
        {
            Hide();
        }
        /// <summary>
        /// Unlike the cancel path, this does not call Hide, so DialogResult stays OK and
        /// ReturnScreen is not shown.
        /// </summary>
        private void OKClicked()
        {
            DialogResult = DialogResult.OK;
            if (Parent != null) Parent.Screens.Remove(this);
        }
        /// <summary>
        /// DialogResult is set after base.Hide, so every Hide, including the one from
        /// CancelClicked, ends with Cancel.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            if (ReturnScreen != null) ReturnScreen.Show();
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Enter and Escape work regardless of which buttons DialogType created, and the base
        /// handler is not called.
        /// </summary>
        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs e)
        {
            if (e.Key == Keys.Enter) OKClicked();
            else if (e.Key == Keys.Escape) CancelClicked();
        }
    }
}
