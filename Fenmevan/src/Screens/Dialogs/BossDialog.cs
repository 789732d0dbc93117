/*
 * Builds and runs the party's boss-entry dialog for one monster. The UI is rebuilt on every Show
 * from the current party and saved settings. The difficulty combo writes the choice into the
 * player's settings, updates the recommended-level label and, when in a party, tells the server.
 * The ready toggle flips the local member's flag and notifies the server. SetReady and
 * SetDifficulty update the built controls by the names given in LoadDialog. The boss-info button
 * opens a child dialog that returns to this one.
 */
using System;
using System.Collections.Generic;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using Fenmevan.Gui.Dialogs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Color = Microsoft.Xna.Framework.Color;
using Msg = Fenmevan.Database.DbManager;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;

namespace Fenmevan.Screens.Dialogs
{
 using Gui = MonoGame.Extended.Gui;

 public class BossDialog : DialogScreen
 {
  private Microsoft.Xna.Framework.Game _game = null;
  private Monster _monster;
  /// <summary>
  /// Recommended level per difficulty, indexed by the combo's selected index, so it needs at least
  /// one entry.
  /// </summary>
  private List<short> _levels;

  /// <summary>
  /// Only stores its arguments; the controls are not built until Show calls LoadDialog.
  /// </summary>
  public BossDialog(Microsoft.Xna.Framework.Game game, Monster monster, List<short> levels)
  {
   Name = "BossDialog";
   _game = game;
   _monster = monster;
   _levels = levels;
  }
  #region UI

