/*
 * Drives the running game client and a separate SecondClient against the game server, and checks
 * that what the server reports shows up in the client's renderer, map and GUI. Each test first
 * creates an account and a hero through the ServerTestBase helpers. It then acts by tapping tiles
 * or controls, walking, or sending raw opcodes from the second connection. Most checks poll with
 * GameFixture.WaitFor, since the game's state changes on its own thread some time after each
 * action.
 */
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Tiled;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The shared world against the stand-in: other heroes, the ways between the town and the field, the
    /// town's objects, targets, and who dwells where. Each test starts with a new account and hero.
    /// </summary>
    public class WorldTests : ServerTestBase
    {
        public WorldTests(GameFixture game) : base(game)
        {
        }

        /// <summary>
        /// Looked up from the game's service container on every access, so each poll reads the
        /// current renderer.
        /// </summary>
        EntityRenderer Renderer => _game.Game.Services.GetService<EntityRenderer>();

        [Fact]
        public void SecondHeroIsSeenEnteringSteppingTurningShowingAnEmoteAndLeaving()
        {
            CreateAccount();
            CreateHero();

            using var second = new SecondClient(GameConfig.LoginPort);
            // The second hero is expected on the hero's own start tile, (10, 10) in tiles, scaled
            // to pixels by GameConfig.PixelSize.
            var other = (Player)GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name));
            Assert.Equal(new Vector2(10, 10) * GameConfig.PixelSize, other.Position);
            // The check runs both ways: the second connection must in turn receive SP_ENTER_PC,
            // and that packet's first int must be the local hero's handle.
            GameFixture.WaitFor(() => second.Channel.Expect(Op.SP_ENTER_PC).GetInt() == Account.Instance.Player.Handle);

            // A step east from (10, 10), then a turn south once the step is done.
            second.Channel.Send(Op.CP_MOVE_PC, p =>
            {
                // The three bytes are the start tile x, the start tile y and the direction, so the
                // expected end tile is (11, 10).
                p.PutByte(10);
                p.PutByte(10);
                p.PutByte((byte)Direction.East);
            });
            // IsMoving is checked too, because the position can match while the step animation is
            // still running, and a turn sent then would race it.
            GameFixture.WaitFor(() => other.Position == new Vector2(11, 10) * GameConfig.PixelSize && !other.IsMoving);
            second.Channel.Send(Op.CP_ROTATE, p => p.PutByte((byte)Direction.South));
            // Direction South is seen by the client as the unit vector (0, 1).
            GameFixture.WaitFor(() => other.Direction == new Vector2(0, 1));
            second.Channel.Send(Op.CP_EMOTE, p => p.PutByte((byte)EmoteType.Chat));
            GameFixture.WaitFor(() => other.EmoteRight == EmoteType.Chat);

            // It leaves the town for the field and comes back, then its connection ends.
            second.Warp(14);
            // Map 14 is the field, so the hero vanishes from the local renderer; warping back to
            // 13 brings it back, and closing the connection removes it again.
            GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name) == null);
            second.Warp(13);
            GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name));
            second.Dispose();
            GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name) == null);
        }

        [Fact]
        public void ExitsLeadFromTownToTheFieldAndBackWithTheLocalRoom()
        {
            CreateAccount();
            CreateHero();
            var chat = (ChatScreen)_game.Screen(ScreenIndex.ChatScreen.ToString());
            Assert.Equal(MapType.normal, Account.Instance.Player.Map.MapType);

            WalkToField();
            // Walking onto the field swaps the loaded Tiled map, and the field is a pvp map while
            // the town is normal.
            Assert.Equal("TiledMaps/14", _game.Game.Services.GetService<MapRenderer>().Map.Name);
            Assert.Equal(MapType.pvp, Account.Instance.Player.Map.MapType);
            // The chat's Local tab now stands for the field's room.
            GameFixture.WaitFor(() => chat.FindControl<ToggleButton>("-14"));

            Walk(new Vector2(0, 1), () => Account.Instance.Player.MapId == 13);
            Assert.Equal(MapType.normal, Account.Instance.Player.Map.MapType);
            GameFixture.WaitFor(() => chat.FindControl<ToggleButton>("-13"));
            // The town was shown before, and the hero shows once in it.
            _game.OnGameThread(() => { });
            Assert.Single(Renderer.World.EntityManager.Entities, e => e.Tag == Account.Instance.Player);
        }

        [Fact]
        public void WarpScrollTakesTheHeroToTheMapPicked()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Inventory");
            // Item 18013 must be picked from the inventory panel itself, since an ItemButton with
            // the same item could also sit elsewhere.
            _game.Tap(Shown(c => c is ItemButton { Tag: Item { Id: 18013 } } && c.Parent?.Name == "InventoryPanel"));
            Press("Use");
            _game.Tap(Find("Field"));
            Press("OK");

            // Arrival is only checked once GameConfig reports that it is initialized again, and
            // the hero should then stand on tile (10, 15) of the field.
            GameFixture.WaitFor(() => Account.Instance.Player.MapId == 14 && GameConfig.IsInitialized);
            Assert.Equal(new Vector2(10, 15) * GameConfig.PixelSize, Account.Instance.Player.Position);
            // The scroll is used up by the warp.
            GameFixture.WaitFor(() => !Account.Instance.Player.Inventory.HasItem(18013));
        }

        [Fact]
        public void TownSignOpensItsTextTheDoorUnlocksAndTheLeverTurnsItsSwitch()
        {
            CreateAccount();
            CreateHero();
            var map = _game.Game.Services.GetService<MapRenderer>().Map;
            // Finds an object by layer name and Tiled identifier; First throws if the layer or the
            // object is missing.
            TiledMapObject Object(string layer, int id) => map.ObjectLayers.First(l => l.Name == layer).Objects.First(o => o.Identifier == id);
            // Turns an object's pixel position into an index of the Dynamic tile layer, with
            // 20-pixel tiles stored row by row: an object at (40, 60) on a map 30 tiles wide reads
            // tile 2 + 3 * 30 = 92.
            int Tile(TiledMapObject o) => map.TileLayers.First(l => l.Name == "Dynamic").Tiles[(int)(o.Position.X / 20 + o.Position.Y / 20 * map.Width)].GlobalIdentifier;

            TapTile(Object("dialogues", 2).Position);
            Shown(c => c is Label { Name: "DialogText" } l && l.Text == DbManager.FindDialog(47).dialog);

            // The door's tap asks to unlock it, as the second hero's request does: the answer names the door.
            TapTile(Object("dialogues", 3).Position);
            using var second = new SecondClient(GameConfig.LoginPort);
            // Fields in order: action type, a short 48, a byte 1, the door's object id 3 and a
            // short 0.
            second.Channel.Send(Op.CP_MAP_ACTION, p =>
            {
                p.PutByte((byte)MapActionType.Unlock);
                p.PutShort(48);
                p.PutByte(1);
                p.PutShort(3);
                p.PutShort(0);
            });
            // The server's SP_UNLOCK reply carries the same object id 3 that was sent.
            Assert.Equal(3, second.Channel.Expect(Op.SP_UNLOCK).GetInt());

            var lever = Object("switches", 4);
            var target = Object("switches", 5);
            // Both tiles are read before the tap, so that a change can be detected afterwards.
            int leverTile = Tile(lever), switchTile = Tile(target);
            TapTile(lever.Position);
            // One tap on the lever changes its own tile and the tile of switch object 5.
            GameFixture.WaitFor(() => Tile(lever) != leverTile && Tile(target) != switchTile);
        }

        [Fact]
        public void UnlockedDoorShowsOpen()
        {
            CreateAccount();
            CreateHero();
            var map = _game.Game.Services.GetService<MapRenderer>().Map;
            var door = map.ObjectLayers.First(l => l.Name == "dialogues").Objects.First(o => o.Identifier == 3);
            var tiles = map.TileLayers.First(l => l.Name == "Dynamic").Tiles;

            TapTile(door.Position);
            // The door's tile steps from its closed look (local id 1) to its open one (local id 9).
            GameFixture.WaitFor(() => tiles[(int)(door.Position.X / 20 + door.Position.Y / 20 * map.Width)].GlobalIdentifier == 10);
        }

        [Fact]
        public void TargetIsEchoedAndAMonsterShowsItsCard()
        {
            CreateAccount();
            CreateHero();
            var guide = GameFixture.WaitFor(() => Renderer.GetCharacter("Guide"));
            TapTile(guide.Position);
            // Tapping the NPC's tile makes it the hero's target.
            GameFixture.WaitFor(() => Account.Instance.Player.Target == guide);
            // The guide greets the hero; Goodbye ends the talk.
            _game.Tap(Find("Goodbye"));

            WalkToField();
            var slime = Monsters("Slime").First();
            TapTile(slime.Position);
            GameFixture.WaitFor(() => Account.Instance.Player.Target == slime);
            // The portrait button is found by the slime's image; tapping it opens a StatsDialog.
            _game.Tap(Shown(c => c is Button b && b.Image == slime.Appearance.GetImage()));
            var card = (StatsDialog)GameFixture.WaitFor(() => _game.Gui.ActiveScreen as StatsDialog);
            // The card shows the slime's own level and a maximum of 20 HP.
            Assert.Equal((slime.Level, 20), (card.Character.Level, card.Character.Stats.MaxHp));
        }

        [Fact]
        public void TownHasItsGuideAndTheFieldItsMonstersAndBoss()
        {
            CreateAccount();
            CreateHero();
            var guide = GameFixture.WaitFor(() => Renderer.GetCharacter("Guide"));
            Assert.Equal(EntityType.NPC, guide.EntityType);

            WalkToField();
            // Both slimes, the one a test before may have slain back too.
            GameFixture.WaitFor(() => Monsters("Slime").Count() == 2);
            // Bat and Wolf must each appear exactly once as ordinary monsters; SingleOrDefault
            // stays null while none is shown, so WaitFor keeps polling.
            Assert.All(new[] { "Bat", "Wolf" }, name => Assert.Equal(EntityType.Monster, GameFixture.WaitFor(() => Monsters(name).SingleOrDefault()).EntityType));
            // The Ogre is the only boss on the field.
            Assert.Equal(EntityType.Boss, GameFixture.WaitFor(() => Monsters("Ogre").SingleOrDefault()).EntityType);
        }
    }
}
