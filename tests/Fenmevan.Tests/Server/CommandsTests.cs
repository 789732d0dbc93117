using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The staff's chat commands against the stand-in, typed by a staff hero on a second hero, and the
    /// notices they start, seen on the screens of the hero they are for.
    /// </summary>
    public class CommandsTests : ServerTestBase
    {
        public CommandsTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void FindOnlineAndModListAreAnsweredToTheStaff()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/find " + other.Name);
            Shown(c => c is ChatLabel l && l.Text == other.Name + ": Town (10, 10)");
            Command("/online");
            Shown(c => c is ChatLabel l && l.Text.EndsWith(DbManager.FindMessage("Online").Replace("[x]", "")));
            Command("/modlist");
            Find(DbManager.FindMessage("RapSheet"));
        }

        [Fact]
        public void GiveFillsTheHerosBag()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/give " + other.Name + " 18014 2");
            var added = other.Channel.Expect(Op.SP_ITEM_ADD);
            added.GetInt();
            Assert.Equal((18014, 2), (added.GetShort(), added.GetInt()));
        }

        [Fact]
        public void BroadcastReachesEveryChatter()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/broadcast the server restarts soon");
            var broadcast = other.Chat.Expect(Op.SP_BROADCAST_CHAT);
            broadcast.GetByte();
            Assert.Equal("the server restarts soon", broadcast.GetString());
            Shown(c => c is ChatLabel l && l.Text == "the server restarts soon");
        }

        [Fact]
        public void ChatKickShowsWhyThenSignsTheHeroOut()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();

            staff.Channel.Send(Op.CP_DKICK, p => p.PutString(_hero, 12));
            Find(DbManager.FindMessage("DiscordKick"));
            Press("OK");
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen?.Name == ScreenIndex.SignInScreen.ToString());
        }
    }
}
