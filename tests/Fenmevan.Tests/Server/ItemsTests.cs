using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The inventory against the stand-in: the starting kit, equip and unequip, potions, destroying,
    /// and the items that reset points, each played from the hero menu and found again after a new
    /// sign-in.
    /// </summary>
    public class ItemsTests : ServerTestBase
    {
        public ItemsTests(GameFixture game) : base(game)
        {
        }

        Inventory Inventory => Account.Instance.Player.Inventory;

        /// <summary>
        /// The bag's button for the item, on the inventory screen.
        /// </summary>
        ItemButton Bag(short itemId)
        {
            return (ItemButton)Shown(c => c is ItemButton { Tag: Item item } && item.Id == itemId && c.Parent?.Name == "InventoryPanel");
        }

        /// <summary>
        /// Back from the inventory to the hero menu, and from there to the world.
        /// </summary>
        void BackToWorld()
        {
            Press("Back");
            Press("Back");
        }

        [Fact]
        public void NewHeroCarriesItsStartingKit()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Inventory");

            foreach (var (itemId, amount) in new (short, int)[] { (2002, 1), (4002, 1), (18001, 5), (18015, 5), (18013, 1), (18023, 1), (18024, 1) })
                Assert.Equal(amount, ((Item)Bag(itemId).Tag).Amount);
            Assert.Equal("100", Box<Label>("TotalAurum").Text);
            var stats = Account.Instance.Player.Stats;
            Assert.Equal((5, 5, 5), (stats.StatPoints, stats.VitalityPoints, stats.SpellPoints));
        }

        [Fact]
        public void WornItemsAreStillWornAfterSigningInAgain()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Inventory");

            foreach (short itemId in new short[] { 2002, 4002 })
            {
                _game.Tap(Bag(itemId));
                Press("Equip");
                Shown(c => c is ItemButton { Tag: Item item } && item.Id == itemId && c.Parent?.Name != "InventoryPanel");
            }
            _game.Tap(Box<ToggleButton>("Armor"));
            Press("Unequip");
            Bag(4002);
            BackToWorld();

            LogOutAndIn();
            Assert.Equal(2002, Inventory.GetItem(EquipSlot.Weapon).Id);
            Assert.IsType<Inventory.DummyEquipItem>(Inventory.GetItem(EquipSlot.Armor));
            Assert.NotNull(Inventory.GetItemById(4002));
        }

        [Fact]
        public void PotionIsDrunkOnlyBelowFullHp()
        {
            CreateAccount();
            CreateHero();
            var stats = Account.Instance.Player.Stats;
            // At full HP the client keeps the potion to itself.
            HeroMenu("Inventory");
            _game.Tap(Bag(18001));
            Press("Use");
            BackToWorld();
            // A vitality point on HP raises the maximum, not the HP.
            HeroMenu("Stats");
            Press("DistributePoints");
            _game.Tap(Shown(c => c is Button b && b.Text == "+" && c.Parent?.Name == "Hp"));
            Press("Confirm");
            GameFixture.WaitFor(() => stats.MaxHp == 55);
            PointsLeft(true, 4);
            Press("Back");
            Press("Inventory");
            _game.Tap(Bag(18001));
            Press("Use");

            GameFixture.WaitFor(() => stats.Hp == 55 && Inventory.GetItemById(18001).Amount == 4);
            BackToWorld();
            LogOutAndIn();
            stats = Account.Instance.Player.Stats;
            Assert.Equal((55, 55, 4), (stats.Hp, stats.MaxHp, Inventory.GetItemById(18001).Amount));
        }

        [Fact]
        public void DestroyTakesTheChosenAmountAndNeverMoreThanTheStack()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Inventory");
            _game.Tap(Bag(18015));
            Press("Destroy");
            // The dialog offers the whole stack of 5; three steps down leave 2 to destroy.
            for (int i = 0; i < 3; i++)
                _game.Tap(Shown(c => c is Button b && b.Text == "-"));
            Press("Destroy");
            GameFixture.WaitFor(() => Inventory.GetItemById(18015).Amount == 3);

            // More than the stack holds is refused; the next request still counts.
            var potion = Inventory.GetItemById(18015);
            CharacterSend.CP_DESTROY_ITEM(potion, 4);
            CharacterSend.CP_DESTROY_ITEM(potion, 1);
            GameFixture.WaitFor(() => Inventory.GetItemById(18015)?.Amount == 2);
            BackToWorld();
            LogOutAndIn();
            Assert.Equal(2, Inventory.GetItemById(18015).Amount);
        }

        [Fact]
        public void ResetItemsGiveTheirPointsBackAndAreUsedUp()
        {
            CreateAccount();
            CreateHero();
            var player = Account.Instance.Player;
            HeroMenu("Stats");
            Press("DistributePoints");
            _game.Tap(Shown(c => c is Button b && b.Text == "+" && c.Parent?.Name == "Strength"));
            Press("Confirm");
            GameFixture.WaitFor(() => player.Stats.Strength == 2 && player.Stats.StatPoints == 4);
            PointsLeft(false, 4);
            Press("Back");
            Press("Spells");
            _game.Tap(Find("Shield bash"));
            Press("LevelUp");
            Press("Yes");
            GameFixture.WaitFor(() => player.Abilities.Get(12005).Level == 2 && player.Stats.SpellPoints == 4);
            // The screen, rebuilt by the answer, shows the points left.
            Find(DbManager.FindMessage("AvailablePoints") + "4");
            Press("Back");
            Press("Inventory");

            // The single-stat reset asks which stat.
            _game.Tap(Bag(18023));
            Press("Use");
            _game.Tap(Find("Str"));
            Press("OK");
            GameFixture.WaitFor(() => player.Stats.Strength == 1 && player.Stats.StatPoints == 5 && !Inventory.HasItem(18023));
            // The single-spell reset takes the last spell, the one it names.
            _game.Tap(Bag(18024));
            Press("Use");
            Press("Yes");
            GameFixture.WaitFor(() => player.Abilities.Get(12005).Level == 1 && player.Stats.SpellPoints == 5 && !Inventory.HasItem(18024));
        }
    }
}
