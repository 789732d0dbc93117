/*
 * Shows up to three circular buttons in a row: one per party member other than the local player,
 * or a single invite button when invites are pending. The buttons are created hidden in the
 * constructor. Update is meant to run every frame. When the shared party object is marked dirty,
 * Update rebuilds the buttons' images, text and visibility, then always advances each button's
 * progress animation. A click on any button opens the party dialog if the party has members, or
 * the invite dialog if it has none.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls {
    public class PartyButton : StackPanel {

        private Button[] _memberButtons;
        private Game _game;

        public PartyButton(Game game) {
            _game = game;

            HorizontalAlignment = HorizontalAlignment.Left;
            Orientation = Orientation.Horizontal;

            // The field is typed Button but holds CircularProgressButton; the casts in Update and
            // UpdateProgress rely on that. Three slots limit how many members are shown.
            _memberButtons = new CircularProgressButton[3];
            for(int i = 0; i < _memberButtons.Length; i++) {

                // Position is set twice inside the setup; the second assignment wins, placing slot
                // i at i * 40 pixels right of the panel's position.
                var btn = Skin.Default.Create<CircularProgressButton>("circle-button-transparent", (CircularProgressButton c) => {
                    c.HorizontalAlignment = HorizontalAlignment.Left;
                    c.VerticalAlignment = VerticalAlignment.Top;
                    c.Position = new Point(3, 3);
                    c.Size = new Size(40, 40);
                    c.BackgroundColor = Color.Transparent;
                    c.TextOffset = new Vector2(8, 15);
                    c.TextClipping = false;
                    c.IsVisible = false;
                    // All slots share one handler. Which button was pressed makes no difference to
                    // the dialog chosen.
                    c.Clicked += OnPartyClicked;
                    c.StatType = GuiStatType.Health;
                    c.RingColor = Color.LimeGreen;
                    c.LineWidth = 3;

                    c.Position = new Point(Position.X + i * 40, Position.Y);
                    c.ImageSize = new Size2(32, 32);
                });

                _memberButtons[i] = btn;
                Items.Add(btn);
            }
        }

        /// <summary>
        /// Checks GetMembers().Count &gt; 0, while Update only shows member buttons above 1. Unlike
        /// the amount controls, the previous active screen is not restored after the dialog.
        /// </summary>
        private async void OnPartyClicked(object sender, EventArgs e) {
            if(Account.Instance.Player.Party.GetMembers().Count > 0) {
                PartyDialog partyDlg = new PartyDialog(_game);
                var gs = _game.Services.GetService<GuiSystem>();
                gs.Screens.Add(partyDlg);
                await partyDlg.ShowDialog();
            }
            else {
                PartyInviteDialog partyDlg = new PartyInviteDialog(_game);
                var gs = _game.Services.GetService<GuiSystem>();
                gs.Screens.Add(partyDlg);
                await partyDlg.ShowDialog();
            }

        }



        public void Update(GameTime gameTime) {

            if(Account.Instance.Player != null && Account.Instance.Player.Party.IsDirty) {
                // Cleared first, so a change made while the buttons are rebuilt (the members come
                // from the network thread) marks the party again, and the next update shows it.
                Account.Instance.Player.Party.IsDirty = false;

                // Every slot is hidden first, so slots left unused by this pass stay hidden.
                foreach(CircularProgressButton btn in _memberButtons) {
                    btn.IsVisible = false;
                }

                // More than one is needed because the local player is in the list and is skipped
                // below.
                if(Account.Instance.Player.Party.GetMembers().Count > 1) {
					int btnIndex = 0;
					var members = Account.Instance.Player.Party.GetMembers();
					foreach(var member in members) {

						// The local player is matched by Handle. btnIndex advances only for other
						// members, so slot 0 holds the first member who is not the local player.
						if(member.Player.Handle != Account.Instance.Player.Handle) {
							var btn = (CircularProgressButton)_memberButtons[btnIndex];
							btn.Position = new Point(Position.X + btnIndex * 40, Position.Y);
							// An online member with an appearance gets their avatar on a ring
							// background. Otherwise the slot shows the generic party icon with no
							// background region.
							if (member.IsOnline && member.Player.Appearance != null) {
								btn.Player = member.Player;
								btn.Image = member.Player.Appearance.GetImage();
								btn.BackgroundRegion = GameConfig.Atlas.GetRegion("circle-button-transparent");
							} else {
								btn.Player = null;
								btn.Image = GameConfig.Atlas.GetRegion("party");
                                btn.BackgroundRegion = null;
							}
                            // Shows the received-invite count only when there is more than one: 3
                            // invites show "3", while 1 invite shows "".
                            btn.Text = Account.Instance.Player.Party.ReceivedInvites.Count > 1 ? Account.Instance.Player.Party.ReceivedInvites.Count.ToString() : "";
                            btn.IsVisible = true;
							btnIndex++;
						}
					}
				}
                else if(Account.Instance.Player.Party.ReceivedInvites.Count > 0) {
                    //show invite button
                    var btn0 = (CircularProgressButton)_memberButtons[0];
                    // No other members but at least one pending invite: slot 0 becomes the invite
                    // icon, with no player attached, and the other slots stay hidden.
                    btn0.Image = GameConfig.Atlas.GetRegion("party-invite");
                    btn0.BackgroundRegion = null;
                    btn0.BackgroundColor = Color.Transparent;
                    btn0.Text = "";
					btn0.IsVisible = true;
					btn0.Player = null;
					for(int i = 1; i < _memberButtons.Length; i++)
						_memberButtons[i].IsVisible = false;
				}
                else {
					for(int i = 0; i < _memberButtons.Length; i++)
						_memberButtons[i].IsVisible = false;
				}
            }
			// Runs on every call, dirty or not, so the rings keep animating between rebuilds.
			UpdateProgress(gameTime);
        }


        /// <summary>
        /// Each slot's progress is updated even while hidden.
        /// </summary>
        private void UpdateProgress(GameTime gameTime) {
            for (int i = 0; i < _memberButtons.Length; i++) {
                ((CircularProgressButton)_memberButtons[i]).Update(gameTime);
            }
        }

        
    }
}
