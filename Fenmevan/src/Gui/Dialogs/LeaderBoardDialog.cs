/*
 * Shows a leaderboard dialog in two stages: on showing, it sends a leaderboard request and
 * displays a waiting label. When LoadLeaderBoard receives a player list, it rebuilds the content
 * as a header, column titles, divider lines and one row per player inside a vertical slider panel.
 * Update then renders that row panel once into an off-screen target and swaps its children for a
 * single canvas that draws the texture. Both the Back button and the Escape key close the dialog
 * through Close.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using System.Collections.Generic;

namespace Fenmevan.Gui.Dialogs
{
    internal class LeaderBoardDialog : DialogScreen
    {
        /// <summary>
        /// Kept to reach the graphics device, which is used to create and draw into the render
        /// target.
        /// </summary>
        private Game _game;
        /// <summary>
        /// Off-screen target that the leaderboard rows are drawn into; a new one is created on
        /// every LoadLeaderBoard call.
        /// </summary>
        private RenderTarget2D _renderTarget;
        /// <summary>
        /// Stays false until Update has replaced the row panel with its texture, and
        /// LoadLeaderBoard resets it so that a fresh list is captured again.
        /// </summary>
        private bool _istexture = false;
        public LeaderBoardDialog(Game game)
        {
            _game = game;
            this.Name = "LeaderBoardDialog";
        }

        /// <summary>
        /// The content set here has no LBPanel, so the capture step in Update finds nothing while
        /// the waiting message is shown.
        /// </summary>
        private void LoadDialog()
        {
            Send.CP_GET_LB();
            var control = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });
            control.Items.Add(Skin.Default.Create<Label>("black-label", c =>
            {
                c.Text = DbManager.FindMessage("RetrievingLB");
            }));
            this.Content = control;
        }

        public void LoadLeaderBoard(List<LeaderBoardPlayer> leaderBoard)
        {
            // The target's height matches the LBPanel height below so the captured texture covers
            // the whole panel; change both together.
            _renderTarget = new RenderTarget2D(_game.GraphicsDevice, GameConfig.GuiWidth, 2520);
            _istexture = false;
            var control = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });
            var lbdialogHeader = new HeaderControl(DbManager.FindMessage("LB"));
            var scroll = new StackPanel
            {
                Name = "LBPanel",
                Size = new Size(GameConfig.GuiWidth, 2520),
                VerticalAlignment = VerticalAlignment.Top
            };
            var scrollpanel = new SliderPanel
            {
                Name = "ScrollPanel",
                Orientation = MonoGame.Extended.Gui.Orientation.Vertical,
                Width = GameConfig.GuiWidth,
                Height = GameConfig.GuiHeight - 140,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            var go = new StackPanel { Orientation = Orientation.Horizontal };
            go.Items.Add(Skin.Default.Create<Button>("square-button", btn =>
            {
                btn.Text = DbManager.FindMessage("Back");
                btn.Name = "Back";
                btn.Size = new Size(75, 48);
                btn.HorizontalAlignment = HorizontalAlignment.Left;
                btn.Clicked += (sender, args) => Close();
                btn.BackgroundColor = Color.Red;
            }));
            go.VerticalAlignment = VerticalAlignment.Bottom;
            control.Items.Add(lbdialogHeader);
            control.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = DbManager.FindMessage("LBHour");
            }));
            control.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Height = 20;
            }));
            // The column widths 40, 150, 100 and 100 are repeated in the titles, the divider lines
            // and every player row so the columns line up; a change must be made in all three
            // places.
            var lbheader = new StackPanel { Orientation = Orientation.Horizontal };
            lbheader.Items.Add(Skin.Default.Create<Label>("black-label", c =>
            {
                c.Text = DbManager.FindMessage("RANK");
                c.Width = 40;
            }));
            lbheader.Items.Add(Skin.Default.Create<Label>("black-label", c =>
            {
                c.Text = DbManager.FindMessage("NAME");
                c.Width = 150;
            }));
            lbheader.Items.Add(Skin.Default.Create<Label>("black-label", c =>
            {
                c.Text = DbManager.FindMessage("LEVEL");
                c.Width = 100;
            }));
            lbheader.Items.Add(Skin.Default.Create<Label>("black-label", c =>
            {
                c.Text = DbManager.FindMessage("EXP");
                c.Width = 100;
            }));
            scroll.Items.Add(lbheader);
            var lb = new StackPanel { Orientation = Orientation.Horizontal };
            lb.Items.Add(new LineControl { BackgroundColor = Color.Black, Width = 40 });
            lb.Items.Add(new LineControl { BackgroundColor = Color.Black, Width = 150 });
            lb.Items.Add(new LineControl { BackgroundColor = Color.Black, Width = 100 });
            lb.Items.Add(new LineControl { BackgroundColor = Color.Black, Width = 100 });
            scroll.Items.Add(lb);
            // Ranks come from list position, so the first entry shows as 1 and rows keep the order
            // the list arrives in; an empty list leaves only the titles and divider.
            for (int i = 0; i < leaderBoard.Count; i++)
            {
                var player = leaderBoard[i];
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                panel.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = (i + 1).ToString();
                    c.Width = 40;
                }));
                panel.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = player.Name;
                    c.Width = 150;
                }));
                panel.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = player.Level.ToString();
                    c.Width = 100;
                }));
                panel.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = player.Value.ToString();
                    c.Width = 100;
                }));
                scroll.Items.Add(panel);
            }
            scrollpanel.Items.Add(scroll);
            control.Items.Add(scrollpanel);
            control.Items.Add(go);
            this.Content = control;
        }

        private void Close()
        {
            this.DialogResult = DialogResult.Cancel;
            // With no parent, only the dialog result is set and nothing is removed.
            Parent?.Screens.Remove(this);
        }

        public override void Show()
        {
            // Each showing sends a new leaderboard request and resets the view to the waiting
            // message.
            LoadDialog();
            base.Show();
        }

        public override void Update(GameTime gameTime)
        {
            if (!_istexture)
            {
                var imagep = FindControl<StackPanel>("LBPanel");
                // An empty clipping rectangle means the panel has not been laid out yet, so the
                // capture is retried each frame until layout has happened.
                if (imagep != null && !imagep.ClippingRectangle.IsEmpty)
                {
                    var texture = imagep.DrawToTexture(Parent, _game.GraphicsDevice, _renderTarget);
                    // The live labels are replaced by one canvas holding their image, so later
                    // frames draw a single texture instead of every row.
                    imagep.Items.Clear();
                    var control = new Canvas
                    {
                        Image = texture,
                        Width = GameConfig.GuiWidth,
                        Height = texture.Height,
                        ImageSize = new Size2(GameConfig.GuiWidth, texture.Height),
                        Offset = new Vector2(0, -64),
                        HorizontalImageAlignment = HorizontalAlignment.Left,
                        VerticalImageAlignment = VerticalAlignment.Top
                    };
                    imagep.Items.Add(control);
                    imagep.InvalidateMeasure();
                    // Set only after a successful capture, so capturing again needs another
                    // LoadLeaderBoard call.
                    _istexture = true;
                }
            }
            base.Update(gameTime);
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            // Escape behaves like the Back button and closes the dialog with a Cancel result.
            if (e.Key == Keys.Escape)
                Close();
        }
    }
}
