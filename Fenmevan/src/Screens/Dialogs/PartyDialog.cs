/*
 * Builds and runs the party screen, which lists the local player's party members and offers leave,
 * captain-change and back actions. Each call to Show rebuilds the whole control tree from
 * Account.Instance.Player.Party, so the list always reflects the party state at the moment the
 * screen opens. Member buttons ask the server for that player's appearance. The captain button
 * opens a SelectionDialog over this screen and sends a reassign request once the user picks
 * someone. Leaving asks for confirmation first, then sends a kick request for the local player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Screens.Dialogs
{
    public class PartyDialog : DialogScreen
    {

        /// <summary>
        /// Game instance whose services supply the GuiSystem used to stack the captain selection
        /// dialog and the leave confirmation.
        /// </summary>
        private Game _game;
        public PartyDialog(Game game) 
        {
            _game = game;
            Name = "PartyDialog";
        }


        /// <summary>
        /// Replaces Content with a new tree: a header holding the "PartyMembers" label, then a
        /// dialog panel that stacks the scrolling member list, the leave/captain row and a red Back
        /// button.
        /// </summary>
        private void LoadScreen()
        {
            List<Control> ret = new List<Control>();

            // go through party members and list them
            List<PartyMember> members = Account.Instance.Player.Party.GetMembers();

            // Header strip above the dialog panel; despite its name it holds only the title label.
            StackPanel buttonPanel = Skin.Default.Create<StackPanel>("stack-panel", c =>
            {
                c.Size = new Size(256, 30);
                c.Margin = new MonoGame.Extended.Thickness(0, 4);
                c.Items.Add(Skin.Default.Create<Label>("black-label", d =>
                {
                    d.Text = DbManager.FindMessage("PartyMembers");
                    d.Height = 30;
                }));
            });

            // create a button for each member
            foreach (PartyMember friend in members)
            {
                ret.Add(Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = friend.Player.Name;
                    c.HorizontalImageAlignment = HorizontalAlignment.Left;
                    c.Size = new Size(236, 48);
                    c.Clicked += MemberClicked;
                    // Offline members are greyed and shown with the generic "party" icon instead
                    // of their own appearance image.
                    c.BackgroundColor = friend.IsOnline ? Color.White : Color.Gray;
                    c.Image = friend.IsOnline ? friend.Player.Appearance.GetImage() : GameConfig.Atlas.GetRegion("party");
                    c.ImageSize = new MonoGame.Extended.Size2(36, 36);
                    // Only the captain's button gets the crown-style hot icon, drawn at a fixed
                    // offset of 100,2 inside the 236-wide button.
                    c.HotIcon = friend.IsCaptain ? GameConfig.Atlas.GetRegion("partyCaptain") : null;
                    c.HotIconSize = new MonoGame.Extended.Size2(40, 40);
                    c.HotIconOffset = new Point(100, 2);
                }));
            }

            // MemberClicked looks this panel up by its "ScrollPanel" name, so renaming it breaks
            // the sliding check.
            SliderPanel SP = new SliderPanel
            {
                Name = "ScrollPanel",
                Offset = new Vector2(0, 8),
                Orientation = Orientation.Vertical,
                Margin = new MonoGame.Extended.Thickness(4),
                Height = GameConfig.GuiHeight - 150
            };
            foreach (Control item in ret)
                SP.Items.Add(item);

            // Stays null unless the local player is captain, and the captain row uses that null to
            // decide whether to add the button and its spacer.
            Button captainBtn = null;

            // only show captain button if we are the captain
            if(Account.Instance.Player.Party.IsCaptain) 
            captainBtn = Skin.Default.Create<Button>("square-button", d =>
            {
                d.Content = DbManager.FindMessage("ChangeCaptain");
                d.Size = new Size(130, 48);
                d.Clicked += ChangeCaptain;
            });

            StackPanel captainPanel = Skin.Default.Create<StackPanel>("stack-panel", c =>
            {
                c.Orientation = Orientation.Horizontal;
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Height = 60;
                c.Items.Add(Skin.Default.Create<Button>("square-button", d =>
                {
                    d.Content = DbManager.FindMessage("LeaveParty");
                    d.Size = new Size(120, 48);
                    d.Clicked += LeaveParty;
                }));
                if (captainBtn != null)
                {
                    // A 40-wide empty label acts as a gap between the leave and captain buttons.
                    c.Items.Add(new Label() { Width = 40 });
                    c.Items.Add(captainBtn);
                }
                
                
            });
   StackPanel Contents = new StackPanel { Orientation = GameConfig.Orientation == WindowOrientation.Landscape ? Orientation.Horizontal : Orientation.Vertical, Items = { SP, captainPanel } };
            
            StackPanel buttons = new StackPanel { Orientation = Orientation.Vertical, Items = {
    SP,
    captainPanel,
    Skin.Default.Create<Button>("square-button", c =>
    {
        c.Text = DbManager.FindMessage("Back");
        c.Size = new Size(236, 48);
        c.Clicked += CloseMenu;
        c.BackgroundColor = Color.Red;
    })} };

         


            // The dialog panel is 34 pixels shorter than the GUI so it fits below the 30-high
            // header with its 4-pixel margin.
            StackPanel panel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 34);
                c.Items.Add(buttons);
            });

            this.Content = new StackPanel { Orientation = Orientation.Vertical, Items = { buttonPanel, panel } };


        }

        /// <summary>
        /// Offers online members other than the local player as the new captain, then sends the
        /// reassign request only if the selection dialog returns OK.
        /// </summary>
        private async void ChangeCaptain(object sender, EventArgs e)
        {

            List<string> members = Account.Instance.Player.Party.GetMembers().FindAll(f => f.IsOnline).Select(f => f.Player.Name).ToList();
            List<TextureRegion2D> images = new List<TextureRegion2D>();
            for (int x = 0; x < members.Count; x++)
                if (x == 0) images.Add(GameConfig.Atlas.GetRegion("party"));
                else images.Add(null);

            // you can't give captain to hself
            members.Remove(Account.Instance.Player.Name);


            GuiSystem gs = _game.Services.GetService<GuiSystem>();
            SelectionDialog dlg = new SelectionDialog(members, DbManager.FindMessage("PartyMembers"), DbManager.FindMessage("AssignCaptain"), null);
            // ReturnScreen is set to the current screen before hiding it, so the selection dialog
            // can bring this screen back when it closes.
            dlg.ReturnScreen = gs.ActiveScreen;
            gs.ActiveScreen.Hide();
            gs.Screens.Add(dlg);

            if (await dlg.ShowDialog() == DialogResult.OK)
            {
                // which party member was selected?
                PartyMember member = Account.Instance.Player.Party.GetMembers().Where(f => f.Player.Name == dlg.ItemName).FirstOrDefault();
                // send the captain change request
                Send.CP_REASSIGN_PARTY_CAPTAIN(Account.Instance.Player.Party.PartyId, member);
            }
        }

        /// <summary>
        /// Runs only after the user confirms the "LeaveParty2" prompt; the kick request names the
        /// local player, and the screen then closes.
        /// </summary>
        private async void LeaveParty(object sender, EventArgs e)
        {
            GuiSystem gs = _game.Services.GetService<GuiSystem>();

     
            
            if (await gs.ShowDialog(DbManager.FindMessage("LeaveParty2"), DialogType.OK_Cancel) == DialogResult.OK)
            {
                Send.CP_KICK_PARTY_MEMBER(Account.Instance.Player);
                Close();
            }
        }

        /// <summary>
        /// Loads before base.Show so the screen never appears with stale or empty content.
        /// </summary>
        public override void Show()
        {
            LoadScreen();
            base.Show();
        }

        private void CloseMenu(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks the server for the clicked member's appearance by using the button's content as the
        /// player name, then closes this screen.
        /// </summary>
        private void MemberClicked(object sender, EventArgs e)
        {
            SliderPanel p = FindControl<SliderPanel>("ScrollPanel");
            // Ignores clicks that end a drag-scroll, so scrolling the list does not open a member.
            if(p.IsSliding) return;

            Button button = (Button)sender;

            string name = (string)button.Content;

            // ask server for appearance of character
            Send.CP_GET_PLAYER_APPEARANCE(name);
            Close();
        }


        public override void OnKeyPressed(MonoGame.Extended.Input.InputListeners.KeyboardEventArgs args)
        {
            if (args.Key == Keys.Escape) CloseMenu(this, EventArgs.Empty);

            base.OnKeyPressed(args);
        }

        public void Activate()
        {
            Show();
        }

        public TextureRegion2D GetImage()
        {
            return GameConfig.Atlas.GetRegion("friends");
        }

        /// <summary>
        /// Hides, then detaches from the parent's screen list; the new modifier means this runs
        /// only when called through a PartyDialog reference.
        /// </summary>
        public new void Close()
        {
            Hide();
            this.Parent.Screens.Remove(this);
        }

    }
}
