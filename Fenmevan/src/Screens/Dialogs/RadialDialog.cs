/*
 * Builds a modal gender picker with a message label, two toggle buttons that behave as a radio
 * pair, and Cancel and OK buttons, all inside a panel with the "dialog" skin. The whole control
 * tree is built once in the constructor, so the message has to be passed in then. Both toggles
 * share one CheckedStateChanged handler, which keeps the clicked toggle checked, clears the other,
 * and copies the choice into Gender. Cancel and OK set DialogResult and take the dialog off its
 * parent's screen list, and the caller reads Gender after an OK result.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Utils.Const;

namespace Fenmevan.Screens.Dialogs
{
    internal class RadialDialog : DialogScreen
    {
        private string _message;
        /// <summary>
        /// True only while CheckChanged is changing the toggles itself, so that checked-state
        /// events it causes do nothing.
        /// </summary>
        private bool _isChecking;

        /// <summary>
        /// Starts as Male to match the Male toggle, which is created already checked.
        /// </summary>
        public Gender Gender { get; private set; }

        public RadialDialog(Game game, string message = "")
        {
            _message = message;
            LoadDialog(game);
        }

        private void LoadDialog(Game game)
        {
            Gender = Gender.Male;

            StackPanel crBack = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = _message;
                        c.Name = "Label";
                    })
                }
            };

            StackPanel panRadial = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Size = new MonoGame.Extended.Size(250, 80),
                Items =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        Items =
                        {
                            new Label(DbManager.FindMessage("Male")),
                            Skin.Default.Create<ToggleButton>("toggle-button", c =>
                            {
                                // CheckChanged tests this Name, and FindControl looks it up, so it
                                // must stay exactly "Male", just as the other toggle must stay
                                // "Female".
                                c.Name = "Male";
                                c.Size = new MonoGame.Extended.Size(48, 48);
                                // Only this toggle starts checked, so the buttons agree with the
                                // Gender value set at the top of LoadDialog.
                                c.IsChecked = true;
                                c.CheckedStateChanged += CheckChanged;
                                c.Image = GameConfig.Atlas.GetRegion("male");
                                c.BackgroundColor = new Color(120, 182, 255);
                            })
                        }
                    },
                    new Label { Width = 50 },
                    new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        Items =
                        {
                            new Label(DbManager.FindMessage("Female")),
                            Skin.Default.Create<ToggleButton>("toggle-button", c =>
                            {
                                c.Name = "Female";
                                c.Size = new MonoGame.Extended.Size(48, 48);
                                c.CheckedStateChanged += CheckChanged;
                                c.Image = GameConfig.Atlas.GetRegion("female");
                                c.BackgroundColor = new Color(237, 98, 236);
                            })
                        }
                    }
                }
            };

            // Items are added in this order, so the toggle row appears under the message and above
            // the Cancel and OK row.
            crBack.Items.Add(panRadial);

            StackPanel panButton = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Cancel");
                        c.Size = new MonoGame.Extended.Size(75, 48);
                        c.Margin = new MonoGame.Extended.Thickness(4);
                        c.Clicked += (sender, args) => CancelClicked();
                    }),
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("OK");
                        c.Size = new MonoGame.Extended.Size(75, 48);
                        c.Margin = new MonoGame.Extended.Thickness(4);
                        c.Clicked += (sender, args) => OKClicked();
                    })
                }
            };

            crBack.Items.Add(panButton);

            Content = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Items.Add(crBack);

            });
        }

        /// <summary>
        /// Turns the two toggles into a radio pair. Suppose Male is checked and Female is clicked:
        /// Female is forced to checked, Gender becomes Female, and Male is cleared.
        /// </summary>
        private void CheckChanged(object sender, System.EventArgs e)
        {
            // Clearing the other toggle may raise this event again, and returning here stops that
            // nested call from flipping the state back.
            if (_isChecking)
                return;

            _isChecking = true;
            ToggleButton button = (ToggleButton)sender;
            // Forcing the clicked toggle to checked means clicking the toggle that is already
            // selected leaves it selected, so the pair is never left with neither button checked.
            button.IsChecked = true;

            // Any sender not named "Male" is handled as the Female toggle.
            if (button.Name == "Male")
            {
                Gender = Gender.Male;
                ToggleButton female = FindControl<ToggleButton>("Female");
                female.IsChecked = false;
            }
            else
            {
                Gender = Gender.Female;
                ToggleButton male = FindControl<ToggleButton>("Male");
                male.IsChecked = false;
            }
            _isChecking = false;
        }

        private void CancelClicked()
        {
            // DialogResult is set before the screen is removed, so code waiting on the result sees
            // Cancel.
            DialogResult = DialogResult.Cancel;
            Parent.Screens.Remove(this);
        }

        private void OKClicked()
        {
            DialogResult = DialogResult.OK;
            // This path removes the dialog only when it has a parent.
            if (Parent != null)
                Parent.Screens.Remove(this);
        }
    }
}
