/*
 * Builds a modal quest picker: a title, a QuestSlidePanel and Cancel/OK buttons set in nested
 * stack panels inside a skinned dialog. The control tree is rebuilt on every Show. The panel's
 * QuestSelected event switches the OK button on or off. Either button hides the dialog, records
 * DialogResult and removes it from its parent's screen list, after which callers read
 * SelectedQuest.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.ViewportAdapters;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using System;
using System.Collections.Generic;

namespace Fenmevan.Gui.GuiScreens
{
    class SelectQuestDialog : DialogScreen
    {
        Game _game;
        QuestSlidePanel _selectQuestPanel;

        /// <summary>
        /// Forwards to the panel, so it can only be read after Show has built the panel; each Show
        /// builds a new panel instance.
        /// </summary>
        public QuestEnum SelectedQuest { get { return _selectQuestPanel.SelectedQuest; }}

        public SelectQuestDialog(Game game)
        {
            _game = game;
            Name = ScreenIndex.CharacterSelectionScreen.ToString();
        }

        /// <summary>
        /// Creates the whole control tree and assigns it to Content; Show calls it before base.Show
        /// so the tree exists when the screen appears, and each call replaces the previous tree and
        /// panel.
        /// </summary>
        void CharacterSelection()
        {
            _selectQuestPanel = new QuestSlidePanel(_game);
            _selectQuestPanel.QuestSelected += OnQuestSelected;

            var stack = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Items = {
                    Skin.Default.Create<Button>("square-button", c => {
                        c.Content = DbManager.FindMessage("Cancel");
                        c.Size = new global::MonoGame.Extended.Size(120, 48);
                        c.Margin = new global::MonoGame.Extended.Thickness(1);
                        c.Clicked += (object sender, EventArgs args) => Cancel();
                    }),
                    new Label(" "){Width = 50 },
                    Skin.Default.Create<Button>("square-button", c => {
                        c.Content = DbManager.FindMessage("OK");
                        c.Name = "btnOK";
                        c.Size = new global::MonoGame.Extended.Size(120, 48);
                        c.Margin = new global::MonoGame.Extended.Thickness(1);
                        c.Clicked += (object sender, EventArgs args) => OK();
                        // OK starts disabled and only OnQuestSelected enables it; the name btnOK
                        // is how that handler finds it.
                        c.IsEnabled = false;
                    })
                }
            };

            var dlgMain = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    new Label(DbManager.FindMessage("SelectQuest")) {TextColor = Color.White },
                    _selectQuestPanel,
                    new Label(" "),
                    stack
                }
            };

            var dlg = Skin.Default.Create<StackPanel>("dialog", c => {
                c.Size = new global::MonoGame.Extended.Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
            });

            dlg.Items.Add(dlgMain);
            Content = dlg;
        }

        private void OnQuestSelected(object sender, EventArgs e)
        {
            // Looked up by name in Content, so this works only after CharacterSelection has
            // assigned the tree.
            var btn = FindControl<Button>("btnOK");

            // Picking QuestEnum.None disables OK again, so OK can close the dialog only with a
            // real quest chosen.
            if (_selectQuestPanel.SelectedQuest != QuestEnum.None)
                btn.IsEnabled = true;
            else
                btn.IsEnabled = false;
        }
        public override void Show()
        {
            CharacterSelection();
            base.Show();
        }
        void Cancel()
        {
            // Both exits hide first, then set the result, then detach from the parent's screen
            // collection; with no parent the dialog is only hidden.
            Hide();
            DialogResult = DialogResult.Cancel;
            Parent?.Screens.Remove(this);
        }
        void OK()
        {
            Hide();
            DialogResult = DialogResult.OK;
            Parent?.Screens.Remove(this);
        }
    }
}
