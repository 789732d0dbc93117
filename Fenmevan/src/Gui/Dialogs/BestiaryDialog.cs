/*
 * Shows the player's bestiary as a table of monster name, level and kill count. Show puts up a
 * placeholder label and sends the bestiary request, and LoadBestiary later replaces that content
 * with a header, a scrolling table and a Back button. The fields _renderTarget and _istexture link
 * LoadBestiary to Update: on the first Update after the table panel has been laid out, the table
 * is drawn once into the render target and its rows are swapped for a single Canvas showing that
 * image. Back and Escape both close the dialog with a Cancel result.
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
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;

namespace Fenmevan.Gui.Dialogs
{
    internal class BestiaryDialog : DialogScreen
    {
        Game _game;
        /// <summary>
        /// Off-screen target of GuiWidth by 2520 pixels, the same height as the table panel, into
        /// which the table is drawn once per loaded list.
        /// </summary>
        RenderTarget2D _renderTarget;
        /// <summary>
        /// Set once the table rows have been replaced by their rendered image; LoadBestiary clears
        /// it so a new list is rendered again.
        /// </summary>
        bool _istexture = false;
        public BestiaryDialog(Game game)
        {
            _game = game;
            Name = "BestiaryDialog";
        }

        private void LoadDialog()
        {
            // The request goes out before the placeholder is built; LoadBestiary replaces this
            // placeholder content with the table.
            Network.Send.CP_GET_BESTIARY();

            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            panel.Items.Add(Skin.Default.Create<Label>("black-label", c =>
            {
                c.Text = DbManager.FindMessage("RetrievingBestiary");
            }));

            Content = panel;
        }

        public void LoadBestiary(Dictionary<Monster, int> monsterList)
        {
            // A new target is made on every call, sized to match mainPanel's 2520-pixel height so
            // the whole panel fits when drawn in Update.
            _renderTarget = new RenderTarget2D(_game.GraphicsDevice, GameConfig.GuiWidth, 2520);
            _istexture = false;
            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            var headerCtrl = new HeaderControl(DbManager.FindMessage("Bestiary"));

            // The name "panel" is what Update looks up to find the table to render.
            var mainPanel = new StackPanel()
            {
                Name = "panel",
                Size = new Size(GameConfig.GuiWidth, 2520),
                VerticalAlignment = VerticalAlignment.Top
            };

            // The view is 140 pixels shorter than the dialog, leaving room for the header and the
            // Back row, and scrolls the taller table inside it.
            var scrollView = new SliderPanel()
            {
                Name = "ScrollPanel",
                Orientation = Orientation.Vertical,
                Width = GameConfig.GuiWidth,
                Height = GameConfig.GuiHeight - 140,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            var backStack = new StackPanel { Orientation = Orientation.Horizontal };
            backStack.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Name = "Back";
                c.Size = new Size(75, 48);
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Clicked += (object sender, EventArgs args) => Close();
                c.BackgroundColor = Color.Red;
            }));
            backStack.VerticalAlignment = VerticalAlignment.Bottom;

            panel.Items.Add(headerCtrl);
            // Column widths 150, 100 and 100 match the data rows below so the headings line up
            // with their values.
            mainPanel.Items.Add(new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Label>("black-label", c =>
                    {
                        c.Text = DbManager.FindMessage("NAME");
                        c.Width = 150;
                    }),
                    Skin.Default.Create<Label>("black-label", c =>
                    {
                        c.Text = DbManager.FindMessage("LEVEL");
                        c.Width = 100;
                    }),
                    Skin.Default.Create<Label>("black-label", c =>
                    {
                        c.Text = DbManager.FindMessage("KILLS");
                        c.Width = 100;
                    })
                }
            });

            // A row of black rules under the headings, using the same three widths.
            mainPanel.Items.Add(new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    new LineControl()
                    {
                        BackgroundColor = Color.Black,
                        Width = 150
                    },
                    new LineControl()
                    {
                        BackgroundColor = Color.Black,
                        Width = 100
                    },
                    new LineControl()
                    {
                        BackgroundColor = Color.Black,
                        Width = 100
                    }
                }
            });

            // Rows follow the dictionary's enumeration order with no sorting; an empty dictionary
            // leaves only the headings and the rule.
            foreach (KeyValuePair<Monster, int> kv in monsterList)
            {
                var kills = new StackPanel { Orientation = Orientation.Horizontal };
                kills.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = kv.Key.Name;
                    c.Width = 150;
                }));
                kills.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = kv.Key.Level.ToString();
                    c.Width = 100;
                }));
                kills.Items.Add(Skin.Default.Create<Label>("black-label", c =>
                {
                    c.Text = kv.Value.ToString();
                    c.Width = 100;
                }));

                mainPanel.Items.Add(kills);
            }

            scrollView.Items.Add(mainPanel);

            panel.Items.Add(scrollView);
            panel.Items.Add(backStack);
            Content = panel;
        }

        private void Close()
        {
            // The result is set before removal so whoever reads DialogResult sees Cancel; with no
            // Parent only the result changes.
            DialogResult = DialogResult.Cancel;
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void Show()
        {
            // The placeholder is rebuilt and the request resent on every Show.
            LoadDialog();
            base.Show();
        }

        public override void Update(GameTime gameTime)
        {
            // The swap to an image runs once per loaded list.
            if (!_istexture)
            {
                var sc = FindControl<StackPanel>("panel");
                // The panel is drawn only after layout has given it a non-empty clipping
                // rectangle.
                if (sc != null && !sc.ClippingRectangle.IsEmpty)
                {
                    TextureRegion2D newItem = sc.DrawToTexture(Parent, _game.GraphicsDevice, _renderTarget);
                    // From here on the table exists only as the image; the row controls are
                    // discarded.
                    sc.Items.Clear();

                    // The image is shifted up by the panel's current Y position.
                    var image = new Canvas
                    {
                        Image = newItem,
                        Width = GameConfig.GuiWidth,
                        Height = newItem.Height,
                        ImageSize = new Size2(GameConfig.GuiWidth, newItem.Height),
                        Offset = new Vector2(0, -sc.Position.Y),
                        HorizontalImageAlignment = HorizontalAlignment.Left,
                        VerticalImageAlignment = VerticalAlignment.Top
                    };
                    sc.Items.Add(image);
                    // The panel now holds one canvas instead of many rows, so its size must be
                    // measured again.
                    sc.InvalidateMeasure();
                    _istexture = true;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Escape closes like Back; other keys do nothing here and the base handler is not called.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Keys.Escape)
                Close();
        }
    }
}
