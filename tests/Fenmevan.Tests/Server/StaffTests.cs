/*
 * Exercises moderation from both sides: a staff hero on this game instance acts on heroes that
 * SecondClient connections play, or a SecondClient created with authority 1 sanctions or queries
 * this hero. Staff rights come from MakeStaff or EnterAsStaff before the staff side acts. Sanction
 * writes CP_BAN fields in the order the abuse dialog does, and RapSheetCount skips the SP_LOGINOK
 * fields ahead of the offense count, so both depend on those packet layouts. Tests check the
 * packets the other clients receive and what the GUI shows.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Network.Chat;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The staff's moderation tools against the stand-in: staff accounts from its setting, the moderation
    /// card and rap sheets, sanctions, bot checks and another account's purchases, played from a staff
    /// hero's screens on a second hero, or from a player's screens when a second hero is the staff.
    /// </summary>
    public class StaffTests : ServerTestBase
    {
        public StaffTests(GameFixture game) : base(game)
        {
        }

        /// <summary>
        /// The second hero's card (PlayerDialog), from a tap on its name on a line it says in the local
        /// room.
        /// </summary>
        void OpenCard(SecondClient other)
        {
            other.Say(LocalRoom, "hello staff");
            // Only a Label whose parent is a ChatLabel matches, so the name inside the chat line
            // is what gets tapped.
            _game.Tap(Shown(c => c is Label l && l.Text == other.Name && l.Parent is ChatLabel));
        }

        /// <summary>
        /// A sanction as the abuse dialog sends it, from a staff hero that a second client plays.
        /// </summary>
        static void Sanction(SecondClient staff, string name, Punishment punishment, int minutes, string reason)
        {
            staff.Channel.Send(Op.CP_BAN, p =>
            {
                p.PutString(name, 12);
                p.PutByte((byte)punishment);
                // The infraction is always Spamming, the word the tests later look for in
                // messages.
                p.PutByte((byte)Infraction.Spamming);
                p.PutInt(minutes);
                p.PutString(reason);
            });
        }

        /// <summary>
        /// The offenses of a new sign-in's rap sheet (SP_LOGINOK).
        /// </summary>
        static short RapSheetCount(Packet loginOk)
        {
            // The fields ahead of the count are read and dropped in order: a long, a 64-character
            // string, 2 raw bytes, an int, 16 raw bytes, a long and an int; any change to that
            // layout shifts the count read.
            loginOk.GetLong();
            loginOk.GetString(64);
            loginOk.GetBin(2);
            loginOk.GetInt();
            loginOk.GetBin(16);
            loginOk.GetLong();
            loginOk.GetInt();
            return loginOk.GetShort();
        }

        [Fact]
        public void StaffSettingGivesTheAccountItsAuthorityAndPromoteChangesAnothers()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            // A new client starts at authority 10, and the staff setting gives 1.
            Assert.Equal(10, other.Authority);
            EnterAsStaff();
            Assert.Equal(1, Account.Instance.Authority);

            Command("/promote " + other.Name + " 3");
            // The promoted client gets authority 3 at once, and again in its next sign-in answer
            // after a long, a 64-character string and a bool.
            Assert.Equal(3, other.Channel.Expect(Op.SP_PROMOTE_OK).GetByte());
            var again = other.SignIn();
            again.GetLong();
            again.GetString(64);
            again.GetBool();
            Assert.Equal(3, again.GetByte());
        }

        [Fact]
        public void ModerationCardOpensTheRapSheetWhereAnOffenseIsRevoked()
        {
            // Created with 1, the same authority EnterAsStaff gives, so this client acts as staff.
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            // This account is staff as well, so the target's card offers Moderate.
            MakeStaff(_email, 1);
            using var target = MeetAnotherHero();
            Sanction(staff, target.Name, Punishment.Warning, 0, "spam in the trade room");
            target.Channel.Expect(Op.SP_BAN);
            // The warning counts as one offense at the target's next sign-in.
            Assert.Equal(1, RapSheetCount(target.SignIn()));

            OpenCard(target);
            _game.Tap(Find("Moderate"));
            // The moderation card: each hero of the account.
            Shown(c => c is Label l && l.Text.StartsWith("Level: 1 \nLast Played: "));
            // The first Moderate opens the moderation card, and this one opens the rap sheet from
            // it.
            _game.Tap(Find("Moderate"));
            _game.Tap(Find("Warning"));
            Find("Reason: spam in the trade room");
            // The check box picks the offense, then a reason is typed before Revoke.
            _game.Tap(Shown(c => c is CheckBox));
            Enter(Box("textBox"), "given to the wrong hero");
            _game.Tap(Find("Revoke"));
            Find(DbManager.FindMessage("REVOKED"));

            // Gone from the hero's own sheet at its next sign-in.
            Assert.Equal(0, RapSheetCount(target.SignIn()));
        }

        [Fact]
        public void PlayersOwnRapSheetListsTheWarningItGot()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();
            Sanction(staff, _hero, Punishment.Warning, 0, "spam in the trade room");
            // The warning text is two messages with the infraction name between them.
            Find(DbManager.FindMessage("Warning") + "Spamming" + DbManager.FindMessage("Warning2"));
            Press("OK");

            // After signing out and back in, the account menu's rap sheet lists the hero and its
            // warning.
            _game.Tap(AccountMenu("Logout"));
            Press("OK");
            Press("Login");
            Press("Account");
            Press("RapSheet");
            Find(_hero);
            Find("Warning");
        }

        [Fact]
        public void AbuseDialogBansAHeroWhoseNextSignInIsRefused()
        {
            using var target = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            // /abuse opens the moderation view of the named hero, whose sheet is still clean.
            Command("/abuse " + target.Name);
            _game.Tap(Find("Moderate"));
            Find(DbManager.FindMessage("CleanRap"));
            _game.Tap(Find("Abuse"));
            // The combo box index is the Punishment value.
            Choose(Box<ComboBox>("cbPunishment"), (int)Punishment.Ban);
            Enter(Box("txtReason"), "selling gold for money");
            _game.Tap(Find("Abuse"));
            Press("OK");
            Find("Ban");

            var ban = target.Channel.Expect(Op.SP_BAN);
            Assert.Equal((byte)Punishment.Ban, ban.GetByte());
            // The banned account's sign-in answer begins with the AccountBlocked1 message type.
            Assert.Equal((byte)MsgType.AccountBlocked1, target.SignIn().GetByte());
        }

        [Fact]
        public void MutedHerosLinesAreRefusedUntilTheMuteIsRevoked()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();
            Sanction(staff, _hero, Punishment.Mute, 5, "shouting in capitals");
            // A 5-minute mute reads as 0 days, 0 hours and 5 minutes.
            Find(DbManager.FindMessage("Muted") + "0 Days, 0 Hrs, and 5 Min" + DbManager.FindMessage("Rule") + "Spamming");
            Press("OK");

            Command("hello room");
            Shown(c => c is ChatLabel l && l.Text.StartsWith(DbManager.FindMessage("Muted")));
            // The muted line must not appear anywhere on the active screen.
            Assert.Null(Controls(_game.Gui.ActiveScreen.Content).FirstOrDefault(c => c is ChatLabel l && l.Text == "hello room"));

            staff.Channel.Send(Op.CP_GET_RAP_SHEET, p => p.PutLong(Account.Instance.Id));
            var sheet = staff.Channel.Expect(Op.SP_RETURN_RAP_SHEET);
            sheet.GetLong();
            sheet.GetByte();
            sheet.GetString(12);
            // The first offense's id follows a long, a byte and a 12-character name.
            long id = sheet.GetLong();
            staff.Channel.Send(Op.CP_REVOKE_OFFENSE, p =>
            {
                p.PutLong(id);
                p.PutString(_hero, 12);
                // The revoke reason goes in a 256-character field.
                p.PutString("muted the wrong hero", 256);
            });
            Command("hello again");
            Shown(c => c is ChatLabel l && l.Name == _hero && l.Text == "hello again");
        }

        [Fact]
        public void NamelockSignsTheHeroOutAndItsNextSignInAsksForAFreeName()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();
            Sanction(staff, _hero, Punishment.Namelock, 1, "offensive hero name");
            // The channel's close resets the game after the sign-in form shows: its end empties the account.
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen?.Name == ScreenIndex.SignInScreen.ToString() && Account.Instance.Name == "");

            Press("Login");
            Find(DbManager.FindMessage("ChangeHeroName"));
            // The staff hero's name must be refused as already taken.
            Enter(Box("textBox"), staff.Name);
            Press("OK");
            Find(DbManager.FindMessage("NameAlreadyExists"));
            // Replacing the first letter with R keeps the length: "Hero42" would become "Rero42".
            string renamed = "R" + _hero.Substring(1);
            Enter(Box("textBox"), renamed);
            Press("OK");
            Find(renamed);
            // The renamed hero stays in slot 1.
            Assert.Equal(renamed, Account.Instance.GetCharacterByIndex(1).Name);
        }

        [Fact]
        public void KickAndChatKickDisconnectTheHeroNamed()
        {
            using var kicked = new SecondClient(GameConfig.LoginPort);
            using var chatKicked = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/kick " + kicked.Name);
            // /kick signs the hero out with SP_LOGOUT, while /dkick sends SP_DISCORD_KICK instead.
            kicked.Channel.Expect(Op.SP_LOGOUT);
            Command("/dkick " + chatKicked.Name);
            chatKicked.Channel.Expect(Op.SP_DISCORD_KICK);
        }

        [Fact]
        public void BotButtonShowsTheHerosPacketTimeline()
        {
            using var target = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/abuse " + target.Name);
            _game.Tap(Find("Bot"));
            // The Bot button makes the server ask the target for its packets, naming the staff id
            // the answer carries back.
            long staffId = target.Channel.Expect(Op.SP_GET_PACKETS).GetLong();
            target.Channel.Send(Op.CP_RETURN_PACKETS, p =>
            {
                p.PutLong(staffId);
                // Two entries, each an opcode short and an int time: 1000, then 1003.
                p.PutByte(2);
                p.PutShort(Op.CP_MOVE_PC);
                p.PutInt(1000);
                p.PutShort(Op.CP_ATTACK);
                p.PutInt(1003);
            });
            // The labels are compared exactly as the dialog renders them: NaN for CP_ATTACK and 0
            // for CP_MOVE_PC.
            Shown(c => c is Label l && l.Text == "Pkt: CP_ATTACK   Sec: NaN");
            Shown(c => c is Label l && l.Text == "Pkt: CP_MOVE_PC   Sec: 0");
            // Tapping the name goes on to that hero's clean rap sheet.
            _game.Tap(Find(target.Name));
            Find(DbManager.FindMessage("CleanRap"));
        }

        [Fact]
        public void HerosClientAnswersABotCheckByItself()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();

            // Nothing is done on this hero's screens: its client must answer by itself, and the
            // staff side then gets the hero's name, account id and a byte above 0.
            staff.Channel.Send(Op.CP_BOT, p => p.PutString(_hero, 12));
            var timeline = staff.Channel.Expect(Op.SP_BOTTERS);
            Assert.Equal(_hero, timeline.GetString(12));
            Assert.Equal(Account.Instance.Id, timeline.GetLong());
            Assert.True(timeline.GetByte() > 0);
        }

        [Fact]
        public void PurchasesOfAnotherAccountAreListedAndNoneIsRefunded()
        {
            MakeStaff(_email, 1);
            using var target = MeetAnotherHero();

            OpenCard(target);
            _game.Tap(Find("Purchases"));
            Find(DbManager.FindMessage("Purchases") + " - " + target.Name);
            // The refund count message has its [x] placeholder replaced by 3.
            Find(DbManager.FindMessage("AvailableRefunds").Replace("[x]", "3"));

            // The refund request of a purchase the stand-in does not hold.
            target.Channel.Send(Op.SP_REFUND, p =>
            {
                p.PutString(target.Name, 12);
                p.PutLong(1);
            });
            // The server answers with CannotRefund.
            Assert.Equal((byte)MsgType.CannotRefund, target.Channel.Expect(Op.SP_MESSAGE).GetByte());
        }

        [Fact]
        public void StaffRoomsAreJoinedOnlyByTheAuthoritiesTheClientOffersThemTo()
        {
            using var player = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            OpenChat();
            // The staff client already has the CM room's tab, named by the room's number.
            Box<ToggleButton>(((int)ChatRooms.CM).ToString());
            _game.Tap(Find("+"));
            // Audit is added from the + list, and its tab appears under its number.
            _game.Tap(Find(ChatRooms.Audit.ToString()));
            Box<ToggleButton>(((int)ChatRooms.Audit).ToString());

            // A player asking for the CM room by number is refused on the chat connection and
            // never joins it.
            player.Chat.Send(Op.CP_CHANGE_ROOM, p =>
            {
                p.PutInt((int)ChatRooms.CM);
                p.PutInt(0);
            });
            Assert.Equal((byte)MsgType.InsufficientPriveleges, player.Chat.Expect(Op.SS_MESSAGE).GetByte());
            Assert.False(player.Chat.Has(Op.SP_JOIN_ROOM_OK));
        }

        [Fact]
        public void PlayersStaffRequestsAreRefused()
        {
            using var player = new SecondClient(GameConfig.LoginPort);
            using var other = new SecondClient(GameConfig.LoginPort);

            // Each staff request, sent with the other hero's name, is refused with
            // InsufficientPriveleges on the game channel.
            foreach (var op in new[] { Op.CP_FIND, Op.CP_PLAYER_MODERATION, Op.CP_GET_PURCHASES, Op.C2S_GM_SpawnEnemy_Req })
            {
                player.Channel.Send(op, p => p.PutString(other.Name, 12));
                Assert.Equal((byte)MsgType.InsufficientPriveleges, player.Channel.Expect(Op.SP_MESSAGE).GetByte());
            }
            // A player's broadcast is refused on the chat connection, and the other client
            // receives no broadcast line.
            player.Chat.Send(Op.CP_BROADCAST, p =>
            {
                p.PutString(player.Name, 12);
                p.PutInt(0);
                p.PutByte(3);
                p.PutByte(15);
                p.PutString("/broadcast hi all");
            });
            Assert.Equal((byte)MsgType.InsufficientPriveleges, player.Chat.Expect(Op.SS_MESSAGE).GetByte());
            Assert.False(other.Chat.Has(Op.SP_BROADCAST_CHAT));
        }
    }
}
