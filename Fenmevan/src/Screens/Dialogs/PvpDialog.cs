/*
 * Runs a dialog where the player picks one of three PvP options from a combo box, sees a
 * description of the chosen option, and confirms with OK or backs out with Cancel. LoadDialog
 * builds the whole control tree from database messages and runs both in the constructor and on
 * every Show, so the combo box always starts at the player's stored PvPMode. Changing the
 * selection swaps the description text and forces a relayout. OK copies the selection into
 * SelectedIndex, sets the result to OK, shows ReturnScreen and removes this screen from its
 * parent; the third option first needs a nested OK/Cancel confirmation. Cancel, Escape and Hide
 * set the result to Cancel and also return to ReturnScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Screens.Dialogs
{
    class PvpDialog : DialogScreen
    {
        /// <summary>
        /// Written only in OKClicked; it stays 0 until then and keeps its previous value when the
        /// combo box has no selection.
        /// </summary>
        public int SelectedIndex { get; private set; }
        string _message;
        Label _descLabel;
        
        public PvpDialog(string message)
        {
            _message = message;
            LoadDialog();
        }

        void LoadDialog()
        {
            string[] items = {
                DbManager.FindMessage("PvPOpt1"),
                DbManager.FindMessage("PvPOpt2"),
                DbManager.FindMessage("PvPOpt3")
            };

            string[] descItems =
            {
                DbManager.FindMessage("PvPDesc1"),
                DbManager.FindMessage("PvPDesc2"),
                DbManager.FindMessage("PvPDesc3")
            };
            
            var btnCancel = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "Cancel";
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);

                c.Clicked += (sender, args) => CancelClicked();
            });
            var labelSpacer = Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Width = 50;
            });
            var btnOK = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = "OK";
                c.Size = new Size(75, 48);
                c.Margin = new Thickness(1);

                c.Clicked += (sender, args) => OKClicked();
            });
            
            int itemWidth = 100;
            var font = GameConfig.Fonts["defaultFont"];

            foreach (var item in items)
                itemWidth = (int)Math.Max(itemWidth, font.MeasureString(item, Vector2.One).Width) + 20;

            var comboBox = Skin.Default.Create<ComboBox>("combobox", c =>
            {
                c.Size = new Size(itemWidth, 25);
                c.Name = "ComboBox";
                c.SelectedItemColor = Color.White;
            });

            comboBox.Items.AddRange(items);
            // The stored mode cast to int is used directly as an index here and into descItems on
            // the next line, so it must be 0, 1 or 2.
            comboBox.SelectedIndex = (int)Account.Instance.Player.Settings.PvPMode;
            comboBox.SelectedIndexChanged += (s, e) => OnComboChanged(comboBox.SelectedIndex);

            // Kept in a field so OnComboChanged can rewrite its text later; AutoFit lets its
            // height follow the wrapped description.
            _descLabel = new Label(descItems[comboBox.SelectedIndex]) { AutoFit = true, Width = GameConfig.GuiWidth - 100 };

            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            buttonPanel.Items.Add(btnCancel);
            buttonPanel.Items.Add(labelSpacer);
            buttonPanel.Items.Add(btnOK);

            var mainPanel = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            mainPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = _message;
                c.Name = "Label";
            }));
            mainPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Height = 20;
            }));
            mainPanel.Items.Add(comboBox);
            mainPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Height = 20;
            }));
            mainPanel.Items.Add(_descLabel);
            mainPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = "";
                c.Name = "Spacer";
                c.Height = 20;
            }));
            mainPanel.Items.Add(buttonPanel);
            
            var rootPanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
            });
            rootPanel.Items.Add(mainPanel);
            
            Content = rootPanel;
        }

        void OnComboChanged(int selectedIndex)
        {
            var descItems = new[]
           {
                DbManager.FindMessage("PvPDesc1"),
                DbManager.FindMessage("PvPDesc2"),
                DbManager.FindMessage("PvPDesc3")
            };

            // selectedIndex must be 0..2; any other value, including -1 for no selection, falls
            // outside this three-item array.
            _descLabel.Text = descItems[selectedIndex];
            _descLabel.IsLayoutRequired = true;
            // The label is resized first, and then the root content is invalidated, so the panel
            // re-measures around the new text height.
            _descLabel.RefreshSize(Parent);
            Content.IsLayoutRequired = true;
            Content.InvalidateMeasure();
        }

        void CancelClicked()
        {
            Hide();
        }

        async void OKClicked()
        {
            var comboBox = FindControl<ComboBox>("ComboBox");
            
            // -1 means nothing is selected, in which case the earlier SelectedIndex is kept.
            if (comboBox.SelectedIndex != -1)
                SelectedIndex = comboBox.SelectedIndex;

            // Hidden while a confirmation may be open and made visible again at the end; if the
            // confirmation is cancelled, this dialog stays open with no result set.
            IsVisible = false;

            // Index 2, the third option, is the only one that needs the BlackAuraRisk confirmation
            // before the result becomes OK.
            if (SelectedIndex == 2)
            {
                var dlg = new GeneralDialog(DialogType.OK_Cancel, DbManager.FindMessage("BlackAuraRisk"));

                Parent.Screens.Add(dlg);

                if (await dlg.ShowDialog() == DialogResult.OK)
                {
                    DialogResult = DialogResult.OK;
                    ReturnScreen.Show();

                    if(Parent != null)
                        Parent.Screens.Remove(this);
                }
            }
            else
            {
                DialogResult = DialogResult.OK;
                ReturnScreen.Show();

                if (Parent != null)
                    Parent.Screens.Remove(this);
            }

            IsVisible = true;
        }

        /// <summary>
        /// OKClicked is async void and is not awaited, so key handling returns while a confirmation
        /// may still be pending.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Keys.Enter)
                OKClicked();
            else if (e.Key == Keys.Escape)
                CancelClicked();
        }
        
        public override void Hide()
        {
            base.Hide();

            // Set after base.Hide, so Cancel is the reported result whenever Hide is called,
            // including from CancelClicked.
            DialogResult = DialogResult.Cancel;
            ReturnScreen.Show();

            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        public override void Show()
        {
            // Rebuilding replaces Content, so the combo box and description reflect the current
            // PvPMode each time the dialog is shown.
            LoadDialog();
            base.Show();
        }
    }
}
