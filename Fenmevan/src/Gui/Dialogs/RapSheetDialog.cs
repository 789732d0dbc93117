/*
 * Shows a character's offense records as a scrollable list, newest first and coloured by status,
 * with a Back button and, when a character name was given, an Abuse button. Both constructors put
 * a "PleaseWait" label in Content. Show calls LoadContent, which builds the real layout only when
 * Offenses is non-null, so Offenses must be assigned before Show for the list to appear. Clicking
 * an entry, when authority allows, hides this dialog, pushes an OffenseDialog and sends a request
 * for that single offense. Back, or Escape, removes the dialog and shows ReturnScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using Label=MonoGame.Extended.Gui.Controls.Label;

namespace Fenmevan.Gui.Dialogs
{
    public class RapSheetDialog : DialogScreen
    {
        public Game Game { get; set; }
        public List<Offense> Offenses { get; set; }
        public Dictionary<string, string> Alts { get; set; }

        /// <summary>
        /// Values above 2 hide the "By2" creator label and make OffenseClicked return at once; 2 or
        /// lower gets both.
        /// </summary>
        int _authority;
        /// <summary>
        /// Set only by the name constructor. In the list constructor it stays null, which hides the
        /// Abuse button and makes OffenseClicked use each offense's own CharacterName.
        /// </summary>
        string _name;

        /// <summary>
        /// Offenses stays null here, so LoadContent leaves the placeholder label until the property
        /// is set.
        /// </summary>
        public RapSheetDialog(Game game, string characterName, int authority)
        {
            Game = game;
            Name = "PlayerModDialog";
            _name = characterName;
            Content = new Label(DbManager.FindMessage("PleaseWait"));
            _authority = authority;
        }
        
        public RapSheetDialog(Game game, List<Offense> offenses, int authority)
        {
            Game = game;
            Name = "PlayerModDialog";
            Offenses = offenses;
            Content = new Label(DbManager.FindMessage("PleaseWait"));
            _authority = authority;
        }

        public void LoadContent()
        {
            // Returning early keeps the constructor's "PleaseWait" label as the visible content.
            if (Offenses == null) return;
            
            StackPanel bigPanel = new StackPanel
            {
                Orientation = Orientation.Vertical, Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight)
            };

            Label title = new Label { Text = DbManager.FindMessage("RapSheet"), TextColor = Color.Black };

            LineControl divider = new LineControl(){Width = 220, BackgroundColor = Color.Black};

            // The name "ScrollPanel" is how OffenseClicked later finds this panel with
            // FindControl.
            SliderPanel scrollPanel = new SliderPanel()
            {
                Name = "ScrollPanel",  Orientation = Orientation.Vertical, Margin = new Thickness(4),
                 Height = GameConfig.GuiHeight - 86
            };

            // Sorting replaces the list with a new one ordered by Date, newest first; every Show
            // sorts it again.
            Offenses = Offenses.OrderByDescending(f => f.Date).ToList();

            if (Offenses.Count > 0)
            {
                foreach (var offense in Offenses)
                {
                    // Duration is in minutes, so 1500 gives 1 day, 1 hour and 0 minutes and
                    // formats as "1 D, 1 Hr, and 0 Min".
                    TimeSpan ts = new TimeSpan(0,offense.Duration,0);
                    var dur = String.Format("{0} D, {1} Hr, and {2} Min",ts.Days,ts.Hours,ts.Minutes);
                    if (offense.Duration == Int32.MaxValue)
                        dur = DbManager.FindMessage("Forever");
                    // End time minus now: positive while the punishment is still running, zero or
                    // negative once it has expired.
                    var tspan = offense.Date.AddMinutes(ts.TotalMinutes).Subtract(DateTime.Now);

                    Color backColor = Color.Gray;
                    // Precedence: revoked is green whatever the punishment, then Warning is
                    // yellow, Mute is white, and every other punishment is red while running and
                    // orange once expired.
                    if (offense.IsRevoked)
                        backColor = Color.LightGreen;
                    else if (offense.Punishment == Const.Punishment.Warning)
                        backColor = Color.Yellow;
                    else if (offense.Punishment == Const.Punishment.Mute)
                        backColor = Color.White;
                    else
                    {
                        if (tspan.TotalMinutes > 0)
                            backColor = Color.Red;
                        else
                            backColor = Color.MonoGameOrange;
                    }

                    var offensePanel = Skin.Default.Create<StackPanel>("stack-panel", c =>
                    {
                        c.Width = GameConfig.GuiWidth - 10;
                        c.Orientation = Orientation.Vertical;
                        c.Tag = offense;
                        c.BackgroundColor = backColor;
                        c.Margin = new Thickness(0, 4);
                    });
                    // Every control in the entry carries the offense in Tag and forwards its
                    // pointer-up with a tagged panel as sender, so a click anywhere on the entry
                    // resolves to the same offense.
                    offensePanel.PointerUp += (sender, args) => OffenseClicked(offensePanel, args);

                    var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, Tag = offense};
                    titlePanel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    var punishmentLabel = new Label { Text = offense.Punishment.ToString(),
                        TextColor = Color.White, Tag = offense, Padding = new Thickness(10, 0)
                    };
                    punishmentLabel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);
                    var revokedLabel = new Label
                    {
                        Text = offense.IsRevoked ? DbManager.FindMessage("REVOKED") : "",
                        TextColor = Color.DarkBlue,
                        Tag = offense
                    };
                    revokedLabel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    var createdByLabel = new Label { Text = DbManager.FindMessage("By2") + offense.CreatedBy, 
                        TextColor = Color.White
                        ,Tag = offense
                    };
                    createdByLabel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    var bottomPanel = new StackPanel { Orientation = Orientation.Horizontal, Tag = offense };
                    bottomPanel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    var dateLabel = new Label { Text = offense.Date.ToString("g"), 
                        Font = Skin.Default.Fonts[1],
                        TextColor = Color.Black,
                        Tag = offense, Padding = new Thickness(10, 0)
                    };
                    dateLabel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    var durLabel = new Label { Text = DbManager.FindMessage("Duration") + dur, 
                        Font = Skin.Default.Fonts[1],
                        TextColor = Color.Black,
                        Tag = offense
                    };
                    durLabel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    var nameLabel = new Label { Text = offense.CharacterName, 
                        TextColor = Color.Black, 
                        Tag = offense, Padding = new Thickness(10, 0)
                    };
                    nameLabel.PointerUp += (sender, args) => OffenseClicked(titlePanel, args);

                    // Above authority 2 the creator's name is left out of the title row.
                    if (_authority > 2)
                        titlePanel.Items.Add(nameLabel, punishmentLabel);
                    else
                        titlePanel.Items.Add(nameLabel, punishmentLabel, createdByLabel);
                    
                    // The revoked label is always added; for a non-revoked offense its text is
                    // empty.
                    bottomPanel.Items.Add(revokedLabel, dateLabel, durLabel);
                    
                    offensePanel.Items.Add(titlePanel, bottomPanel);

                    scrollPanel.Items.Add(offensePanel);
                }
            }
            else
                scrollPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = DbManager.FindMessage("CleanRap");
                }));


            var okButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("Back");
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(4);
                c.Clicked += Back;
                c.BackgroundColor = Color.Red;
            });

            // The button is hidden when there is no name and is only added to the row in that
            // case, after a 50-wide blank label used as a spacer.
            var abuseButton = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "Abuse";
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(4);
                c.Clicked += Abuse;
                c.IsVisible = _name != null;
            });

            var botPanel = new StackPanel() {Orientation = Orientation.Horizontal};
            botPanel.Items.Add(okButton);

            if (_name != null)
            {
                botPanel.Items.Add(new Label(){Width = 50});
                botPanel.Items.Add(abuseButton);
            }

            bigPanel.Items.Add(title, divider, scrollPanel, botPanel);

            // Wrapping in the "dialog" skin panel and assigning Content discards the placeholder
            // or any layout from an earlier Show.
            var panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                
            });

            panel.Items.Add(bigPanel);
            Content = panel;
        }

        /// <summary>
        /// Hides this dialog and pushes an AbuseDialog for the same name, with this as its
        /// ReturnScreen so it can come back here.
        /// </summary>
        private async void Abuse(object sender, EventArgs e)
        {
            AbuseDialog abuseDlg = new AbuseDialog(Game, _name);
            abuseDlg.ReturnScreen = this;
            Hide();
            Parent.Screens.Add(abuseDlg);
            await abuseDlg.ShowDialog();
        }
        
        /// <summary>
        /// Guards in order: too high an authority, the scroll panel mid-slide (so a drag is not
        /// taken as a click), a sender that is not a Control, and an OffenseDialog already on the
        /// screen stack, which keeps a second dialog from opening.
        /// </summary>
        private async void OffenseClicked(object sender, PointerEventArgs e)
        {
            if (_authority > 2) return;
            SliderPanel scrollPanel = (SliderPanel)FindControl<SliderPanel>("ScrollPanel");
            if (scrollPanel.IsSliding) return;
            var ctrl = sender as Control;
            if (ctrl == null) return;
            if (Parent.Screens.GetScreen("OffenseDialog") != null) return;
      
            // Tag always holds the Offense assigned in LoadContent, so the cast needs no check.
            var offense = (Offense) ctrl.Tag;
            
            OffenseDialog modDlg = new OffenseDialog(Game, _name);
            modDlg.ReturnScreen = this;
            Hide();
            Parent.Screens.Add(modDlg);
            // With the list constructor _name is null, so the request uses the name stored on the
            // clicked offense; otherwise it uses the dialog's character name.
            if (String.IsNullOrEmpty(_name))
                Network.Send.CP_GET_SINGLE_OFFENSE(offense.CharacterName, offense.InfractionID);
            else
                Network.Send.CP_GET_SINGLE_OFFENSE(_name, offense.InfractionID);
          
            await modDlg.ShowDialog();
        }

        /// <summary>
        /// ReturnScreen must be set by whoever opened this dialog, since it is shown without a null
        /// check.
        /// </summary>
        private void Back(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            ReturnScreen.Show();
        }

        /// <summary>
        /// Escape behaves like Back, and the key is still passed on to the base handler afterwards.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs args)
        {
            if (args.Key == Keys.Escape)
                Back(null, EventArgs.Empty);
            base.OnKeyPressed(args);
        }

        /// <summary>
        /// Every Show rebuilds the whole layout from the current Offenses before the dialog
        /// appears.
        /// </summary>
        public override void Show()
        {
            LoadContent();
            base.Show();
        }
    }
}