  private void LoadDialog(Monster monster)
  {
   string readyText;
   bool isReady;
   // All four difficulty names are offered only when exactly four levels were given; any other
   // count offers just "Normal", keeping every selectable index inside _levels.
   string[] diffs = _levels.Count == 4 ? new string[] {"Normal", "Hard", "Extreme", "Ultimate" } : new string[] { "Normal" };
   Gui.Controls.ComboBox cboDifficulty = Skin.Default.Create<Gui.Controls.ComboBox>("combobox", c =>
            {
             c.Size = new Size(100, 25);
             c.Name = "ComboBox";
             c.SelectedItemColor = Color.White;
             // Any index change runs DifficultyChanged, which finds the recommended-level label by
             // name.
             c.SelectedIndexChanged += DifficultyChanged;//to determind other dificulty data, fill label and use receommended level
             c.IsEnabled = Account.Instance.Player.Party.IsCaptain;//only captain can change dificulty
            });
   cboDifficulty.Items.AddRange(diffs);
   // A saved difficulty outside the offered list falls back to 0. For example, saved 3 with one
   // level gives index 0, while saved 2 with four levels keeps 2.
   cboDifficulty.SelectedIndex = Account.Instance.Player.Settings.BossDifficulty >= diffs.Length? 0: Account.Instance.Player.Settings.BossDifficulty;
   Gui.Controls.StackPanel partyMemberInfo = Skin.Default.Create<Gui.Controls.StackPanel>("stack-panel", c =>
              {
               c.Orientation = Gui.Orientation.Vertical;
               c.Size = new Size(250, 120);
              });
   List<PartyMember> partyMembers = Account.Instance.Player.Party.GetMembers();
   for(int i=0; i< partyMembers.Count; i++)
   {
    Gui.Controls.StackPanel nm = new Gui.Controls.StackPanel();
    nm.Items.Add(Skin.Default.Create<Gui.Controls.Label>("white-label", d =>
    {
     d.Text = partyMembers[i].Player.Name;
     d.HorizontalTextAlignment = Gui.HorizontalAlignment.Left;
     d.TextColor = partyMembers[i].IsOnline ? Color.Black : Color.Red;
     // The clicked label's text, the member's name, becomes the appearance request in
     // OnMemberClicked.
     d.PointerUp += (object sender, Gui.PointerEventArgs args) => OnMemberClicked(d, args);
     d.Width = 150;
    }));
    nm.Items.Add(Skin.Default.Create<Gui.Controls.Label>("white-label", d =>
    {
     // SetReady later finds this label through the "ready-" prefix plus the player name, so names
     // must match exactly.
     d.Name = $"ready-{partyMembers[i].Player.Name}";
     d.TextColor = Color.Yellow;
     d.Width = 50;
     d.Text = partyMembers[i].IsReady? Msg.FindMessage("Ready") : "";
    }));
    nm.Size = new Size(220, 30);
    nm.Orientation = Gui.Orientation.Horizontal;
    Gui.Controls.StackPanel sp = nm;
    partyMemberInfo.Items.Add(sp);
   }
   Gui.Controls.StackPanel bossInfo;
   PartyMember pm = Account.Instance.Player.Party.GetMember(Account.Instance.Player.Id);
   // A player who is not found in their own party starts with the toggle unchecked.
   isReady = pm != null? pm.IsReady:false;
   // The button reads "Ready" when the party has members and "Battle" for a solo player.
   readyText = partyMembers.Count > 0 ? Msg.FindMessage("Ready") : Msg.FindMessage("Battle");
   //BOSS INFO
   Gui.Controls.StackPanel sections = new Gui.Controls.StackPanel { Orientation = Gui.Orientation.Vertical };
   sections.Items.Add(Skin.Default.Create<Gui.Controls.Label>("white-label", c =>
   {
    c.Text = monster.Name;
    c.HorizontalTextAlignment = Gui.HorizontalAlignment.Centre;
    c.Height = 50;
   }));
   sections.Items.Add(new Gui.Controls.StackPanel
            {
                Orientation = Gui.Orientation.Horizontal,
                Items = {
                    Skin.Default.Create<Gui.Controls.Label>("white-label", c =>
                    {
                        c.Text = Msg.FindMessage("Difficulty") + " ";
                        c.HorizontalTextAlignment = Gui.HorizontalAlignment.Centre;
                    }),
                    cboDifficulty }
            });
   sections.Items.Add(new Gui.Controls.StackPanel
            {
                Orientation = Gui.Orientation.Horizontal,
                Items = {
                    Skin.Default.Create<Gui.Controls.Label>("white-label", c =>
                    {
                        c.Text = Msg.FindMessage("RecLevel");
                        c.HorizontalTextAlignment = Gui.HorizontalAlignment.Centre;
                    }),
                    Skin.Default.Create<Gui.Controls.Label>("white-label", c =>
                    {
                     c.Name = "RecLevelLabel";
                     // The label starts at the level for the index picked above, so it matches the
                     // combo before any change event.
                     c.Text = _levels[cboDifficulty.SelectedIndex].ToString();
                     c.HorizontalTextAlignment = Gui.HorizontalAlignment.Centre;
                        c.TextColor = Color.Gold;
                        c.Width = 40;
                    })}
            });

   sections.Items.Add(new Gui.Controls.Label { Height = 10 });
   sections.Items.Add(Skin.Default.Create<Gui.Controls.Button>("square-button", c =>
   {
    c.Clicked += ViewBossInfo;
    c.Text = Msg.FindMessage("BossInfo");
    c.Size = new Size(150,50);
   }));
   // An empty party list adds no panel.
   if (partyMemberInfo.Items.Count > 0) sections.Items.Add(partyMemberInfo);

   bossInfo = sections;
   Gui.Controls.StackPanel buttons2 = new Gui.Controls.StackPanel { Orientation = Gui.Orientation.Horizontal };
   buttons2.Items.Add(Skin.Default.Create<Gui.Controls.Button>("square-button", c =>
   {
    c.Text = Msg.FindMessage("Close");
    c.Size = new Size(90, 48);
    c.BackgroundColor = Color.Red;
    c.Clicked += (object sender, EventArgs args) => Cancel();
   }));
   buttons2.Items.Add(new Gui.Controls.Label { Width = 100 });
   buttons2.Items.Add(Skin.Default.Create<Gui.Controls.ToggleButton>("toggle-button", c =>
   {
    c.Text = readyText;
    c.IsChecked = isReady;
    c.Size = new Size(80, 48);
    c.CheckedStateChanged += Ready;
   }));
   // The close and ready buttons sit at the bottom of the same vertical panel as the boss info.
   bossInfo.Items.Add(buttons2);
   //BOSS INFO

   Gui.Controls.StackPanel sp0 = Skin.Default.Create<Gui.Controls.StackPanel>("dialog", c =>
             {
             });
   sp0.Items.Add(bossInfo);
   Content = sp0;
  }

