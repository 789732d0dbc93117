/*
 * Asks the user to pick one string from a list and reports the chosen index. The controls are
 * built once in the constructor. OK stores the combo's selection, sets an OK result, shows
 * ReturnScreen and removes the dialog from its parent. Cancel, Escape and Hide all go through the
 * Hide override, which sets a Cancel result instead, so ReturnScreen must be assigned before
 * either path runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using System;
using System.Collections.Generic;

namespace Fenmevan.Screens.Dialogs
{
 class ComboDialog : DialogScreen
 {
     string _message;
     string[] _options;
     int _defaultOption;
     /// <summary>
     /// Keeps its previous value, 0 unless set earlier, when OK is pressed with nothing selected.
     /// </summary>
     public int SelectedIndex { get; private set; }
     public ComboDialog(string message, string[] options, int defaultOption)
     {
         _message = message;
         _options = options;
         _defaultOption = defaultOption;
         LoadDialog();
     }

     #region UI

     private void LoadDialog()
     {
         Button btnCancel = Skin.Default.Create<Button>("square-button", c =>
         {
             c.Text = "Cancel";
             c.Size = new Size(75, 48);
             c.Margin = new Thickness(1);
             c.Clicked += (object sender, EventArgs args) => CancelClicked();
         });
         Label spcr1 = Skin.Default.Create<Label>("white-label", c =>
         {
             c.Text = "";
             c.Name = "Spacer";
             c.Width = 50;
         });
         Button btnOK = Skin.Default.Create<Button>("square-button", c =>
         {
             c.Text = "OK";
             c.Size = new Size(75, 48);
             c.Margin = new Thickness(1);
             c.Clicked += (object sender, EventArgs args) => OKClicked();
         });

         int width = 100;
         BitmapFont font = GameConfig.Fonts["defaultFont"];
         foreach (string s in _options)
             width = (int)Math.Max(width, font.MeasureString(s,Vector2.One).Width)+20;
         
         ComboBox cmb = Skin.Default.Create<ComboBox>("combobox", c =>
           {
               c.Size = new Size(width, 25);
               c.Name = "ComboBox";
               c.SelectedItemColor = Color.White;
           });
         cmb.Items.AddRange(_options);
         // The caller's default becomes the initial selection, so it should be a valid index into
         // options or -1.
         cmb.SelectedIndex = _defaultOption;
         StackPanel buttons2 = new StackPanel { Orientation = Orientation.Horizontal };
         buttons2.Items.Add(btnCancel);
         buttons2.Items.Add(spcr1);
         buttons2.Items.Add(btnOK);

         StackPanel sp0 = Skin.Default.Create<StackPanel>("dialog", c =>
           {
           });
         StackPanel sp1 = new StackPanel { Orientation = Orientation.Vertical };
         sp1.Items.Add(Skin.Default.Create<Label>("white-label", c =>
         {
             c.Text = _message;
             c.Name = "Label";
         }));
         sp1.Items.Add(Skin.Default.Create<Label>("white-label", c =>
         {
             c.Text = "";
             c.Name = "Spacer";
             c.Height = 50;
         }));
         sp1.Items.Add(cmb);
         sp1.Items.Add(Skin.Default.Create<Label>("white-label", c =>
         {
             c.Text = "";
             c.Name = "Spacer";
             c.Height = 50;
         }));
         sp1.Items.Add(buttons2);

         sp0.Items.Add(sp1);
         Content = sp0;

     }

     private void CancelClicked()
     {
         Hide();
     }

     /// <summary>
     /// Does not call Hide, because the Hide override would overwrite the OK result with Cancel.
     /// </summary>
     private void OKClicked()
     {
         ComboBox cb = FindControl<ComboBox>("ComboBox");
         if (cb.SelectedIndex!=-1)
             SelectedIndex = cb.SelectedIndex;
         DialogResult = DialogResult.OK;
         ReturnScreen.Show();
         if (Parent != null) Parent.Screens.Remove(this);
     }

     public override void Hide()
     {
         base.Hide();
         // The result is set after base.Hide, so any path through here ends as Cancel.
         DialogResult = DialogResult.Cancel;
         ReturnScreen.Show();
         if (Parent != null) Parent.Screens.Remove(this);
     }

     /// <summary>
     /// Enter confirms and Escape cancels, matching the two buttons.
     /// </summary>
     public override void OnKeyPressed(KeyboardEventArgs e)
     {
         if (e.Key == Keys.Enter)
             OKClicked();
         else if (e.Key == Keys.Escape)
             CancelClicked();
     }
     #endregion
 }
}
