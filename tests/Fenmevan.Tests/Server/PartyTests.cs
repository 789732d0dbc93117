/*
 * Drives the party features end to end: the hero on this game instance invites, or is invited by,
 * heroes that SecondClient connections play. Each test checks both the packets those clients
 * receive on Channel or Chat and what the GUI and the static Party state show. PartyButton opens a
 * hero's card and presses one of its buttons, Accept makes a scripted hero take this hero's
 * invite, and Ring finds the HUD button of another member, so a test calls Accept before Ring.
 * Results that arrive later are polled with GameFixture.WaitFor rather than asserted at once.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// Parties against the stand-in, the other heroes scripted: invites, the party and its chat room,
    /// the captaincy, members put out or leaving, and what members see of each other.
    /// </summary>
    public class PartyTests : ServerTestBase
    {
        public PartyTests(GameFixture game) : base(game)
        {
        }

        /// <summary>
        /// Evaluated on every use, so it always reads the party of whatever Player Account.Instance
        /// holds at that moment.
        /// </summary>
        static Party Party => Account.Instance.Player.Party;

        /// <summary>
        /// True while the chat screen holds a room named "Party"; tests poll it because the room
        /// opens and closes only after server packets arrive.
        /// </summary>
        bool HasPartyRoom => ((ChatScreen)_game.Screen("ChatScreen")).HasRoom("Party");

        /// <summary>
        /// The party button of the hero's card; the card closes.
        /// </summary>
        void PartyButton(string name, string key)
        {
            Card(name);
            Press(key);
        }

        /// <summary>
        /// The scripted hero accepts this hero's invite once it has it.
        /// </summary>
        void Accept(SecondClient other)
        {
            // Waiting for the invite first keeps the accept from being sent before the server has
            // recorded the invite.
            other.Channel.Expect(Op.SP_RECEIVE_PARTY_INVITE);
            // The accept names the inviter by handle, here this hero's.
            other.Channel.Send(Op.CP_ACCEPT_PARTY_INVITE, p => p.PutInt(Account.Instance.Player.Handle));
        }

        /// <summary>
        /// The HUD's ring of the party's first member besides this hero, with its looks.
        /// </summary>
        Control Ring()
        {
            // Leaves out the two icon images the PartyButton also shows, pending invite and plain
            // party, so only a member's own button matches.
            return Shown(c => c.Parent is PartyButton && c is Button b && b.Image != null && b.Image != GameConfig.Atlas.GetRegion("party-invite") && b.Image != GameConfig.Atlas.GetRegion("party"));
        }

        [Fact]
        public void InviteIsRescindedOrRejected()
        {
            using var other = MeetAnotherHero();
            int handle = Account.Instance.Player.Handle;
            PartyButton(other.Name, "InviteParty");
            var invite = other.Channel.Expect(Op.SP_RECEIVE_PARTY_INVITE);
            // The invite carries the inviter's handle, then its name in a 12-character field.
            Assert.Equal((handle, _hero), (invite.GetInt(), invite.GetString(12)));

            // While the invite is pending, the same card offers RescindInvite in place of
            // InviteParty.
            PartyButton(other.Name, "RescindInvite");
            Assert.Equal(handle, other.Channel.Expect(Op.SP_RESCIND_PARTY_INVITE).GetInt());

            PartyButton(other.Name, "InviteParty");
            other.Channel.Expect(Op.SP_RECEIVE_PARTY_INVITE);
            // The rejection must clear this hero's sent invites before the card offers InviteParty
            // again.
            other.Channel.Send(Op.CP_REJECT_PARTY_INVITE, p => p.PutInt(handle));
            GameFixture.WaitFor(() => Party.SentInvites.IsEmpty);
            Card(other.Name);
            Find(DbManager.FindMessage("InviteParty"));
        }

        [Fact]
        public void AcceptedInviteMakesAPartyThatTalksInItsOwnRoom()
        {
            using var other = MeetAnotherHero();
            _game.Tap(Box<Button>("exit"));
            // Here the scripted hero invites, so it becomes captain and this hero a member, as the
            // IsCaptain check below confirms.
            other.Channel.Send(Op.CP_INVITE_PARTY_MEMBER, p => p.PutInt(Account.Instance.Player.Handle));
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("party-invite")));
            Find(other.Name);
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("checked-30")));

            // The inviter gets the new party's id, which is also the id of the party's chat room.
            int partyId = other.Channel.Expect(Op.SP_ACCEPT_PARTY_OK).GetInt();
            var members = other.Channel.Expect(Op.SP_PARTY_MEMBERS);
            // The member list is a count byte, 2 here, then for each member an int, which is
            // skipped, and a 12-character name; the first listed is this hero.
            Assert.Equal(2, members.GetByte());
            members.GetInt();
            Assert.Equal(_hero, members.GetString(12));
            // The scripted client joins the party room on its chat connection itself, naming the
            // party id and its own hero.
            other.Chat.Send(Op.CP_JOIN_PARTY_CHAT, p =>
            {
                p.PutInt(partyId);
                p.PutString(other.Name, 12);
            });
            other.Chat.Expect(Op.SP_PRIVATE_ROOM_ID);
            Ring();
            Assert.False(Party.IsCaptain);

            OpenChat();
            // The party room's tab is named by the party id.
            _game.Tap(Box<ToggleButton>(partyId.ToString()));
            other.Say(partyId, "well met");
            Shown(c => c is ChatLabel l && l.Name == other.Name && l.Text == "well met");
            // The echo of its own line.
            other.Chat.Expect(Op.SP_CHAT);
            Enter(Box("Message"), "onwards");
            var line = other.Chat.Expect(Op.SP_CHAT);
            // This hero's line arrives with its name first, then the room id, which must be the
            // party's.
            Assert.Equal((_hero, partyId), (line.GetString(12), line.GetInt()));
        }

        [Fact]
        public void ExpiredInviteTakesItsIconAway()
        {
            using var other = MeetAnotherHero();
            _game.Tap(Box<Button>("exit"));
            other.Channel.Send(Op.CP_INVITE_PARTY_MEMBER, p => p.PutInt(Account.Instance.Player.Handle));
            // Kept so its visibility can be polled once the invite has ended.
            var icon = Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("party-invite"));
            // The invite's 30 s run out.
            _game.OnGameThread(() => Party.ReceivedInvites.Values.Single().Time = 1);
            // No packet is sent here: the client alone must notice the expiry and hide the icon.
            GameFixture.WaitFor(() => !icon.IsVisible);
        }

        [Fact]
        public void InviteToAFullPartyIsTurnedAway()
        {
            using var captain = MeetAnotherHero();
            using SecondClient second = new(GameConfig.LoginPort), third = new(GameConfig.LoginPort), fourth = new(GameConfig.LoginPort);
            _game.Tap(Box<Button>("exit"));
            captain.Channel.Send(Op.CP_INVITE_PARTY_MEMBER, p => p.PutInt(Account.Instance.Player.Handle));
            // Each joins in turn, waiting for its invite before accepting, while this hero's
            // invite stays pending.
            foreach (var member in new[] { second, third, fourth })
            {
                captain.Channel.Send(Op.CP_INVITE_PARTY_MEMBER, p => p.PutInt(member.Handle));
                member.Channel.Expect(Op.SP_RECEIVE_PARTY_INVITE);
                member.Channel.Send(Op.CP_ACCEPT_PARTY_INVITE, p => p.PutInt(captain.Handle));
            }
            // The last to join sees four members, so this hero's later accept must be turned away.
            Assert.Equal(4, fourth.Channel.Expect(Op.SP_PARTY_MEMBERS).GetByte());

            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("party-invite")));
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("checked-30")));
            Find(DbManager.FindMessage("OtherPartyFull"));
            // The refusal leaves this hero with no party members at all.
            Assert.Empty(Party.GetMembers());
        }

        [Fact]
        public void CaptaincyIsHandedOverAndTheMemberLeaves()
        {
            using var other = MeetAnotherHero();
            PartyButton(other.Name, "InviteParty");
            Accept(other);
            _game.Tap(Ring());
            Press("ChangeCaptain");
            _game.Tap(Find(other.Name));
            Press("OK");
            // The chosen member is asked and confirms with a true byte; only after that does this
            // hero stop being captain.
            other.Channel.Expect(Op.SP_REQUEST_CAPTAIN);
            other.Channel.Send(Op.CP_REQUEST_CAPTAIN_RESPONSE, p => p.PutByte(true));
            GameFixture.WaitFor(() => !Party.IsCaptain);

            // Only the captain puts a member out: a member's card offers no kick.
            Card(other.Name);
            Assert.False(Find(DbManager.FindMessage("PartyKick")).IsEnabled);
            Press("Close");

            _game.Tap(Ring());
            Press("LeaveParty");
            Press("OK");
            // Leaving reaches the remaining member as SP_KICK_PLAYER_PARTY carrying this hero's
            // id, the same packet a kick sends.
            Assert.Equal(Account.Instance.Player.Id, other.Channel.Expect(Op.SP_KICK_PLAYER_PARTY).GetLong());
            GameFixture.WaitFor(() => Party.GetMembers().Count == 0 && !HasPartyRoom);
        }

        [Fact]
        public void CaptainPutsOutAMemberAndAPartyOfOneBreaksUp()
        {
            using var first = MeetAnotherHero();
            using var second = new SecondClient(GameConfig.LoginPort);
            // The second client stands in the local room so that its card can be opened by name.
            second.JoinRoom(LocalRoom);
            PartyButton(first.Name, "InviteParty");
            Accept(first);
            // The party's room, shown when it opens, comes before the local room's list is used again.
            GameFixture.WaitFor(() => HasPartyRoom);
            PartyButton(second.Name, "InviteParty");
            Accept(second);
            // Three members: this hero as captain and both scripted heroes.
            GameFixture.WaitFor(() => Party.GetMembers().Count == 3 && HasPartyRoom);

            PartyButton(first.Name, "PartyKick");
            Assert.Equal(first.HeroId, first.Channel.Expect(Op.SP_KICK_PLAYER_PARTY).GetLong());
            // The member put out and the one who stays are both told, by the hero id of the one
            // put out.
            Assert.Equal(first.HeroId, second.Channel.Expect(Op.SP_KICK_PLAYER_PARTY).GetLong());
            GameFixture.WaitFor(() => Party.GetMembers().Count == 2);

            // The last other member removes itself by sending its own id, which leaves a party of
            // one that must break up.
            second.Channel.Send(Op.CP_KICK_PARTY_MEMBER, p => p.PutLong(second.HeroId));
            GameFixture.WaitFor(() => Party.GetMembers().Count == 0 && !HasPartyRoom);
            // Out of the party, this hero may be invited again.
            first.Channel.Send(Op.CP_INVITE_PARTY_MEMBER, p => p.PutInt(Account.Instance.Player.Handle));
            // ReceivedInvites is keyed by the inviter's handle.
            GameFixture.WaitFor(() => Party.ReceivedInvites.ContainsKey(first.Handle));
        }

        [Fact]
        public void MembersSeeEachOthersHpAndComingAndGoing()
        {
            using var other = MeetAnotherHero();
            PartyButton(other.Name, "InviteParty");
            Accept(other);
            Ring();
            // 50 is the other hero's most HP as this member sees it.
            GameFixture.WaitFor(() => Party.GetMember(other.HeroId).Player.Stats.MaxHp == 50);
            // The other member gets this hero's HP on joining too, keyed by handle.
            Assert.Equal(Account.Instance.Player.Handle, other.Channel.Expect(Op.SP_MODIFY_PARTYMEMBER_HP).GetInt());

            // A vitality point raises this hero's most HP, which the other member sees.
            HeroMenu("Stats");
            Press("DistributePoints");
            _game.Tap(Shown(c => c is Button b && b.Text == "+" && c.Parent?.Name == "Hp"));
            Press("Confirm");
            var hp = other.Channel.Expect(Op.SP_MODIFY_PARTYMEMBER_HP);
            // Each HP short is sent offset by short.MinValue, so subtracting it restores the
            // value: a wire value of -32718 gives 50; after one point the pair reads 50 then 55.
            Assert.Equal((Account.Instance.Player.Handle, 50, 55), (hp.GetInt(), hp.GetShort() - short.MinValue, hp.GetShort() - short.MinValue));
            Press("Back");
            Press("Back");

            LogOutAndIn();
            var gone = other.Channel.Expect(Op.SP_PARTY_CONN_CHANGED);
            // Signing out and back in reports two connection changes: first handle 0 and offline,
            // then this hero's handle and online, both with its hero id.
            Assert.Equal((0, Account.Instance.Player.Id, false), (gone.GetInt(), gone.GetLong(), gone.GetBool()));
            var back = other.Channel.Expect(Op.SP_PARTY_CONN_CHANGED);
            Assert.Equal((Account.Instance.Player.Handle, true), (back.GetInt(), back.GetLong() == Account.Instance.Player.Id && back.GetBool()));
            Ring();
            GameFixture.WaitFor(() => HasPartyRoom);

            other.Dispose();
            // Closing the other client must mark that member offline while it stays in the party.
            GameFixture.WaitFor(() => !Party.GetMember(other.HeroId).IsOnline);
        }

        [Fact]
        public void MembersButtonShowsItsHpRing()
        {
            using var other = MeetAnotherHero();
            PartyButton(other.Name, "InviteParty");
            Accept(other);
            var ring = Ring();
            // Full HP: the ring is green.
            GameFixture.WaitFor(() => Pixels(ring).Contains(new Color(0, 255, 0)));
        }

        [Fact]
        public void CaptainChoosesTheBossDifficultyForTheParty()
        {
            using var other = MeetAnotherHero();
            PartyButton(other.Name, "InviteParty");
            Accept(other);
            Ring();
            WalkToField();
            // Tapping the ogre opens a boss dialog whose difficulty box is enabled for the
            // captain.
            TapTile(GameFixture.WaitFor(() => Monsters("Ogre").FirstOrDefault()).Position);
            var difficulty = Box<ComboBox>("ComboBox");
            Assert.True(difficulty.IsEnabled);
            // The index is set on the game thread, and the change reaches the member as
            // SP_BOSS_DIFFICULTY holding the index byte.
            _game.OnGameThread(() => difficulty.SelectedIndex = 1);
            Assert.Equal(1, other.Channel.Expect(Op.SP_BOSS_DIFFICULTY).GetByte());
        }
    }
}
