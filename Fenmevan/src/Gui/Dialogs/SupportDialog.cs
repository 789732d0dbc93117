/*
 * Builds a support dialog with a localized heading, a button that opens an invite link in the
 * browser, a button that sends the locally stored error log, and a red Back button. The layout is
 * built in Show before the base show runs, so the error file's presence is checked each time the
 * dialog opens. Sending reads the log, hands its text to the game for emailing, then deletes the
 * file. Escape and Back both close the dialog the same way.
 */
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;
using System.IO;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;

namespace Fenmevan.Gui.Dialogs;

class SupportDialog : DialogScreen
{
    private Game _game;

    public SupportDialog(Game game)
    {
        _game = game;
    }

    private void LoadDialog()
    {
        // The outer panel fills the configured GUI area and stacks the options above the back bar.
        var dialogPanel = Skin.Default.Create<StackPanel>("dialog", c => { c.Size = new(GameConfig.GuiWidth, GameConfig.GuiHeight); });

        var localFolder = GameConfig.LocalFolder;
        var fileName = Path.Combine(localFolder, "fenmevan_error.txt");
        // Sampled once when the layout is built, and the send button's enabled state comes from
        // this value.
        bool errorReport = File.Exists(fileName);

        // The height is the GUI height minus 70, which leaves room for the 48-pixel back bar at
        // the bottom.
        var optionsTab = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Size = new(GameConfig.GuiWidth, GameConfig.GuiHeight - 70),
            Items =
            {
                Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = DbManager.FindMessage("Support");
                    c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                    c.Height = 50;
                }),
                Skin.Default.Create<Button>("square-button", d =>
                {
                    d.Text = "Discord";
                    d.Size = new(150, 48);
                    d.Margin = new(1);
                    d.Clicked += (sender, args) => BrowseToDiscord();
                }),
                Skin.Default.Create<Button>("square-button", d =>
                {
                    d.Text = DbManager.FindMessage("SendErrorReport");
                    d.Size = new(150, 48);
                    d.Margin = new(1);
                    d.Clicked += (sender, args) => SendErrorReport();
                    d.IsEnabled = errorReport;
                })
            }
        };

        var mainPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Items =
            {
                Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = DbManager.FindMessage("Back");
                    c.Name = "Back";
                    c.Size = new(75, 48);
                    c.HorizontalAlignment = HorizontalAlignment.Left;
                    c.Clicked += (sender, args) => Close();
                    c.BackgroundColor = Color.Red;
                }),
            },
            VerticalAlignment = VerticalAlignment.Bottom
        };

        dialogPanel.Items.Add(optionsTab);
        dialogPanel.Items.Add(mainPanel);
        Content = dialogPanel;
    }

    private void BrowseToDiscord()
    {
        // The as cast yields null if the game is not a FenmevanGame, and the next call would then
        // throw.
        var fenmevanGame = _game as FenmevanGame;
        fenmevanGame.OnOpenBrowser("https://discord.gg/INVITE_CODE");
    }

    private void BrowseToForum()
    {
        var fenmevanGame = _game as FenmevanGame;
        fenmevanGame.OnOpenBrowser("http://game-forum.example/Forum");
    }

    private void SendErrorReport()
    {
        var localFolder = GameConfig.LocalFolder;
        var fileName = Path.Combine(localFolder, "fenmevan_error.txt");

        // The file is checked again here, so a click after the log is gone does nothing.
        if (File.Exists(fileName))
        {
            var error = File.ReadAllText(fileName);
            var fenmevanGame = _game as FenmevanGame;
            fenmevanGame.OnSendEmail(error);
            // The file is deleted only after its text has been passed on, so a later opening finds
            // no log and disables the send button.
            File.Delete(fileName);
        }
    }

    private void Close()
    {
        // Closing always reports Cancel, and if there is no parent only the result is set.
        DialogResult = DialogResult.Cancel;
        if (Parent != null)
            Parent.Screens.Remove(this);
    }

    public override void Show()
    {
        // The layout is rebuilt on each Show, so Content reflects the error file as it is now.
        LoadDialog();
        base.Show();
    }

    public override void OnKeyPressed(KeyboardEventArgs e)
    {
        // Other keys are ignored, and the base key handler is not called.
        if (e.Key == Keys.Escape) Close();
    }
}
