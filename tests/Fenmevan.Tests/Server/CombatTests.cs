using Fenmevan.Database;
using Fenmevan.Entities.Components;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// Fights against the stand-in's monsters, boss and a second hero in the Field, and the ways back from
    /// a fall. Each test starts with a new account and hero, walked from the town to the Field.
    /// </summary>
    public class CombatTests : ServerTestBase
    {
        public CombatTests(GameFixture game) : base(game)
        {
        }

        Player Hero => Account.Instance.Player;

        [Fact]
        public void BlowsFellASlimeForItsExperienceAndItComesBack()
        {
            EnterField();
            var slime = Monsters("Slime").First();
            var place = slime.Position;

            TapTile(place);
            GameFixture.WaitFor(() => slime.Stats.Hp == 10);
            // The slime struck back.
            GameFixture.WaitFor(() => Hero.Stats.Hp == Hero.Stats.MaxHp - 10);
            TapTile(place);
            GameFixture.WaitFor(() => !slime.IsAlive);
            GameFixture.WaitFor(() => Hero.Stats.Exp == 40);

            GameFixture.WaitFor(() => Monsters("Slime").FirstOrDefault(m => m.Position == place && m != slime));
            // Its pile, which a tap there opens before the slime back on it, is taken.
            TakePile(place);
        }

        [Fact]
        public void HigherMonsterDodgesEveryOtherBlowAndTheLevelComesAtItsThreshold()
        {
            CreateAccount();
            CreateHero();
            // A vitality point spent, so that vitality and spell points differ.
            HeroMenu("Stats");
            Press("DistributePoints");
            _game.Tap(Shown(c => c is Button b && b.Text == "+" && c.Parent?.Name == "Hp"));
            Press("Confirm");
            GameFixture.WaitFor(() => Hero.Stats.VitalityPoints == 4);
            PointsLeft(true, 4);
            Press("Back");
            Press("Back");
            WalkToField();
            var slime = Monsters("Slime").First();
            Fell(slime);
            GameFixture.WaitFor(() => Hero.Stats.Exp == 40);
            Assert.Equal(1, Hero.Level);

            // The bat (level 2) takes the first blow and dodges the second.
            var bat = GameFixture.WaitFor(() => Monsters("Bat").FirstOrDefault());
            TapTile(bat.Position);
            GameFixture.WaitFor(() => bat.Stats.Hp == 10);
            TapTile(bat.Position);
            GameFixture.WaitFor(() => bat.Entity.Get<RisingTextComponent>().GetTexts().Any(t => t.Text == "Miss!"));
            Assert.Equal(10, bat.Stats.Hp);
            TapTile(bat.Position);
            GameFixture.WaitFor(() => !bat.IsAlive);
            // 40 and 60 make the 100 that level 1 needs.
            GameFixture.WaitFor(() => Hero.Level == 2);
            Assert.Equal(100, Hero.Stats.Exp);
            // A stat, a vitality and a spell point more.
            Assert.Equal((6, 5, 6), (Hero.Stats.StatPoints, Hero.Stats.VitalityPoints, Hero.Stats.SpellPoints));
            // The first level-up earns its achievement.
            Find(DbManager.FindAchievement(1).name);
            Press("OK");
            TakePile(slime.Position);
            TakePile(bat.Position);
        }

        [Fact]
        public void SlainMonsterLeavesAPileWhoseItemsGoIntoTheInventoryUntilItIsEmpty()
        {
            EnterField();
            var slime = Monsters("Slime").First();
            Fell(slime);
            int money = Hero.Inventory.CountItem(32001), potions = Hero.Inventory.CountItem(18001);

            // First the money alone: the pile stays with the potion.
            OpenPile(slime.Position);
            // A first tap on the potion describes it, a second leaves it out.
            var potion = Shown(c => c is ItemButton { Tag: Item { Id: 18001 } });
            _game.Tap(potion);
            _game.Tap(potion);
            Press("Take");
            GameFixture.WaitFor(() => Hero.Inventory.CountItem(32001) == money + 5);
            var pile = GameFixture.WaitFor(() => Piles().SingleOrDefault(p => p.Position == slime.Position && p.Items.Length == 1));
            Assert.Equal(18001, pile.Items[0].Data.itemId);

            OpenPile(slime.Position);
            Press("Take");
            GameFixture.WaitFor(() => Hero.Inventory.CountItem(18001) == potions + 1);
            GameFixture.WaitFor(() => !Piles().Any(p => p.Position == slime.Position));
        }

        [Fact]
        public void PileTakenAfterItsMonsterIsBackGoesIntoTheInventory()
        {
            EnterField();
            var slime = Monsters("Slime").First();
            Fell(slime);
            int money = Hero.Inventory.CountItem(32001);

            // Taken at a person's pace: the slime is back (5 s after it fell) before Take.
            OpenPile(slime.Position);
            GameFixture.WaitFor(() => Monsters("Slime").FirstOrDefault(m => m.Position == slime.Position && m != slime));
            Press("Take");
            GameFixture.WaitFor(() => Hero.Inventory.CountItem(32001) == money + 5);
        }

        [Fact]
        public void SpellsFromQuickSlotsStrikeTheTargetOrASpotAndAreRefusedWithoutATarget()
        {
            EnterField();
            var bash = Hero.Abilities.Get(12005);
            var fireball = Hero.Abilities.Get(12001);
            Bind(0, bash);
            Bind(1, fireball);

            // No target: refused, and the slot is free again.
            Cast(0);
            GameFixture.WaitFor(() => _game.Game.GameControls.HudText == DbManager.FindMessage("SpellFailOutOfCombat"));
            Assert.False(bash.Active);

            var slime = Monsters("Slime").First();
            TapTile(slime.Position);
            GameFixture.WaitFor(() => slime.Stats.Hp == 10);
            Cast(0);
            GameFixture.WaitFor(() => !slime.IsAlive);
            Assert.True(bash.Cooldown > 0);
            TakePile(slime.Position);

            var other = GameFixture.WaitFor(() => Monsters("Slime").FirstOrDefault());
            GameFixture.WaitFor(() => fireball.Cooldown <= 0);
            Cast(1);
            GameFixture.WaitFor(() => fireball.Active);
            TapTile(other.Position);
            GameFixture.WaitFor(() => other.Stats.Hp == 10 && !fireball.Active);
        }

        [Fact]
        public void FallenHeroGetsUpWhereItFellOnceItsTimeIsOverOrInTown()
        {
            EnterField();
            FallToTheWolf();
            var died = (PlayerDiedDialog)_game.Gui.ActiveScreen;
            Assert.Contains("Wolf", died.FindControl<Label>("MainLabel").Text);
            // Struggles (one a second counts) shorten the wait, then the same button revives.
            GameFixture.WaitFor(() =>
            {
                if (Hero.IsAlive)
                    return true;
                _game.Tap(died.FindControl<Button>("btnRevive"));
                Thread.Sleep(1000);
                return false;
            }, 20);
            GameFixture.WaitFor(() => Hero.IsAlive && _game.Gui.ActiveScreen is MainScreen);
            Assert.Equal(14, Hero.MapId);

            FallToTheWolf();
            Press("ToTown");
            GameFixture.WaitFor(() => Hero.MapId == 13 && Hero.IsAlive);
            Assert.Equal(Hero.Stats.MaxHp, Hero.Stats.Hp);
        }

        [Fact]
        public void RevivePotionFromABatBringsTheFallenHeroBack()
        {
            EnterField();
            var bat = GameFixture.WaitFor(() => Monsters("Bat").FirstOrDefault());
            Fell(bat);
            OpenPile(bat.Position);
            Press("Take");
            GameFixture.WaitFor(() => Hero.Inventory.HasItem(18004));

            FallToTheWolf();
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("revive-potion")));
            GameFixture.WaitFor(() => Hero.IsAlive && !Hero.Inventory.HasItem(18004));
            Assert.Equal(14, Hero.MapId);
        }

        [Fact]
        public void StrugglesReportedBringTheTimeLeftNearer()
        {
            using var second = new SecondClient(GameConfig.LoginPort);
            var dead = FallToTheWolf(second);
            dead.GetString(12);
            dead.GetByte();
            byte seconds = dead.GetByte();

            second.Channel.Send(Op.CP_REVIVE_TIME, p => p.PutByte(5));
            Assert.InRange(second.Channel.Expect(Op.SP_REVIVE_TIME).GetByte(), seconds - 6, seconds - 4);
            second.Channel.Send(Op.CP_REVIVE_TIME, p => p.PutByte(seconds));
            Assert.Equal(0, second.Channel.Expect(Op.SP_REVIVE_TIME).GetByte());
        }

        [Fact]
        public void AnotherHeroRevivesTheFallenOne()
        {
            EnterField();
            using var second = new SecondClient(GameConfig.LoginPort);
            second.Warp(14);
            FallToTheWolf();

            second.Channel.Send(Op.CP_GET_REVIVETIME, p => p.PutInt(Hero.Handle));
            var time = second.Channel.Expect(Op.SP_RETURN_REVIVETIME);
            Assert.Equal(Hero.Handle, time.GetInt());
            Assert.True(time.GetByte() > 0);
            second.Channel.Send(Op.CP_PC_HEAL, p => p.PutInt(Hero.Handle));
            GameFixture.WaitFor(() => Hero.IsAlive && _game.Gui.Screens.GetScreen("PlayerDiedDialog") == null);
            Assert.Equal(14, Hero.MapId);
        }

        [Fact]
        public void ReviveButtonShowsAboveTheFallenHeroAndHeldItStandsItUp()
        {
            EnterField();
            using var second = new SecondClient(GameConfig.LoginPort);
            FallToTheWolf(second);
            var other = (Player)GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name));
            GameFixture.WaitFor(() => !other.IsAlive);

            // A tap on the fallen hero; the button shows on the tile above it, not in the hero's colour.
            TapTile(other.Position);
            var button = OnWindow(other.Position - new Vector2(0, GameConfig.PixelSize));
            GameFixture.WaitFor(() => Pixel(button) == Colour("revive"));
            Assert.NotEqual(Pixel(OnWindow(other.Position)), Colour("revive"));

            // Held until the other hero stands.
            _game.OnGameThread(() => Touch(button, TouchLocationState.Pressed));
            second.Channel.Expect(Op.SP_REVIVE_OK);
            _game.OnGameThread(() => Touch(button, TouchLocationState.Released));
            GameFixture.WaitFor(() => other.IsAlive);
        }

        [Fact]
        public void PvpButtonShowsAboveATargetedHeroAndItsTapStrikesIt()
        {
            EnterField();
            using var second = new SecondClient(GameConfig.LoginPort);
            second.Warp(14);
            var other = (Player)GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name));

            // A tap on the other hero; the button shows on the tile above it, not in the hero's colour.
            TapTile(other.Position);
            var above = other.Position - new Vector2(0, GameConfig.PixelSize);
            GameFixture.WaitFor(() => Pixel(OnWindow(above)) == Colour("pvp"));
            Assert.NotEqual(Pixel(OnWindow(other.Position)), Colour("pvp"));

            // Its tap strikes the other hero.
            TapTile(above);
            var hit = second.Channel.Expect(Op.SP_ATTACK_HIT);
            Assert.Equal((Hero.Handle, other.Handle), (hit.GetInt(), hit.GetInt()));
        }

        [Fact]
        public void CardOfAHeroThatStruckShowsItsPvpPoints()
        {
            EnterField();
            using var second = new SecondClient(GameConfig.LoginPort);
            second.Warp(14);
            // The second hero strikes the first from beside it.
            var other = StepBeside(second);
            second.Channel.Send(Op.CP_ATTACK, p =>
            {
                p.PutInt(Hero.Handle);
                p.PutByte((byte)EntityType.Player);
            });
            second.Channel.Expect(Op.SP_PK_POINTS);

            // Its card, from the target button.
            TapTile(other.Position);
            GameFixture.WaitFor(() => Hero.Target == other);
            _game.Tap(Shown(c => c is Button && c.Position == new Point(GameConfig.GuiWidth - 120, 10)));
            Find("Behavior: 1");
        }

        [Fact]
        public void HeroesFightEachOtherOnThePvpMapOnly()
        {
            CreateAccount();
            CreateHero();
            using var second = new SecondClient(GameConfig.LoginPort);
            var other = (Player)GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name));
            int handle = Hero.Handle;
            // In town a blow does nothing.
            second.Channel.Send(Op.CP_ATTACK, p =>
            {
                p.PutInt(handle);
                p.PutByte((byte)EntityType.Player);
            });

            WalkToField();
            second.Warp(14);
            other = StepBeside(second);
            Assert.Equal(Hero.Stats.MaxHp, Hero.Stats.Hp);

            // A double tap strikes it once (the first tap takes it as target): PvP points follow.
            TapTile(other.Position);
            GameFixture.WaitFor(() => Hero.Target == other);
            TapTile(other.Position);
            GameFixture.WaitFor(() => Hero.Settings.PkPoints > 0);
            var hit = second.Channel.Expect(Op.SP_ATTACK_HIT);
            Assert.Equal((handle, other.Handle), (hit.GetInt(), hit.GetInt()));

            // Its blows fell the first hero.
            while (Hero.IsAlive)
            {
                second.Channel.Send(Op.CP_ATTACK, p =>
                {
                    p.PutInt(handle);
                    p.PutByte((byte)EntityType.Player);
                });
                second.Channel.Expect(Op.SP_ATTACK_HIT);
                Thread.Sleep(100);
            }
            var died = (PlayerDiedDialog)GameFixture.WaitFor(() => _game.Gui.ActiveScreen as PlayerDiedDialog);
            Assert.Contains(second.Name, died.FindControl<Label>("MainLabel").Text);
        }

        [Fact]
        public void BossLobbyShowsItsInfoAndItsFightEndsWonWithItsLoot()
        {
            EnterField();
            var boss = OpenLobby();
            Press("BossInfo");
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as BossInfoDialog);
            Find(DbManager.FindMessage("Experience") + 200);
            Press("OK");
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as BossDialog);
            Press("Battle");
            Press("Close");
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen is MainScreen);

            int money = Hero.Inventory.CountItem(32001);
            Fell(boss);
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as EndBossFightDialog);
            Assert.Equal(money + 50, Hero.Inventory.CountItem(32001));
            Press("OK");
        }

        [Fact]
        public void FighterWhoWalksAwayFromTheBossEscapes()
        {
            EnterField();
            OpenLobby();
            Press("Battle");
            Press("Close");
            Walk(new Vector2(0, -1), () => Hero.EscapeTime > 0);
        }

        Fenmevan.Entities.EntityRenderer Renderer => _game.Game.Services.GetService<Fenmevan.Entities.EntityRenderer>();

        /// <summary>
        /// A new hero, walked to the Field.
        /// </summary>
        void EnterField()
        {
            CreateAccount();
            CreateHero();
            WalkToField();
        }

        /// <summary>
        /// A tap on the boss opens its lobby.
        /// </summary>
        Monster OpenLobby()
        {
            var boss = GameFixture.WaitFor(() => Monsters("Ogre").FirstOrDefault());
            TapTile(boss.Position);
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as BossDialog);
            return boss;
        }

        /// <summary>
        /// Blows on the monster, one at a time, until it falls.
        /// </summary>
        void Fell(Monster monster)
        {
            while (monster.IsAlive)
                Blow(monster);
        }

        /// <summary>
        /// Blows on the wolf until it fells the hero and the death dialog shows.
        /// </summary>
        void FallToTheWolf()
        {
            var wolf = GameFixture.WaitFor(() => Monsters("Wolf").FirstOrDefault());
            while (Hero.IsAlive)
                Blow(wolf);
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as PlayerDiedDialog);
        }

        /// <summary>
        /// The second hero, in the Field, steps west of the way in, beside the first; returns it as shown.
        /// </summary>
        Player StepBeside(SecondClient second)
        {
            second.Channel.Send(Op.CP_MOVE_PC, p =>
            {
                p.PutByte(10);
                p.PutByte(15);
                p.PutByte((byte)Direction.West);
            });
            var other = (Player)GameFixture.WaitFor(() => Renderer.GetCharacter(second.Name));
            GameFixture.WaitFor(() => other.Position == new Vector2(9, 15) * GameConfig.PixelSize && !other.IsMoving);
            return other;
        }

        /// <summary>
        /// The second hero goes to the Field and strikes its wolf until it falls; returns its SP_PC_DEAD.
        /// </summary>
        static Packet FallToTheWolf(SecondClient second)
        {
            second.Warp(14);
            // The Field's wolf, at (11, 13), is found among the monsters shown (the town's come first, and a
            // wolf may have been spawned there).
            int handle = 0;
            while (handle == 0)
            {
                var wolf = second.Channel.Expect(Op.SP_ENTER_MONSTER);
                short kind = wolf.GetShort();
                int each = wolf.GetInt();
                wolf.GetString(12);
                wolf.GetBin(2);
                if (kind == 3 && (wolf.GetByte(), wolf.GetByte()) == (11, 13))
                    handle = each;
            }
            // From (10, 15), one step north brings the wolf at (11, 13) into reach.
            for (int i = 0; i < 3 && !second.Channel.Has(Op.SP_PC_DEAD); i++)
                second.Channel.Send(Op.CP_ATTACK, p =>
                {
                    p.PutInt(handle);
                    p.PutByte((byte)EntityType.Monster);
                });
            return second.Channel.Expect(Op.SP_PC_DEAD);
        }

        /// <summary>
        /// One tap on the monster, and its whole answer: a miss, or the hit and, while it stands, its
        /// blow back.
        /// </summary>
        void Blow(Monster monster)
        {
            int hp = monster.Stats.Hp, heroHp = Hero.Stats.Hp;
            var texts = monster.Entity.Get<RisingTextComponent>().GetTexts();
            TapTile(monster.Position);
            GameFixture.WaitFor(() => monster.Entity.Get<RisingTextComponent>().GetTexts().Any(t => t.Text == "Miss!" && !texts.Contains(t))
                || (monster.Stats.Hp != hp && (!monster.IsAlive || Hero.Stats.Hp != heroHp)));
        }

        /// <summary>
        /// Taps the pile on that tile once it shows, and waits for its dialog.
        /// </summary>
        void OpenPile(Vector2 at)
        {
            GameFixture.WaitFor(() => Piles().Any(p => p.Position == at));
            TapTile(at);
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as LootDialog);
        }

        /// <summary>
        /// Takes the whole pile on that tile, so that a tap there reaches the monster back on it in the
        /// tests after.
        /// </summary>
        void TakePile(Vector2 at)
        {
            OpenPile(at);
            Press("Take");
            GameFixture.WaitFor(() => !Piles().Any(p => p.Position == at));
        }

        IEnumerable<Loot> Piles()
        {
            return Renderer.World.EntityManager.Entities.Select(e => e.Tag).OfType<Loot>().Where(l => !l.CanDestroy).ToList();
        }

        /// <summary>
        /// Puts the ability on a quick slot as a player does: the empty slot opens the quick-slot dialog,
        /// the dialog's slot is chosen, its list shows the spells, the spell is tapped, OK.
        /// </summary>
        void Bind(int slot, Ability ability)
        {
            _game.Tap(Shown(c => c.Name == "QuickSlot" + slot));
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen as QuickSlotDialog);
            _game.Tap(Shown(c => c.Name == "QuickSlot" + slot));
            var list = Box<ComboBox>("CbSortable");
            _game.OnGameThread(() => list.SelectedIndex = 2);
            _game.Tap(Shown(c => c is Image { Tag: Ability a } && a == ability));
            Press("OK");
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen is MainScreen);
        }

        void Cast(int slot)
        {
            _game.Tap(Shown(c => c.Name == "QuickSlot" + slot));
        }
    }
}