  private void DifficultyChanged(object sender, EventArgs e)
  {
   Gui.Controls.ComboBox cb = sender as Gui.Controls.ComboBox;
   // The combo has no parent until it is placed in its panel, so changes made while the dialog is
   // still being built are ignored here.
   if (cb.Parent == null) return;
   // The index is stored as a byte and then reused as the index into _levels for the label text.
   Account.Instance.Player.Settings.BossDifficulty = (byte)cb.SelectedIndex;
   Gui.Controls.Label lbl = FindControl<Gui.Controls.Label>("RecLevelLabel");
   if (lbl != null) lbl.Text = _levels[Account.Instance.Player.Settings.BossDifficulty].ToString();
   // The server is told only when the player belongs to a party; a solo choice stays in the local
   // settings.
   if(Account.Instance.Player.Party.PartyId>0)
    CharacterSend.CP_BOSS_DIFFICULTY(Account.Instance.Player.Settings.BossDifficulty);
  }

  private void OnMemberClicked(object sender, Gui.PointerEventArgs e)
  {
   Gui.Controls.Label lbl = (Gui.Controls.Label)sender;
   var memberName = lbl.Text;
   Send.CP_GET_PLAYER_APPEARANCE(memberName);
  }
  private void ViewBossInfo(object sender, EventArgs e)
  {
   Gui.Controls.ComboBox cbd = FindControl<Gui.Controls.ComboBox>("ComboBox");//diff

   // The child dialog returns to this dialog through ReturnScreen.
   BossInfoDialog bossInfoDialog = new BossInfoDialog(_monster, (byte)cbd.SelectedIndex,_game) { ReturnScreen = this };

   // Without a parent screen list there is nowhere to show the child, so nothing is added and no
   // request is sent.
   if (Parent == null) return;
   Parent.Screens.Add(bossInfoDialog);
   Send.CP_GET_BOSS_INFO(_monster.Handle, (byte)cbd.SelectedIndex);
  }
  private void Ready(object sender, EventArgs e)
  {
   PartyMember myMember = Account.Instance.Player.Party.GetMember(Account.Instance.Player.Id);
   // The local flag is flipped only inside a party. The label refresh and the server message below
   // still run for a solo player.
   if (Account.Instance.Player.Party.PartyId > 0)
    Account.Instance.Player.Party.GetMember(Account.Instance.Player.Id).IsReady = !Account.Instance.Player.Party.GetMember(Account.Instance.Player.Id).IsReady;
   SetReady(Account.Instance.Player.Id);
   CharacterSend.CP_BOSS_READY();
  }
  internal void SetReady(long id)
  {
   // Sets one member's ready label from that member's IsReady. An unknown id or a missing label
   // leaves the UI unchanged.
   PartyMember party = Account.Instance.Player.Party.GetMember(id);
   if (party != null)
   {
    Gui.Controls.Label lbl = FindControl<Gui.Controls.Label>($"ready-{party.Player.Name}");
    if (lbl != null)
    {
     if (party != null && party.IsReady)
      lbl.Text = Msg.FindMessage("Ready");
     else
      lbl.Text = "";
     // The text width changed, so layout is measured again.
     Content.InvalidateMeasure();
    }
   }
  }
  /// <summary>
  /// Copies the stored difficulty into the combo. It only works after LoadDialog has built the
  /// control named "ComboBox".
  /// </summary>
  internal void SetDifficulty()
  {
   Gui.Controls.ComboBox cboDifficulty = FindControl<Gui.Controls.ComboBox>("ComboBox");
   cboDifficulty.SelectedIndex = Account.Instance.Player.Settings.BossDifficulty;
  }

  public override void Show()
  {
   // Rebuilding before showing means each opening reflects the current members, online state and
   // ready flags.
   LoadDialog(_monster);
   base.Show();
  }
  #endregion
  /// <summary>
  /// Marks the result as cancelled, hides the dialog and detaches it from the parent's screen list,
  /// so a later reopening needs a new Show.
  /// </summary>
  private void Cancel()
  {

   DialogResult = Dialogs.DialogResult.Cancel;
   Hide();
   if (Parent != null) Parent.Screens.Remove(this);
  }


  public override void OnKeyPressed(KeyboardEventArgs e)
  {
   if (e.Key == Keys.Escape)
    Cancel();
  }
 }
}
