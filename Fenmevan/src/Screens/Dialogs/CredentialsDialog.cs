/*
 * Shows a list of three save slots and lets the player either store the current credentials into a
 * slot or load credentials from one. Show builds the controls each time it runs by scanning the
 * local folder for settings JSON files and matching each slot to a file whose path contains
 * "Slot_" plus the slot index. Clicking a slot writes the settings, asking first before replacing
 * an existing file, or reads and decrypts them. It then sets DialogResult to OK so the awaiting
 * caller resumes and can read LoadedSettings. Cancel and Escape close the dialog with a Cancel
 * result.
 */
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Network.Crypto;
using Fenmevan.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fenmevan.Screens.Dialogs
{
    public class CredentialsDialog : DialogScreen
    {
        /// <summary>
        /// Picks the mode: true writes _saveSettings into a slot, false reads settings from one.
        /// </summary>
        private bool _isSaving;
        /// <summary>
        /// Credentials to write in save mode; SaveSettings dereferences it, so it must be set
        /// whenever _isSaving is true.
        /// </summary>
        private UserSettings _saveSettings;

        /// <summary>
        /// Set by ItemSelected to the settings read in load mode, or to _saveSettings after a
        /// write; left unchanged when nothing was read or written.
        /// </summary>
        public UserSettings LoadedSettings { get; private set; }

        public CredentialsDialog(bool isSaving, UserSettings saveSettings = null)
        {
            _isSaving = isSaving;
            _saveSettings = saveSettings;
        }

        private void LoadDialog()
        {
            var title = "";
            if (_isSaving)
                title = Database.DbManager.FindMessage("SelectSave");
            else
                title = Database.DbManager.FindMessage("SelectAccount");

            var scrollPanel = new SliderPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Vertical,
                Size = new Size(250, GameConfig.GuiHeight - 150),
                Name = "ScrollPanel"
            };

            // Full paths of files in the local folder whose names match settings*.json; each slot
            // below is matched against these.
            var optionsSave = new List<string>();
            var folder = GameConfig.LocalFolder;
            foreach (var file in Directory.EnumerateFiles(folder))
            {
                if (file.EndsWith(".json") && Path.GetFileName(file).StartsWith("settings"))
                    optionsSave.Add(file);
            }

            // A slot with no file keeps the placeholder Tag "Slot i" and the label "Slot i+1", so
            // i = 0 gives Tag "Slot 0" and label "Slot 1". A matching file replaces the Tag with
            // its full path and the label with its stored Email.
            for (int i = 0; i < 3; i++)
            {
                var file = "Slot " + i;
                var settings = new UserSettings()
                {
                    Email = "Slot " + (i + 1),
                };

                var s = optionsSave.Where(f => f.Contains("Slot_" + i)).FirstOrDefault();
                if (s != null)
                {
                    file = s;
                    var jsonSettings = new JsonManager<UserSettings>();
                    settings = jsonSettings.Load(file);
                }
                scrollPanel.Items.Add(Skin.Default.Create<Button>("square-button", (c) =>
                {
                    c.Text = settings.Email;
                    c.Size = new Size(240, 48);
                    c.Tag = file;
                    c.Clicked += (object sender, EventArgs args) => ItemSelected(sender, args);
                    // In load mode a slot is enabled only when it has a file; in save mode every
                    // slot is clickable. The "Slot" prefix test tells placeholders apart from full
                    // file paths.
                    c.IsEnabled = (_isSaving || !file.StartsWith("Slot"));
                }));
            }

            var panel = new StackPanel() { Orientation = Orientation.Vertical };
            panel.Items.Add(Skin.Default.Create<Label>("white-label", (c) =>
            {
                c.Text = title;
                c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                c.Height = 50;

            }));
            panel.Items.Add(scrollPanel);

            panel.Items.Add(Skin.Default.Create<Button>("square-button", (c) =>
            {
                c.Text = Database.DbManager.FindMessage("Cancel");
                c.Size = new Size(80, 48);
                c.Clicked += (object sender, EventArgs args) => Cancel();
            }));

            var p = Skin.Default.Create<StackPanel>("dialog", (c) =>
            {
            });

            p.Items.Add(panel);
            Content = p;
        }

        /// <summary>
        /// Rebuilding on every Show keeps the slot list in step with files written since the
        /// previous Show.
        /// </summary>
        public override void Show()
        {
            LoadDialog();

            base.Show();
        }

        private void Cancel()
        {
            this.DialogResult = DialogResult.Cancel;
            Hide();
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        private async void ItemSelected(object sender, EventArgs e)
        {
            var scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            // Ignores clicks that arrive while the panel is being dragged.
            if (scrollPanel.IsSliding)
                return;

            var btn = (Button)sender;
            var file = (string)btn.Tag;

            // A Tag holding a full path means the slot already has a file, so the player is asked
            // before it is replaced.
            if (_isSaving && !file.StartsWith("Slot"))
            {
                var overwrite = await this.Parent.ShowDialog(Database.DbManager.FindMessage("OverwriteSave"), DialogType.OK_Cancel);
                if (overwrite == DialogResult.OK)
                {
                    SaveSettings(file);
                    LoadedSettings = _saveSettings;
                }
            }
            else if (_isSaving)
            {
                // Turns the placeholder Tag into a file name, e.g. "Slot 0" becomes
                // "settings_Slot_0.json", which the folder scan later matches through "Slot_0".
                var fileName = "settings_" + file.Replace(" ", "_") + ".json";
                SaveSettings(fileName);
                LoadedSettings = _saveSettings;
            }
            else
            {
                LoadedSettings = LoadSettings(file);
            }

            // Runs even when the overwrite is declined, completing the awaiting ShowDialog task
            // with OK while LoadedSettings keeps its earlier value.
            this.DialogResult = DialogResult.OK;
        }

        private UserSettings LoadSettings(string file)
        {
            var folder = GameConfig.LocalFolder;
            // Path.Combine returns file unchanged when it is already rooted, as the Tags taken
            // from the folder scan are.
            var path = Path.Combine(folder, file);

            var jsonSettings = new JsonManager<UserSettings>();
            UserSettings settings = null;

            if (File.Exists(path))
                settings = jsonSettings.Load(path);

            // Returns null when the file is missing; otherwise the stored Password is decrypted
            // with the same Crypto setting that SaveSettings uses.
            if (settings != null)
            {
                settings.FileName = file;
                var crypto = new Crypto(6);
                settings.Password = crypto.Decrypt(settings.Password);
            }

            return settings;
        }

        private void SaveSettings(string fileName)
        {
            var folder = GameConfig.LocalFolder;
            var path = Path.Combine(folder, fileName);

            // Stores the full path on the caller's object, which ItemSelected then exposes as
            // LoadedSettings.
            _saveSettings.FileName = path;
            var crypto = new Crypto(6);

            // Writes a separate object, so _saveSettings keeps its plain Password while the file
            // holds the encrypted one.
            var settings = new UserSettings()
            {
                Email = _saveSettings.Email,
                Password = crypto.Encrypt(_saveSettings.Password),
                SaveCredentials = true,
                FileName = _saveSettings.FileName,                
            };

            var jsonSettings = new JsonManager<UserSettings>();
            jsonSettings.Save(path, settings);
        }

        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
        }
    }
}
