/*
 * Builds and runs a moderation dialog for acting against one named player by choosing a
 * punishment, infraction, duration and a written reason, then sending the matching network
 * commands. Show rebuilds the whole control tree through LoadDialog each time, so controls are
 * found later by their Name strings rather than by stored fields. Changing the punishment combo
 * hides or locks the other inputs through PunishmentChanged. The Abuse button reads the selections
 * back, asks for confirmation and sends the ban (plus a mute for Mute). Cancel, Escape and a
 * confirmed Abuse all remove the dialog from its parent and show ReturnScreen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Newtonsoft.Json;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using static Fenmevan.Network.Send;

namespace Fenmevan.Gui.Dialogs
{
    public class AbuseDialog : DialogScreen
    {
        public Infraction Offense { get; internal set; }

        /// <summary>
        /// Target player, shown in the title label and the confirmation text and passed to the
        /// network calls.
        /// </summary>
        private string _playerName;
        /// <summary>
        /// Kept as Game and cast to FenmevanGame in LoadDialog to reach its on-screen keyboard
        /// hook.
        /// </summary>
        private Game _game;

        public AbuseDialog(Game game, string playerName)
        {
            _game = game;
            _playerName = playerName;
        }

        /// <summary>
        /// Creates fresh controls on every call and replaces Content, so earlier selections are not
        /// kept between showings.
        /// </summary>
        void LoadDialog()
        {
            var pgame = (FenmevanGame) _game;

            // The Name values set here are the keys that PunishmentChanged and Abuse pass to
            // FindControl, so renaming one breaks those lookups.
            var punishmentCheckBox = Skin.Default.Create<ComboBox>("combobox", c =>
            {
                c.Size = new Size(200, 25);
                c.Name = "cbPunishment";
                c.SelectedItemColor = Color.White;
                c.DropDownWidth = 150;
                c.HorizontalAlignment = HorizontalAlignment.Left;
               
            });
    
            var offenseCheckBox = Skin.Default.Create<ComboBox>("combobox", c =>
            {
                c.Size = new Size(200, 25);
                c.Name = "cbInfraction";
                c.SelectedItemColor = Color.White;
                c.DropDownWidth = 150;
                c.HorizontalAlignment = HorizontalAlignment.Left;
                
            });
            
            var durationCheckBox = Skin.Default.Create<ComboBox>("combobox", c =>
            {
                c.Size = new Size(100, 25);
                c.Name = "cbDurationTime";
                c.SelectedItemColor = Color.White;
                c.HorizontalAlignment = HorizontalAlignment.Left;
                
            });
            
            var durationTypeCheckBox = Skin.Default.Create<ComboBox>("combobox", c =>
            {
                c.Size = new Size(100, 25);
                c.Name = "cbDurationType";
                c.SelectedItemColor = Color.White;
                c.HorizontalAlignment = HorizontalAlignment.Left;
            });
    
            var tbReason = Skin.Default.Create<TextBox>("text-box", c =>
            {
                c.Name = "txtReason";
                // Sized 10 pixels narrower than the GUI width so it fits inside the dialog panel.
                c.Size = new Size(GameConfig.GuiWidth - 10, 48);
                c.TextColor = Color.White;
                // Tapping the box asks the game to show its keyboard for this control.
                c.PointerDown += (sender, args) => pgame.OnShowKeyboard(c, args);
                c.MinLength = 12;
                c.MaxLength = 256;
                c.VerticalTextAlignment = VerticalAlignment.Top;
            });

            // Underscores in infraction names become spaces for display; Abuse turns them back
            // into underscores before parsing.
            foreach (Infraction type in Enum.GetValues(typeof(Infraction)))
                offenseCheckBox.Items.Add(type.ToString().Replace("_", " "));

            offenseCheckBox.SelectedIndex = 0;

            foreach (Punishment type in Enum.GetValues(typeof(Punishment)))
                punishmentCheckBox.Items.Add(type.ToString());
            punishmentCheckBox.SelectedIndex = 0;
            
            // Fixed duration counts; Abuse multiplies the chosen one by the selected duration
            // type's numeric value.
            durationCheckBox.Items.AddRange(new []{"1","5","15","30"});
            durationCheckBox.SelectedIndex = 0;
            
            foreach (OffenseDuration type in Enum.GetValues(typeof(OffenseDuration)))
                durationTypeCheckBox.Items.Add(type.ToString());
            
            durationTypeCheckBox.SelectedIndex = 0;
            
            // Wired after every SelectedIndex is set, so the initial selections do not run the
            // handler.
            punishmentCheckBox.SelectedIndexChanged += PunishmentChanged;


            // A 20-pixel empty label spaces the count and unit combos apart.
            var durationStackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    durationCheckBox,
                    new Label {Width = 20},
                    durationTypeCheckBox
                },
                HorizontalAlignment = HorizontalAlignment.Left
            };
            
            var controls = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                    Items =
                    {
                        new Label{Text = "Punishment ", HorizontalAlignment = HorizontalAlignment.Left, TextColor = Color.Yellow  }, punishmentCheckBox,
                        new Label{Text = "Infraction ", HorizontalAlignment = HorizontalAlignment.Left, TextColor = Color.Yellow }, offenseCheckBox,  
                        new Label{Text = "Duration ", HorizontalAlignment = HorizontalAlignment.Left, TextColor = Color.Yellow },  durationStackPanel,
                        new Label{Text = "Comments (Give a short description of why. Only visible to moderators)", Width = GameConfig.GuiWidth, AutoFit = true, HorizontalAlignment = HorizontalAlignment.Left, TextColor = Color.Yellow},
                        tbReason
                    }
            };
                
            // Height leaves 60 pixels below for the Cancel and Abuse buttons.
            var square = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left,
                Items =
                {
                    new Label("Abuse " + _playerName),
                    controls
                },
                Height = GameConfig.GuiHeight - 60
            };

            var commandPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = "Cancel";
                        c.Size = new Size(75, 48);
                        c.Clicked += (sender, args) => Cancel();
                    }),
                    new Label {Width = 50},
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = "Abuse";
                        c.Size = new Size(75, 48);
                        c.Clicked += (sender, args) => Abuse();
                    })
                }
            };
            
  
            var inner = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Items = { square , commandPanel
                }
            };
            
            var content = Skin.Default.Create<StackPanel>("dialog", c => {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
                c.Items.Add(inner);
            });
            
            Content = content;
        }
        
        /// <summary>
        /// Looks the combos up by name because LoadDialog keeps no references to them.
        /// </summary>
        void PunishmentChanged(object sender, EventArgs e)
        {
            var punishmentCheckBox = FindControl<ComboBox>("cbPunishment");
            var offenseCheckBox = FindControl<ComboBox>("cbInfraction");
            var durationTimeCheckBox = FindControl<ComboBox>("cbDurationTime");
            var durationTypeCheckBox = FindControl<ComboBox>("cbDurationType");
            
            // Index 3 is the fourth Punishment value in enum order; it forces infraction index 6,
            // disables that combo and hides both duration combos.
            if (punishmentCheckBox.SelectedIndex == 3)
            {
                offenseCheckBox.SelectedIndex = 6;
                offenseCheckBox.IsEnabled = false;
                durationTimeCheckBox.IsVisible = false;
                durationTypeCheckBox.IsVisible = false;
            }
            else
            {
                offenseCheckBox.IsEnabled = true;
                durationTimeCheckBox.IsVisible = true;
                durationTypeCheckBox.IsVisible = true;
            }
            // Visibility changes alter the layout, so the content must be measured again.
            Content.InvalidateMeasure();
        }


        /// <summary>
        /// Async void because it runs from a button click; each await waits on a modal dialog from
        /// Parent.
        /// </summary>
        async void Abuse()
        {
            var punishmentCb = FindControl<ComboBox>("cbPunishment");
            var infractionCb = FindControl<ComboBox>("cbInfraction");
            var durationTimeCb = FindControl<ComboBox>("cbDurationTime");
            var durationTypeCb = FindControl<ComboBox>("cbDurationType");
            TextBox txtReason = FindControl<TextBox>("txtReason");
            
            // TryParse results are ignored, so a text that fails to parse leaves the enum or int
            // at its default of zero.
            Enum.TryParse(punishmentCb.SelectedItem.ToString(), out Punishment punishment);
            Enum.TryParse(infractionCb.SelectedItem.ToString().Replace(" ", "_"), out Infraction infraction);
            int.TryParse(durationTimeCb.SelectedItem.ToString(), out var durationTime);
            Enum.TryParse(durationTypeCb.SelectedItem.ToString(), out OffenseDuration durationType);
            string reason = txtReason.Text.Trim();

            // Only an empty or whitespace-only reason is rejected here, and the dialog stays open
            // for correction.
            if (string.IsNullOrEmpty(reason))
            {
                await Parent.ShowDialog("Put a fucking reason in there!", DialogType.OK);
                return;
            }

            // Total duration is count times the unit's underlying enum value, e.g. a count of 5
            // with a unit whose value is 60 gives 300.
            var duration = durationTime * (int) durationType;
            if (duration > int.MaxValue)
                duration = int.MaxValue;

            // The dialog closes only on OK; on Cancel the user stays here with the inputs
            // unchanged.
            if (await Parent.ShowDialog(punishment + " for player " + _playerName + " for violating " + infraction.ToString().Replace("_", " ") +"?", DialogType.OK_Cancel)== DialogResult.OK)
            {
                // The ban call is sent for every punishment type, including Mute.
                CP_BAN(_playerName, punishment, infraction, duration, reason);

                // Mute also sends a separate mute command with the same infraction and duration.
                if(punishment == Punishment.Mute)
                    CP_MUTE(_playerName, infraction, duration);
                
                // Hide drops the dialog from the parent's screens before the return screen is
                // shown.
                DialogResult = DialogResult.OK;
                Hide();
                ReturnScreen.Show();
            }
        }
    

        /// <summary>
        /// Besides the base hide, removes this dialog from the parent's screen list so it is not
        /// kept there.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            if (Parent != null) Parent.Screens.Remove(this);
        }

        /// <summary>
        /// Unlike Hide, skips base.Hide and only removes the dialog and brings back the return
        /// screen.
        /// </summary>
        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            if (Parent != null) Parent.Screens.Remove(this);
            ReturnScreen.Show();
        }

        /// <summary>
        /// LoadDialog must run before base.Show so Content exists when the screen appears.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        /// <summary>
        /// Escape behaves like the Cancel button; other keys are ignored.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Keys.Escape)
                Cancel();
        }
    }
}
