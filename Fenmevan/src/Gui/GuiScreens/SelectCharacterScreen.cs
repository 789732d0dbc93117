/*
 * Builds and runs the character selection view. Each Show rebuilds a dialog panel with a sliding
 * character list and Logout and Enter World buttons, and wires the list's create and delete
 * events. Entering requests the chosen slot, and logout clears the account and shows the sign-in
 * screen. Creating or deleting a hero runs a chain of awaited dialogs. The appearance dialog field
 * carries the chosen look between passes of the creation loop and is cleared whenever the user
 * backs out.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using Color = Microsoft.Xna.Framework.Color;

namespace Fenmevan.Gui.GuiScreens
{
    class SelectCharacterScreen : Screen
    {
        private Game _game;
        private CharacterSlidePanel _selectCharPanel;
        /// <summary>
        /// Kept between passes of the CreateHero loop; null means the gender and appearance steps
        /// must run again.
        /// </summary>
        private HeroAppearanceDialog _heroAppearanceDlg;

        public SelectCharacterScreen(Game game)
        {
            _game = game;
            Name = ScreenIndex.CharacterSelectionScreen.ToString();
        }

        /// <summary>
        /// Runs on every Show, so the panel and its handlers are rebuilt fresh and any earlier
        /// appearance choice is dropped.
        /// </summary>
        private void CharacterSelection()
        {
            _heroAppearanceDlg = null;
            _selectCharPanel = new CharacterSlidePanel();
            _selectCharPanel.CreateHero += CreateHero;
            _selectCharPanel.DeleteHero += DeleteHero;

            var subPanel1 = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items = {
                        Skin.Default.Create<Button>("square-button", c =>
                         {
                            c.Content = DbManager.FindMessage("Logout");
                            c.Size = new Size(120, 48);
                            c.Margin = new Thickness(1);
                            c.Clicked += (sender, args) => Logout();
                         }),
                        Skin.Default.Create<Button>("square-button", c =>
                        {
                            c.Content = DbManager.FindMessage("EnterWorld");
                            c.Size = new Size(120, 48);                            
                            // The name lets Enter find this button later through FindControl.
                            c.Name = "Selection Button";
                            c.Margin = new Thickness(1);
                            c.Clicked += (sender, args) => Enter();
                        })
                    }
            };

            StackPanel subPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items = {
                    new Label(DbManager.FindMessage("SelectHero")) { TextColor = Color.White },
                    _selectCharPanel,
                    new Label(" "),
                    subPanel1,
                }
            };

            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {             
            });

            panel.Items.Add(subPanel);
            Content = panel;
        }
        public override void Hide()
        {
            // Every hide clears SwitchCharacter; DeleteHero sets it only after its own hides, just
            // before sending the delete request.
            WorldContent.Account.Instance.SwitchCharacter = false;
            base.Hide();
        }

        public override void Show()
        {
            CharacterSelection();
            base.Show();
        }

        private void Logout()
        {
            // The account is reset, its Id set to -1 and the login connection dropped; the sign-in
            // screen is then found by name, and the cast throws if a screen of another type holds
            // that name.
            Hide();
            Account.Instance.Reset();
            Account.Instance.Id = -1;
            Network.FenmevanClient.Login.Disconnect();
            GuiSystem guiSystem = _game.Services.GetService<GuiSystem>();
            LoginScreen scn = (LoginScreen)guiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
            scn.Show();
        }
        private async void Enter()
        {
            // The slot is the list's zero-based selection plus one, so selection 2 asks for slot
            // 3; an empty slot shows a message and sends nothing.
            WorldContent.Player hero = Account.Instance.GetCharacterByIndex((byte)(_selectCharPanel.SelectedCharacter + 1));
            if (hero == null)
            {
                await Parent.ShowDialog(DbManager.FindMessage("SelectHero2"), DialogType.OK);
                return;
            }

            Button selBtn = FindControl<Button>("Selection Button");
            selBtn.IsEnabled = true;
            Network.Send.CP_GET_CHARACTER((byte)(_selectCharPanel.SelectedCharacter + 1));
        }

        /// <summary>
        /// Event handler for the list: hides this screen, then starts the creation flow.
        /// </summary>
        private void CreateHero(object sender, EventArgs e)
        {
            Hide();
            CreateHero();
        }

        /// <summary>
        /// Each pass asks for gender, then appearance, then name. Cancelling gender shows this
        /// screen and ends the flow, and cancelling appearance goes back to gender. Cancelling the
        /// name clears the appearance, so the next pass starts again at gender. The loop ends only
        /// on a confirmed name, and by then the appearance dialog is set.
        /// </summary>
        public async void CreateHero()
        {
            GuiSystem gs = _game.Services.GetService<GuiSystem>();
            string name = "";
            InputDialog inputDlg;

            while (true)
            {
                if (_heroAppearanceDlg == null)
                {
                    RadialDialog radialDlg = new RadialDialog(_game, DbManager.FindMessage("HeroGender"));
                    gs.Screens.Add(radialDlg);

                    Const.Gender gender;
                    if (await radialDlg.ShowDialog() == DialogResult.OK)
                        gender = radialDlg.Gender;
                    else
                    {
                        Show();
                        return;
                    }

                    _heroAppearanceDlg = new HeroAppearanceDialog(_game, gender, false, Const.SkinShop.All);
                    gs.Screens.Add(_heroAppearanceDlg);
                    if ((await _heroAppearanceDlg.ShowDialog()) != DialogResult.OK)
                    {
                        _heroAppearanceDlg = null;
                        continue;
                    }
                    else
                    {
                        // The chosen gender is copied into the appearance that the create request
                        // sends.
                        _heroAppearanceDlg.Appearance.Gender = gender;
                    }
                }

                name = "";
                inputDlg = new InputDialog((FenmevanGame)_game, DbManager.FindMessage("InputHeroName"), Globals.CharacterMaxNameLength);
                // Names are limited to letters and digits, up to Globals.CharacterMaxNameLength.
                inputDlg.AlphaNumericOnly = true;
                gs.Screens.Add(inputDlg);
                if ((await inputDlg.ShowDialog()) == DialogResult.OK)
                {
                    name = inputDlg.Result;
                    break;
                }
                else
                    _heroAppearanceDlg = null;
            }

            int jobId = 1001;
            // Passes the list's raw selected index, unlike the plus-one slot in Enter and
            // DeleteHero; jobId is sent as given.
            Network.Send.CP_CREATE_HERO(name, jobId, _heroAppearanceDlg.Appearance, _selectCharPanel.SelectedCharacter);
        }

        /// <summary>
        /// Asks for three things in turn: OK/Cancel, the hero's exact name retyped, then a
        /// password; cancelling or leaving a field empty at any step shows this screen again.
        /// </summary>
        public async void DeleteHero(object sender, EventArgs e)
        {
            GuiSystem gs = Parent;
            GeneralDialog checkDlg = new GeneralDialog(DialogType.OK_Cancel, DbManager.FindMessage("ConfirmDelete"));
            // Whatever screen is active is hidden before the confirmation dialog is added.
            gs.ActiveScreen.Hide();
            gs.Screens.Add(checkDlg);

            if ((await checkDlg.ShowDialog()) == DialogResult.OK)
            {
                checkDlg.Hide();
                // An empty selected slot returns to this screen before hero.Name is read.
                WorldContent.Player hero = Account.Instance.GetCharacterByIndex((byte)(_selectCharPanel.SelectedCharacter + 1));
                if (hero == null)
                {
                    await gs.ShowDialog(DbManager.FindMessage("SelectHero2"), DialogType.OK);
                    Show();
                    return;
                }
                InputDialog inputDlg = new InputDialog((FenmevanGame)_game, DbManager.FindMessage("Type") + hero.Name, Globals.CharacterMaxNameLength);
                gs.Screens.Add(inputDlg);
                var name = "";
                if ((await inputDlg.ShowDialog()) == DialogResult.OK)
                    name = inputDlg.Result;
                if (string.IsNullOrEmpty(name))
                    Show();
                else
                {
                    // The typed name must match with ==, which compares ordinally and
                    // case-sensitively.
                    if (name == hero.Name)
                    {
                        inputDlg = new InputDialog((FenmevanGame)_game, DbManager.FindMessage("InputPassword"), 64);
                        gs.Screens.Add(inputDlg);
                        var password = "";
                        if ((await inputDlg.ShowDialog()) == DialogResult.OK)
                            password = inputDlg.Result;
                        if (string.IsNullOrEmpty(password))
                        {
                            Show();
                            return;
                        }
                        // The flag is set just before the delete request and a wait message
                        // follows; this branch does not show the selection screen again.
                        WorldContent.Account.Instance.SwitchCharacter = true;
                        Network.Send.CP_DELETE_HERO(name, hero.Id, password);
                        gs.ShowInfoDialog(DbManager.FindMessage("PleaseWait"));
                    }
                    else
                    {
                        // On a name mismatch the user is told, then returned to this screen.
                        await gs.ShowDialog(DbManager.FindMessage("NameNotMatch"), DialogType.OK);
                        this.Show();
                    }
                }
            }
            else this.Show();
        }
    }
}
