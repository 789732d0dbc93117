/*
 * Shows three character slots side by side in a sliding panel, one visible at a time, and offers a
 * create or delete button for the visible slot. The arrow buttons move the slider by one 80-pixel
 * panel width and keep _selectedChar, the zero-based slot, in the range 0 to 2. A hero belongs to
 * a slot when its Index equals the slot plus one. After each move, the arrow handlers look that
 * hero up to set the button's text and tag. Clicking the button raises CreateHero or DeleteHero
 * according to the tag. The hero list is read once, when the panel is built.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.WorldContent;
using System;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class CharacterSlidePanel : StackPanel
    {
        /// <summary>
        /// CreateDeleteHero invokes both events with no null check, so a handler must be attached
        /// before the button can be clicked.
        /// </summary>
        public event EventHandler CreateHero;
        public event EventHandler DeleteHero;
        /// <summary>
        /// Zero-based slot 0 to 2; the matching hero has Index SelectedCharacter + 1.
        /// </summary>
        public int SelectedCharacter
        {
            get { return _selectedChar; }
        }
        private int _selectedChar = 0;
        private Button _createDeleteBtn;
        private SliderPanel _slidePanel;
        private Button _leftBtn;
        private Button _rightBtn;
        private Player[] _heroes;

        public CharacterSlidePanel()
        {
            this.Orientation = Orientation.Vertical;

            // CreatePanel fills _heroes, which the button setup below reads.
            var imgPanel = this.CreatePanel();

            // The button's first label is chosen by whether slot 0 is filled. The arrow handlers
            // set the label by slot.
            _createDeleteBtn = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = (_heroes.Any(f => f.Index == _selectedChar + 1) ? DbManager.FindMessage("DeleteHero") : DbManager.FindMessage("CreateHero"));
                c.Size = new Size(100, 48);
                c.Name = "CreateDeleteHero";
                c.Margin = new Thickness(1);
                // The tag holds the untranslated key while Content holds the localized text, so
                // the click handler's branch does not depend on the language.
                c.Tag = (_heroes.Any(f => f.Index == _selectedChar + 1) ? "DeleteHero" : "CreateHero");
                c.Clicked += (object sender, EventArgs args) => CreateDeleteHero(sender,args);
            });

            this.Items.Add(imgPanel);
            this.Items.Add(_createDeleteBtn);
        }

        private void CreateDeleteHero(object sender, EventArgs args)
        {
            Button btn = (Button)sender;
            // Any tag other than "CreateHero" raises DeleteHero.
            if ((string)btn.Tag == "CreateHero")
                CreateHero.Invoke(this, EventArgs.Empty);
            else
                DeleteHero.Invoke(this, EventArgs.Empty);
        }

        private StackPanel CreatePanel()
        {
            // Heroes are loaded only here, so the slot panels do not change after a hero is
            // created or deleted unless a new panel is built.
            _heroes = Account.Instance.GetCharacters();
            var heroPanel = this.CreateHeroPanels(_heroes);

            _slidePanel = Skin.Default.Create<SliderPanel>("stack-panel", c =>
            {
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Orientation = Orientation.Horizontal;
                c.Items.Add(heroPanel[0]);
                c.Items.Add(heroPanel[1]);
                c.Items.Add(heroPanel[2]);
                // The 80-pixel width matches one hero panel's width, so exactly one slot shows at
                // a time.
                c.Size = new Size(80, 120);
                c.BackgroundColor = Color.White;
                c.DoesSnap = true;
                c.PreventSlide = true;
            });

            _leftBtn = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = "<";
                c.Size = new Size(80, 80);
                c.Margin = new Thickness(20);
                // Slot 0 is selected at start, so there is nothing to the left yet.
                c.IsEnabled = false;
                c.BackgroundColor = Color.Gray;
                c.TextColor = Color.Gray;
                c.Clicked += SlideLeft;
            });
            _rightBtn = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = ">";
                c.Size = new Size(80, 80);
                c.Margin = new Thickness(20);
                c.BackgroundColor = Color.White;
                c.Clicked += SlideRight;
            });

            var stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    _leftBtn,
                    _slidePanel,
                    _rightBtn,
                }
            };

            return stackPanel;
        }

        private void SlideLeft(object sender, EventArgs e)
        {
            // Raising X by 80 moves back one slot, e.g. from slot 2 at X -160 to slot 1 at X -80.
            _slidePanel.SliderPosition = new Point(_slidePanel.SliderPosition.X + 80, 0);
            _selectedChar--;

            // Disabling the button at slot 0 is what stops _selectedChar from going negative.
            if (_selectedChar == 0)
            {
                _leftBtn.IsEnabled = false;
                _leftBtn.BackgroundColor = Color.Gray;
                _leftBtn.TextColor = Color.Gray;
            }

            // After any move left a slot to the right exists, so the right button is re-enabled.
            _rightBtn.IsEnabled = true;
            _rightBtn.TextColor = Color.White;
            _rightBtn.BackgroundColor = Color.White;

            // FirstOrDefault returns null for an empty slot, which selects the create label.
            var h = _heroes.Where(f => f.Index == _selectedChar + 1).FirstOrDefault();
            if (h == null)
            {
                _createDeleteBtn.Content = DbManager.FindMessage("CreateHero");
                _createDeleteBtn.Tag = "CreateHero";
            }
            else
            {
                _createDeleteBtn.Content = DbManager.FindMessage("DeleteHero");
                _createDeleteBtn.Tag = "DeleteHero";
            }
        }

        private void SlideRight(object sender, EventArgs e)
        {
            // Lowering X by 80 moves forward one slot: slot 0 at X 0, slot 1 at -80, slot 2 at
            // -160.
            _slidePanel.SliderPosition = new Point(_slidePanel.SliderPosition.X - 80, 0);
            _selectedChar++;

            // Slot 2 is the last of the three panels, so disabling here keeps _selectedChar at
            // most 2.
            if (_selectedChar == 2)
            {
                _rightBtn.IsEnabled = false;
                _rightBtn.BackgroundColor = Color.Gray;
                _rightBtn.TextColor = Color.Gray;
            }

            _leftBtn.IsEnabled = true;
            _leftBtn.BackgroundColor = Color.White;
            _leftBtn.TextColor = Color.White;

            // As in SlideLeft, the label and tag follow whether the newly visible slot holds a
            // hero.
            var h = _heroes.Where(f => f.Index == _selectedChar + 1).FirstOrDefault();
            if (h == null)
            {
                _createDeleteBtn.Content = DbManager.FindMessage("CreateHero");
                _createDeleteBtn.Tag = "CreateHero";
            }
            else
            {
                _createDeleteBtn.Content = DbManager.FindMessage("DeleteHero");
                _createDeleteBtn.Tag = "DeleteHero";
            }
        }

        private StackPanel[] CreateHeroPanels(Player[] heroes)
        {
            // Always three panels whatever the number of heroes; heroes with an Index outside 1 to
            // 3 get no panel, and with duplicate indices only the first is shown.
            var panel = new StackPanel[3];

            for (int i = 0; i < 3; i++)
            {
                var heroName = "";
                var levelString = "";
                var heroImage = (MonoGame.Extended.TextureAtlases.TextureRegion2D)null;

                // The lambda captures i, but FirstOrDefault runs at once, so each pass matches
                // Index i + 1.
                var h = heroes.Where(f => f.Index == i + 1).FirstOrDefault();
                if (h != null)
                {
                    heroName = h.Name;
                    heroImage = h.Appearance.GetImage();
                    // The level number is appended directly to the localized "Level" message with
                    // no separator added.
                    levelString = DbManager.FindMessage("Level") + h.Level.ToString();
                }

                panel[i] = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    Width = 80,
                    Items =
                    {
                        new Label(levelString) { TextColor = Color.White },
                        Skin.Default.Create<StackPanel>("stack-panel", c =>
                        {
                            c.Size = new Size(64, 64);
                            // A slot whose hero has an empty name is shown the same as an empty
                            // slot.
                            if (string.IsNullOrEmpty(heroName))
                                c.Items.Add(new Label(DbManager.FindMessage("Empty")));
                            else
                            {
                                c.BackgroundRegion = heroImage;
                            }
                        }),
                        new Label(heroName) { TextColor = Color.White }
                    }
                };
            }

            return panel;
        }
    }
}
