/*
 * Shows a message label above a progress bar whose color moves from red through yellow to green as
 * progress rises. Show builds the content, so UpdateProgress needs Show to have run first to
 * create the bar. Hide cancels the dialog, removes it from its parent and shows ReturnScreen if
 * one is set.
 */
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Gui.GuiScreens;
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using Fenmevan.Network;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    internal class ProgressDialog : DialogScreen
    {
        /// <summary>
        /// Assigned only in LoadDialog, which Show calls.
        /// </summary>
        private ProgressBar _progressBar;
        public string Message { get; set; }


        public ProgressDialog(string message = "")
        {
            Message = message;
            Name = "ProgressDialog";
        }

        /// <summary>
        /// Value runs from 0 to 1; a single call sets both the fill and its color.
        /// </summary>
        public void UpdateProgress(float value)
        {
            _progressBar.Progress = value;
            _progressBar.BarColor = GetProgressColor(value);
        }

        private void LoadDialog()
        {
            var label = Skin.Default.Create<Label>("white-label", c =>
            {
                // Message is read when the content is built, so a change made before Show takes
                // effect.
                c.Text = Message;
                c.AutoFit = true;
                c.Width = 350;
                c.Name = "Label";
            });

            _progressBar = new ProgressBar
            {
                Progress = 0f,
                Size = new Size(120, 25)
            };

            var stackPanel = new StackPanel { Orientation = Orientation.Vertical };
            stackPanel.HorizontalAlignment = HorizontalAlignment.Centre;
            stackPanel.Items.Add(label);
            stackPanel.Items.Add(_progressBar);

            var dialog = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });
            dialog.Items.Add(stackPanel);

            Content = dialog;
        }

        private Color GetProgressColor(float value)
        {
            // Channels above 1 are clamped: 0 gives (2,0,0) and so red, 0.5 gives (1,1,0) yellow,
            // and 1 gives (0,2,0) and so green.
            var progressColor = new Color((2 * (1 - value)), (2 * value), 0f);
            return progressColor;
        }

        public override void Hide()
        {
            base.Hide();
            // Hiding always counts as Cancel, even after full progress.
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            if (ReturnScreen != null) ReturnScreen.Show();
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }
    }
}
