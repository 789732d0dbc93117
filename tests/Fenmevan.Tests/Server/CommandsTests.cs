/*
 * Types the staff's chat commands in the game, or sends them from a SecondClient made with 1. It
 * then checks what the server answers: lines on the chat screen, packets to the other hero, warps,
 * spawns and level changes. EnterAsStaff signs the game in as staff, and the second client names
 * its hero to the server. Map 13 is where a new hero starts, since a refused warp leaves the hero
 * there. Positions are tiles times GameConfig.PixelSize.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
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
            // The answer names the hero, its map's name and its tile.
            Shown(c => c is ChatLabel l && l.Text == other.Name + ": Town (10, 10)");
            Command("/online");
            // The Online message's "[x]" count is cut out, so only the text around it must match.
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
            // The bag's notice starts with an int that is skipped, then the item id as a short and
            // the count as an int.
            var added = other.Channel.Expect(Op.SP_ITEM_ADD);
            added.GetInt();
            Assert.Equal((18014, 2), (added.GetShort(), added.GetInt()));
        }

        [Fact]
        public void WarpToMeAsksTheHeroWhoseYesBringsItToTheStaff()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            // The summoning hero waits on map 14; the summoned one must end there.
            staff.Warp(14);
            CreateAccount();
            CreateHero();

            // The hero's name goes in a fixed 12-character field.
            staff.Channel.Send(Op.CP_WARPTOME, p => p.PutString(_hero, 12));
            Find(DbManager.FindMessage("GMWarp"));
            Press("Yes");
            GameFixture.WaitFor(() => Account.Instance.Player.MapId == 14 && GameConfig.IsInitialized);
            // Arriving puts the hero on tile (10, 15) of map 14, times the pixel size.
            Assert.Equal(new Vector2(10, 15) * GameConfig.PixelSize, Account.Instance.Player.Position);
        }

        [Fact]
        public void SummonsOfAStaffHeroGoneCannotWarp()
        {
            // Not in a using block, because the test disposes it itself before the summons is
            // answered.
            var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();

            staff.Channel.Send(Op.CP_WARPTOME, p => p.PutString(_hero, 12));
            Find(DbManager.FindMessage("GMWarp"));
            // The summoning hero leaves while the question is still open, so the Yes below has no
            // one to warp to.
            staff.Dispose();
            Press("Yes");
            GameFixture.WaitFor(() => _game.Game.GameControls.HudText == DbManager.FindMessage("CannotWarp"));
            // The hero stays on map 13, where it started.
            Assert.Equal(13, Account.Instance.Player.MapId);
        }

        [Fact]
        public void WarpCommandsTakeTheStaffToAHeroAMapIdAndAMapName()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            other.Warp(14);
            EnterAsStaff();

            Command("/warpmeto " + other.Name);
            GameFixture.WaitFor(() => Account.Instance.Player.MapId == 14 && GameConfig.IsInitialized);
            // Map id, then tile column and row: map 13 at tile (11, 9).
            Command("/warp 13 11 9");
            GameFixture.WaitFor(() => Account.Instance.Player.MapId == 13 && GameConfig.IsInitialized);
            Assert.Equal(new Vector2(11, 9) * GameConfig.PixelSize, Account.Instance.Player.Position);
            // A map given by name lands on map 14 at tile (10, 15), the same tile the summons in
            // the warp-to-me test leads to.
            Command("/warp field");
            GameFixture.WaitFor(() => Account.Instance.Player.MapId == 14 && GameConfig.IsInitialized);
            Assert.Equal(new Vector2(10, 15) * GameConfig.PixelSize, Account.Instance.Player.Position);
        }

        [Fact]
        public void SpawnScrollBringsTheMonsterPickedAndIsUsedUp()
        {
            using var staff = new SecondClient(GameConfig.LoginPort, 1);
            CreateAccount();
            CreateHero();
            staff.Channel.Send(Op.CP_GIVE, p =>
            {
                p.PutString(_hero, 12);
                p.PutShort(18014);
                p.PutInt(1);
            });
            // The scroll must be in the bag before the inventory is opened, or its button is not
            // there to tap.
            GameFixture.WaitFor(() => Account.Instance.Player.Inventory.HasItem(18014));

            HeroMenu("Inventory");
            // Only the scroll's button inside the inventory panel, not a copy elsewhere on screen.
            _game.Tap(Shown(c => c is ItemButton { Tag: Item { Id: 18014 } } && c.Parent?.Name == "InventoryPanel"));
            Press("Use");
            _game.Tap(Find("Wolf"));
            Press("OK");
            GameFixture.WaitFor(() => Monsters("Wolf").Any());
            // Used once, the scroll is gone from the bag.
            GameFixture.WaitFor(() => !Account.Instance.Player.Inventory.HasItem(18014));
        }

        [Fact]
        public void SpawnLevelAndHideChangeTheStaffsWorld()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/spawn Bat");
            GameFixture.WaitFor(() => Monsters("Bat").Any());
            Command("/level 3");
            // Level 3 comes with 7 stat points.
            GameFixture.WaitFor(() => Account.Instance.Player.Level == 3 && Account.Instance.Player.Stats.StatPoints == 7);
            // The first level-up earns its achievement.
            Find(DbManager.FindAchievement(1).name);
            Press("OK");
            // The level command also takes a hero's name, here the staff's own, to set it back to
            // 1.
            Command("/level " + _hero + " 1");
            GameFixture.WaitFor(() => Account.Instance.Player.Level == 1);
            Command("/hide t");
            var hidden = other.Channel.Expect(Op.SP_CHANGE_VISIBILITY);
            // The other hero learns the staff hero's handle and true for hidden.
            Assert.Equal((Account.Instance.Player.Handle, true), (hidden.GetInt(), hidden.GetBool()));
        }

        [Fact]
        public void BroadcastReachesEveryChatter()
        {
            using var other = new SecondClient(GameConfig.LoginPort);
            EnterAsStaff();

            Command("/broadcast the server restarts soon");
            var broadcast = other.Chat.Expect(Op.SP_BROADCAST_CHAT);
            // A byte before the text is skipped unread.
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

            // Kicking from chat shows the reason first; the hero only signs out after OK.
            staff.Channel.Send(Op.CP_DKICK, p => p.PutString(_hero, 12));
            Find(DbManager.FindMessage("DiscordKick"));
            Press("OK");
            // Signed out means the game is back on the sign-in screen.
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen?.Name == ScreenIndex.SignInScreen.ToString());
        }
    }
}
