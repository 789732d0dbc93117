/*
 * Builds a modal panel that shows one achievement's name, description, a fixed atlas icon and its
 * formatted reward, with a single OK button. The button, Enter, Space and Escape all lead to OK.
 * OK sets the result and hides the screen. It then removes the dialog from its parent's screen
 * list and shows the return screen, if one was assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;

namespace Fenmevan.Gui.Dialogs;

public class AchievementDetailDialog : DialogScreen
{
    #region Constructor

    public AchievementDetailDialog(Game game, AchievementData achievement)
    {
        var icon = GameConfig.Atlas.GetRegion("nummus");
        LoadDialog(achievement, icon);
        Name = "AchievementDialog";
    }

    private void LoadDialog(AchievementData achievement, TextureRegion2D icon)
    {
        StackPanel stackPanel = new()
        {
            Name = "RewardCanvas",
            Size = new Size(3 * GameConfig.GuiWidth / 8, 170),
            Orientation = Orientation.Vertical
        };
        // With a null achievement the inner panel stays empty at its fixed size, so only the OK
        // button is shown.
        if (achievement != null)
        {
            Label nameLabel = new(achievement.name) { TextColor = Color.White };
            Label descLabel = new(achievement.desc)
            {
                TextColor = Color.Black, AutoFit = true, Width = stackPanel.Width
            };
            Image image = new Image(icon) { Size = new Size(80, 80), Margin = new Thickness(10) };

            Label rewardLabel = new(achievement.GetRewardFormatted() ) { TextColor = Color.Black };
            stackPanel.Items.Add(nameLabel);
            stackPanel.Items.Add(descLabel);
            stackPanel.Items.Add(image);
            stackPanel.Items.Add(rewardLabel);
        }

        StackPanel hPanel = new() { Orientation = Orientation.Vertical };
        hPanel.Items.Add(stackPanel);
        hPanel.Items.Add(new StackPanel()
        {
            Orientation = Orientation.Horizontal,
            Items =
            {
                Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = DbManager.FindMessage("OK");
                    c.Size = new Size(80, 48);
                    c.HorizontalAlignment = HorizontalAlignment.Right;
                    c.Clicked += (sender, args) => OK();
                })
            }
        });
        // create our background box in code using code
        var sp = Skin.Default.Create<StackPanel>("dialog", c => { });
        sp.Items.Add(hPanel);

        Content = sp;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Parent and ReturnScreen are each null-checked, so the dialog can close even if it was never
    /// added to a screen list or given a screen to return to.
    /// </summary>
    private void OK()
    {
        DialogResult = DialogResult.OK;
        // close the dialog screen
        Hide();
        if (Parent != null)
            Parent.Screens.Remove(this);
        if (ReturnScreen != null)
            ReturnScreen.Show();
    }

    public override void OnKeyPressed(KeyboardEventArgs args)
    {
        // [ENTER] or [SPACE] == ok
        if (args.Key == Keys.Space || args.Key == Keys.Enter)
            OK();
        else if (args.Key == Keys.Escape)
            OK();
        // Base handling runs after OK, so the key still reaches the base screen even after this
        // dialog has been hidden and removed.
        base.OnKeyPressed(args);
    }

    #endregion
}
