/*
 * Plays the hero's stats, spells, quick slots, PvP setting, looks and quest line through the hero
 * menu and the chat against the test server. After a change, each test signs out and in again with
 * LogOutAndIn and checks that the server gave the same values back. The numbers follow from a new
 * hero: strength 1, 50 HP, and 5 stat, vitality and spell points. Player is re-read on every use,
 * because signing in again replaces Account.Instance.Player.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The hero's stats, spells, settings, looks and quest line against the stand-in, each played
    /// from the hero menu or the chat and found again after a new sign-in.
    /// </summary>
    public class HeroTests : ServerTestBase
    {
        public HeroTests(GameFixture game) : base(game)
        {
        }

        static Player Player => Account.Instance.Player;

        /// <summary>
        /// On the stats dialog: one more point on the stat's slider.
        /// </summary>
        void Plus(string stat)
        {
            // A stat's "+" button is found by its parent's name, so several stats' "+" buttons are
            // not mixed up.
            _game.Tap(Shown(c => c is Button b && b.Text == "+" && c.Parent?.Name == stat));
        }

        [Fact]
        public void SpentStatPointsAreKeptAndResetGivesThemBack()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Stats");
            Press("DistributePoints");
            Plus("Strength");
            Plus("Strength");
            Plus("Hp");
            Press("Confirm");
            // Two taps on strength: 1 + 2 = 3, shown after the label.
            Find(DbManager.FindMessage("Strength") + "3");
            // One HP tap adds 5 to max HP, 50 to 55, and takes a vitality point, 5 to 4. Two
            // strength taps take 5 to 3 stat points.
            GameFixture.WaitFor(() => Player.Stats.MaxHp == 55 && Player.Stats.StatPoints == 3 && Player.Stats.VitalityPoints == 4);
            PointsLeft(true, 4);
            Press("Back");
            Press("Back");

            LogOutAndIn();
            Assert.Equal((3, 55, 3, 4), (Player.Stats.Strength, Player.Stats.MaxHp, Player.Stats.StatPoints, Player.Stats.VitalityPoints));
            HeroMenu("Stats");
            Press("Reset");
            Press("Yes");
            // Reset puts everything back to the new hero's values: strength 1, 50 HP, 5 and 5
            // points.
            GameFixture.WaitFor(() => Player.Stats.Strength == 1 && Player.Stats.MaxHp == 50 && Player.Stats.StatPoints == 5 && Player.Stats.VitalityPoints == 5);
        }

        [Fact]
        public void StatsResetAsksOfNoSpells()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Stats");
            Press("DistributePoints");
            Plus("Strength");
            Press("Confirm");
            GameFixture.WaitFor(() => Player.Stats.Strength == 2);
            PointsLeft(false, 4);
            Press("Reset");
            // Only stat points were spent, so the reset's question says nothing of spells.
            Assert.DoesNotContain("spell", Box<Label>("Label").Text, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void NoPointLeftLeavesNothingToSpend()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Stats");
            Press("DistributePoints");
            // Five dexterity and five MP taps use up all 5 stat and 5 vitality points.
            for (int i = 0; i < 5; i++)
            {
                Plus("Dexterity");
                Plus("Mp");
            }
            Press("Confirm");
            GameFixture.WaitFor(() => Player.Stats.StatPoints == 0 && Player.Stats.VitalityPoints == 0);
            PointsLeft(true, 0);
            // Dexterity 1 + 5 = 6.
            Find(DbManager.FindMessage("Dexterity") + "6");
            Assert.DoesNotContain(Controls(_game.Gui.ActiveScreen.Content), c => c is Button b && b.Text == DbManager.FindMessage("DistributePoints"));

            // The stand-in refuses a point that is not there; what comes next is still answered.
            CharacterSend.CP_INC_STAT(StatIndex.Dexterity, 1);
            CharacterSend.CP_LEVEL_SPELL(12001);
            GameFixture.WaitFor(() => Player.Abilities.Get(12001).Level == 2);
            Assert.Equal((6, 0), (Player.Stats.Dexterity, Player.Stats.StatPoints));
        }

        [Fact]
        public void SpellLevelIsShownKeptAndResetGivesThePointsBack()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Spells");
            _game.Tap(Find("Fireball"));
            Press("LevelUp");
            Press("Yes");
            // The screen leaves its wait with the points left.
            Find(DbManager.FindMessage("AvailablePoints") + "4");
            Assert.Equal(2, Player.Abilities.Get(12001).Level);
            Press("Back");
            Press("Back");

            LogOutAndIn();
            Assert.Equal((2, 4), (Player.Abilities.Get(12001).Level, Player.Stats.SpellPoints));
            HeroMenu("Spells");
            Press("Reset");
            Press("Yes");
            // Reset brings the spell back to level 1 and the points to 5. The null-conditional
            // allows for the spell missing while the reset is under way.
            GameFixture.WaitFor(() => Player.Abilities.Get(12001)?.Level == 1 && Player.Stats.SpellPoints == 5);
        }

        [Fact]
        public void QuickSlotsAndPvpModeComeBackAtTheNextSignIn()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("QuickSlots");
            _game.Tap(Box<Button>("QuickSlot0"));
            _game.Tap(Shown(c => c is ItemButton { Tag: Item item } && item.Id == 18001));
            Press("OK");
            Press("Settings");
            _game.Tap(Find("PvP"));
            // The PvP list's second line is Duel.
            Choose(Box<ComboBox>("ComboBox"), 1);
            Press("OK");
            Press("Back");
            Press("Back");

            LogOutAndIn();
            // The first quick slot holds item 18001 again after the new sign-in.
            Assert.Equal((short?)18001, (_game.Game.GameControls.QuickItems[0] as Item)?.Id);
            HeroMenu("Settings");
            // The setting reads back as PvPOpt2, the second line picked before.
            Shown(c => c is Button2 b && b.Text == "PvP" && b.SubText == DbManager.FindMessage("PvPOpt2"));
        }

        [Fact]
        public void NewLooksReachTheMapAndTheHeroList()
        {
            CreateAccount();
            CreateHero();
            // Made after the hero exists, so the other client is in the world to hear the change.
            using var other = new SecondClient(GameConfig.LoginPort);
            var looks = (HeroAppearance)Player.Appearance;
            HeroMenu("Appearance");
            Press("Hair");
            // A hair other than the one worn.
            var choice = Shown(c => c is Button { Tag: SkinTypes s } && s.Location != looks.HeroPart[(int)s.Part]);
            var skin = (SkinTypes)choice.Tag;
            _game.Tap(choice);
            Press("OK");

            GameFixture.WaitFor(() => ((HeroAppearance)Player.Appearance).HeroPart[(int)skin.Part] == skin.Location);
            var changed = other.Channel.Expect(Op.SP_PLAYER_APPEARANCE_CHANGED);
            Assert.Equal(Player.Handle, changed.GetInt());
            // The notice's looks are six shorts, the first five each followed by a byte that is
            // skipped.
            var parts = new short[6];
            for (int i = 0; i < 6; i++)
            {
                parts[i] = changed.GetShort();
                if (i < 5)
                    changed.GetByte();
            }
            Assert.Equal(skin.Location, parts[(int)skin.Part]);
            Press("Back");

            LogOutAndIn();
            // The hero list at sign-in holds this one hero, with the new hair kept.
            Assert.Equal(skin.Location, ((HeroAppearance)Assert.Single(Account.Instance.GetCharacters()).Appearance).HeroPart[(int)skin.Part]);
        }

        [Fact]
        public void QuestLineIsTakenOnceAndKnownAtTheNextSignIn()
        {
            CreateAccount();
            CreateHero();
            // The chat opens from the button drawn with the atlas's chat icon.
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("chat-icon")));
            Enter(Box("Message"), "/quest");
            Press("OK");
            // Asked again in the same session, the client asks the stand-in, which has it already.
            Enter(Box("Message"), "/quest");
            Press("OK");
            // The second /quest gets QuestAlreadyAssigned, because the line was taken the first
            // time.
            Find(DbManager.FindMessage("QuestAlreadyAssigned"));
            Press("OK");
            Press("Close");

            LogOutAndIn();
            // The quest line is known at once after signing in again.
            Assert.Equal(QuestEnum.Hero, Player.QuestLine);
            _game.Tap(Shown(c => c is Button b && b.Image == GameConfig.Atlas.GetRegion("chat-icon")));
            Enter(Box("Message"), "/quest");
            // Asked after a new sign-in, the client answers from the quest line it already knows.
            Find(DbManager.FindMessage("AlreadyHasQuest"));
            Press("OK");
        }
    }
}
