/*
 * Shows a policy text, either the privacy policy or the rules, in a full-size dialog with a title,
 * a scrolling text area, an optional acceptance checkbox and Cancel and OK buttons. The
 * constructor stores its arguments and then builds the whole control tree at once in LoadText.
 * When acceptance is required, OK starts disabled, and each change of the checkbox flips it
 * through OnChecked, which finds the button by its name. OK and Cancel both record a DialogResult,
 * take the dialog off its parent's screen list and show ReturnScreen. Escape goes through the same
 * path as Cancel.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Database;
using Fenmevan.Network.Crypto;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fenmevan.Gui.Dialogs
{
    /// <summary>
    /// DialogResult is OK only when the OK button is clicked; the Cancel button and Escape both
    /// give Cancel.
    /// </summary>
    public class AcceptDialog : DialogScreen
    {
        private string _text;
        private bool _mustAccept = false;
        private Policy _policy;
        private UserSettings _account;

        /// <summary>
        /// LoadText runs last because it reads _text, _mustAccept and _policy, so these must be
        /// assigned before it.
        /// </summary>
        public AcceptDialog(string text, bool mustAccept, Policy policy)
        {
            _text = text;
            _mustAccept = mustAccept;
            _policy = policy;
            Name = "AcceptDialog";
            LoadText();
        }

        private void LoadText()
        {
            
            // AutoFit lets the label grow with long text, and the slider panel below clips it to a
            // scrollable area. The width of GuiWidth - 20 keeps it inside the dialog with its
            // 5-pixel margin.
            var label = new MonoGame.Extended.Gui.Controls.Label
            {
                Name = "DescLabel",
                Text = _text,
                AutoFit = true,
                TextColor = Color.White,
                Width = GameConfig.GuiWidth - 20,
                Margin = new MonoGame.Extended.Thickness(5),
                HorizontalTextAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Left
            };

            // Height GuiHeight - 100 leaves 100 pixels of the dialog for the title, the 24-pixel
            // checkbox and the 48-pixel button row.
            var sliderPanel = new MonoGame.Extended.Gui.Controls.SliderPanel 
            { 
                Orientation = MonoGame.Extended.Gui.Orientation.Vertical,
                HorizontalAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Left,
                VerticalAlignment = MonoGame.Extended.Gui.VerticalAlignment.Top,
                Height = GameConfig.GuiHeight - 100
            };
            sliderPanel.Items.Add(label);
            // Placeholder checkbox so the panel always has an item in this slot; when acceptance
            // is not required it is an empty, unwired box and the OK button starts enabled.
            var policyText = new MonoGame.Extended.Gui.Controls.CheckBox();
            if (_mustAccept)
            {
                if(_policy == Policy.Privacy)
                    policyText = new MonoGame.Extended.Gui.Controls.CheckBox { 
                        Text = DbManager.FindMessage("Accept") + DbManager.FindMessage("PrivacyPolicy"), 
                        Name = "chkBox", Size = new MonoGame.Extended.Size(250, 24), 
                        TextColor = Color.White,
                    };
                else
                    policyText = new MonoGame.Extended.Gui.Controls.CheckBox { 
                        Text = DbManager.FindMessage("Accept") + DbManager.FindMessage("Rules"),
                        Name = "chkBox", Size = new MonoGame.Extended.Size(250, 24), 
                        TextColor = Color.White,
                    };
                // Only the checkbox built for required acceptance is wired. The placeholder from
                // the not-required path never reaches OnChecked.
                policyText.CheckedStateChanged += OnChecked;
            }

            // Items stack top to bottom as title, scrolling text, checkbox, then the button row.
            var panel = MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.StackPanel>("dialog", c =>
            {
                c.Size = new MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
                c.Items.Add(_policy == Policy.Privacy ? 
                    MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Label>("white-label", d => { d.Text = DbManager.FindMessage("PrivacyPolicy"); }) : 
                    MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Label>("white-label", d => { d.Text = DbManager.FindMessage("Rules"); })
                );
                c.Items.Add(sliderPanel);
                c.Items.Add(policyText);
                // The button row is Cancel, a 50-pixel empty label used as a gap, and then OK.
                c.Items.Add(new MonoGame.Extended.Gui.Controls.StackPanel()
                {
                    Orientation = MonoGame.Extended.Gui.Orientation.Horizontal,
                    Items =
                    {
                        MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Button>("square-button", b =>
                        {
                            b.Text = DbManager.FindMessage("Cancel");
                            b.Width = 120;
                            b.Height = 48;
                            b.Margin = new MonoGame.Extended.Thickness(1);
                            b.BackgroundColor = Color.Red;
                            b.Clicked += (_, args) => Cancel();
                        }),
                        new MonoGame.Extended.Gui.Controls.Label { Width = 50},
                        MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Button>("square-button", b =>
                        {
                            // OnChecked looks the button up by this exact name, so renaming it
                            // here breaks the checkbox toggle.
                            b.Name = "createBtn";
                            // Starts disabled when acceptance is required; OnChecked relies on this
                            // initial state to toggle correctly.
                            b.IsEnabled = !_mustAccept;
                            b.Content = DbManager.FindMessage("OK");
                            b.Width = 120;
                            b.Height = 48;
                            b.Margin = new MonoGame.Extended.Thickness(1);
                            b.Clicked += (_, args) => OK();
                        })
                    }
                });
            });
            Content = panel;
        }

        /// <summary>
        /// Flips the button's enabled state on every change and never reads the checkbox itself.
        /// Starting disabled, checking enables OK and unchecking disables it again. The colour is
        /// only set when enabling, so the green stays after a later disable.
        /// </summary>
        private void OnChecked(object sender, EventArgs e)
        {
            var btn = FindControl<MonoGame.Extended.Gui.Controls.Button>("createBtn");
            btn.IsEnabled = !btn.IsEnabled;
            if(btn.IsEnabled )
                btn.BackgroundColor = Color.Green;
        }

        private void LoadSettings()
        {
            try
            {
                var manager = new JsonManager<UserSettings>();
                List<UserSettings> settings = new List<UserSettings>();
                List<string> jsons = new List<string>();

                string folder = GameConfig.LocalFolder;
                foreach (string file in Directory.EnumerateFiles(folder))
                {
                    if (file.EndsWith(".json") && Path.GetFileName(file).StartsWith("settings"))
                    {
                        var config = manager.Load(file);
                        config.FileName = file;
                        settings.Add(config);
                    }
                }
                var setting = settings.OrderByDescending(f => f.LoginDate).FirstOrDefault();
                if (setting != null)
                {
                    //decrypt
                    Crypto crypto = new Crypto(6);
                    setting.Password = crypto.Decrypt(setting.Password);
                    _account = setting;
                }
            }
            catch
            {
            }
        }

        private void OK()
        {
            // The result is stored first, so it is already in place when ReturnScreen.Show runs
            // below.
            DialogResult = DialogResult.OK;
            // Both steps are guarded because the dialog may have no parent or return screen; in
            // that case the result is still recorded.
            if (Parent != null)
                Parent.Screens.Remove(this);
            if (ReturnScreen != null)
                ReturnScreen.Show();
        }

        private void Cancel()
        {
            // Unlike OK, Cancel hides the dialog first and then does the same teardown.
            Hide();
            DialogResult = DialogResult.Cancel;
            if (Parent != null)
                Parent.Screens.Remove(this);

            if (ReturnScreen != null)
                ReturnScreen.Show();
        }
        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs args)
        {
            // Escape cancels even when acceptance is required. The base handler is still called
            // for every key, including Escape.
            if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
            base.OnKeyPressed(args);
        }
    }
}
