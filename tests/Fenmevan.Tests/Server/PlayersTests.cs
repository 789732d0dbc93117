using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// Another player against the stand-in, the second hero scripted: its card, and friends kept
    /// across sign-ins and told when a friend comes and goes.
    /// </summary>
    public class PlayersTests : ServerTestBase
    {
        public PlayersTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void NameInChatOpensTheCardOfAHeroInTheWorld()
        {
            using var other = MeetAnotherHero();
            other.Say(LocalRoom, "look at me");

            _game.Tap(Shown(c => c is Label l && l.Text == other.Name && l.Parent is ChatLabel));
            Find(other.Name);
            Assert.True(Find(DbManager.FindMessage("Message")).IsEnabled);
            Find(DbManager.FindMessage("AddFriend"));
        }

        [Fact]
        public void FriendIsKeptAcrossSignInsAndSeenComingAndGoing()
        {
            using var other = MeetAnotherHero();
            _game.Tap(Listed(other.Name));
            Press("AddFriend");
            // The first friend earns its achievement.
            Find(DbManager.FindAchievement(2).name);
            Press("OK");
            Find(DbManager.FindMessage("Unfriend"));
            Press("Close");

            // The other hero lists this one too; its card request comes back after the befriend.
            other.Channel.Send(Op.CP_BEFRIEND, p =>
            {
                p.PutLong(Account.Instance.Player.Id);
                p.PutString(_hero, 12);
            });
            other.Channel.Send(Op.CP_GET_PLAYER_APPEARANCE, p => p.PutString(_hero, 12));
            Assert.Equal(Account.Instance.Player.Handle, other.Channel.Expect(Op.SP_RETURN_PLAYER_APPEARANCE).GetInt());

            LogOutAndIn();
            Assert.Equal(_hero, other.Channel.Expect(Op.SP_FRIEND_DISCONNECTED).GetString(12));
            Assert.Equal(_hero, other.Channel.Expect(Op.SP_FRIEND_CONNECTED).GetString(12));
            Assert.True(Account.Instance.Player.FriendList[other.Name]);

            other.Dispose();
            GameFixture.WaitFor(() => !Account.Instance.Player.FriendList[other.Name]);
            _game.Tap(AccountMenu("Friends"));
            _game.Tap(Find(other.Name));
            // The card of a hero out of the world: no whisper.
            Assert.False(Find(DbManager.FindMessage("Message")).IsEnabled);
            Press("Unfriend");
            Press("Close");

            LogOutAndIn();
            Assert.Empty(Account.Instance.Player.FriendList);
        }
    }
}
