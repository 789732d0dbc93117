/*
 * Drives the game's chat against the test server while a SecondClient plays a second hero. The
 * second client's packets are read with Expect and built with Send, and each field is read in the
 * order the server writes it. Meanwhile the game's own screen is checked through the controls
 * Shown, Find and Count search. Each test makes its own clients and disposes them, so the next
 * test starts with no one else in the rooms.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Network.Chat;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The chat against the stand-in with a second hero: rooms joined and left, who comes and goes,
    /// whispers, and the commands a player may type.
    /// </summary>
    public class ChatTests : ServerTestBase
    {
        public ChatTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void RoomIsJoinedAndLeftAndTheOthersSeeWhoComesAndGoes()
        {
            // The other hero is already in Trade before this hero signs in, so joining shows them
            // on the list at once.
            using var other = new SecondClient(GameConfig.LoginPort);
            other.JoinRoom((int)ChatRooms.Trade);
            CreateAccount();
            CreateHero();
            OpenChat();

            _game.Tap(Find("+"));
            Press("Trade");
            Listed(other.Name);
            var joined = other.Chat.Expect(Op.SP_PLAYER_JOINED_CHAT);
            // The joined notice carries the room as an int, then the hero's name in a 12-character
            // field.
            Assert.Equal(((int)ChatRooms.Trade, _hero), (joined.GetInt(), joined.GetString(12)));

            // A room change sent with 0 and then Trade; after it the other hero drops off this
            // hero's list, and joining again brings them back.
            other.Chat.Send(Op.CP_CHANGE_ROOM, p =>
            {
                p.PutInt(0);
                p.PutInt((int)ChatRooms.Trade);
            });
            GameFixture.WaitFor(() => !IsListed(other.Name));
            other.JoinRoom((int)ChatRooms.Trade);
            Listed(other.Name);
            // Disposing closes the second client's connection; this hero then sees the disconnect
            // line with that name and the list entry goes.
            other.Dispose();
            Shown(c => c is ChatLabel l && l.Text == other.Name + DbManager.FindMessage("ChatDisconnected"));
            GameFixture.WaitFor(() => !IsListed(other.Name));

            _game.Tap(Find("-"));
            // The "-" button leaves the room the screen is on, and the screen no longer has Trade.
            GameFixture.WaitFor(() => !((ChatScreen)_game.Screen("ChatScreen")).HasRoom(ChatRooms.Trade.ToString()));
        }

        [Fact]
        public void LineStaysInTheRoomItWasSaidIn()
        {
            using var trader = new SecondClient(GameConfig.LoginPort);
            using var helper = new SecondClient(GameConfig.LoginPort);
            trader.JoinRoom((int)ChatRooms.Trade);
            helper.JoinRoom((int)ChatRooms.Help);

            // The trader's line would have reached the helper before the helper's own echo.
            trader.Say((int)ChatRooms.Trade, "for sale");
            // The trader's own echo is read first, so it is off the trader's queue before the
            // helper speaks.
            trader.Chat.Expect(Op.SP_CHAT);
            helper.Say((int)ChatRooms.Help, "help me");
            var line = helper.Chat.Expect(Op.SP_CHAT);
            // The first line the helper gets is its own, with its own name and room, so nothing
            // said in Trade reached Help.
            Assert.Equal(helper.Name, line.GetString(12));
            Assert.Equal((int)ChatRooms.Help, line.GetInt());
        }

        [Fact]
        public void WhisperReachesBothHeroes()
        {
            using var other = MeetAnotherHero();

            _game.Tap(Listed(other.Name));
            Press("Message");
            // The private room's id comes first, then a byte with the room's kind.
            var room = other.Chat.Expect(Op.SP_PRIVATE_ROOM_ID);
            int roomId = room.GetInt();
            Assert.Equal((byte)ChatRooms.Private, room.GetByte());
            // The game's chat screen switches to the new private room as soon as it is made.
            GameFixture.WaitFor(() => ((ChatScreen)_game.Screen("ChatScreen")).ActiveRoom == roomId);

            Enter(Box("Message"), "psst");
            Shown(c => c is ChatLabel l && l.Name == _hero && l.Text == "psst");
            var line = other.Chat.Expect(Op.SP_PRIVATE_CHAT);
            Assert.Equal((_hero, roomId), (line.GetString(12), line.GetInt()));
            // A byte between the room id and the text is skipped unread.
            line.GetByte();
            Assert.Equal("psst", line.GetString());

            other.Chat.Send(Op.CP_PRIVATE_CHAT, p =>
            {
                p.PutInt(roomId);
                p.PutByte(5);
                p.PutString("hello");
            });
            Shown(c => c is ChatLabel l && l.Name == other.Name && l.Text == "hello");
        }

        [Fact]
        public void HelpIsLocalTimeIsAnsweredAndUnknownOrStaffCommandsAreRefused()
        {
            CreateAccount();
            CreateHero();
            OpenChat();

            Enter(Box("Message"), "/help");
            var time = DbManager.FindCommand("/time");
            Shown(c => c is ChatLabel l && l.Text == time.display + "  :  " + time.description);

            Enter(Box("Message"), "/time");
            // /time is answered by the client itself, on a line with an empty name and a text that
            // parses as a date and time.
            Shown(c => c is ChatLabel l && l.Name == "" && DateTime.TryParse(l.Text, out _));

            var unknown = DbManager.FindMessage("UnknownCommand");
            // /find is a staff command, so a normal hero gets the same unknown-command line as for
            // a command that does not exist.
            Enter(Box("Message"), "/find " + _hero);
            Shown(c => c is ChatLabel l && l.Text == unknown);
            Enter(Box("Message"), "/nothing");
            // Waits until both refusals are on screen: the one for /find and the one for /nothing.
            GameFixture.WaitFor(() => Count(c => c is ChatLabel l && l.Text == unknown) == 2);
        }

        bool IsListed(string name) => Count(c => IsListing(c, name)) > 0;

        int Count(Func<Control, bool> match)
        {
            int count = 0;
            // The count is taken inside OnGameThread and copied out through the captured local.
            _game.OnGameThread(() => count = Controls(_game.Gui.ActiveScreen.Content).Count(match));
            return count;
        }
    }
}
