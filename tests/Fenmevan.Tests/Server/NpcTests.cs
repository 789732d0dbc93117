/*
 * Taps the town's Guide and follows its options against the test server. The options lead to its
 * talk, the shop, the bank, the skin shop, the rune dialogs, the spell books, the PvP rules and
 * its quest. Talk finds the Guide through the EntityRenderer service, taps its tile and then taps
 * each option's text in turn. Stack and Dialogue find an item's button or a line of talk on the
 * dialog shown. A new hero starts with 100 aurum, 5 of potion 18001, sword 2002 and one rune
 * 22001, and the money and counts checked follow from that.
 */
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The town's guide against the stand-in: its talk, and each job its options lead to (the shop, the
    /// bank, the skin shop, the rune dialogs, the spell books, the PvP rules and its quest), each played
    /// from a tap on the guide.
    /// </summary>
    public class NpcTests : ServerTestBase
    {
        public NpcTests(GameFixture game) : base(game)
        {
        }

        Player Player => Account.Instance.Player;

        Inventory Inventory => Player.Inventory;

        /// <summary>
        /// A tap on the guide, who stands near a new hero; then its options with these texts, one after
        /// the other.
        /// </summary>
        void Talk(params string[] options)
        {
            // WaitFor returns the Guide once it is in the renderer, so the tap does not come
            // before the map is loaded.
            TapTile(GameFixture.WaitFor(() => _game.Game.Services.GetService<EntityRenderer>().GetCharacter("Guide")).Position);
            foreach (var option in options)
                _game.Tap(Find(option));
        }

        /// <summary>
        /// The item's button in the dialog shown.
        /// </summary>
        Control Stack(short itemId)
        {
            // Matched by the item's id in the button's tag, not by its text.
            return Shown(c => c is ItemButton { Tag: Item item } && item.Id == itemId);
        }

        void Dialogue(string text)
        {
            // Only the label named DialogText, so option buttons with the same words do not match.
            Shown(c => c is Label { Name: "DialogText" } l && l.Text == text);
        }

        [Fact]
        public void GuideGreetsAndItsDialoguesLeadOnAndBack()
        {
            CreateAccount();
            CreateHero();
            Talk();
            Dialogue($"Welcome to town, {_hero}. How can I help you?");
            _game.Tap(Find("Bank"));
            Dialogue("Your bank is safe with me.");
            _game.Tap(Find("Back"));
            _game.Tap(Find("Goodbye"));
            // Goodbye closes the dialogue screen entirely.
            GameFixture.WaitFor(() => _game.Screen("CharacterDialogue") == null);
        }

        [Fact]
        public void PotionsAreBoughtForTheirPrice()
        {
            CreateAccount();
            CreateHero();
            Talk("Trade", "Buy");
            _game.Tap(Shown(c => c is ToggleButton { Tag: Item item } && item.Id == 18001));
            _game.Tap(Box<Button>("btnBuy"));
            _game.Tap(Find("+"));
            Press("OK");
            // Two potions at 10 each: "2 Small HP potion" for "20 aurum".
            Find(DbManager.FindMessage("ConfirmPurchase").Replace("[x]", "2 Small HP potion").Replace("[y]", "20 aurum"));
            Press("OK");
            // 5 + 2 = 7 potions and 100 - 20 = 80 aurum.
            GameFixture.WaitFor(() => Inventory.GetItemById(18001).Amount == 7 && Inventory.GetMoney() == 80);
        }

        [Fact]
        public void ShopRefusesWhatTheMoneyOrTheBagCannotTake()
        {
            CreateAccount();
            CreateHero();
            Talk("Trade", "Buy");
            _game.Tap(Shown(c => c is ToggleButton { Tag: Item item } && item.Id == 22001));
            _game.Tap(Box<Button>("btnBuy"));
            // Five taps raise the rune count to six, more than the 100 aurum covers.
            for (int i = 0; i < 5; i++)
                _game.Tap(Find("+"));
            Press("OK");
            // The first OK takes the count, the second the price.
            Press("OK");
            Find(DbManager.FindMessage("NotEnoughMoney"));
            Press("OK");

            // More swords than the bag holds, though no dialog asks for more than one.
            var buy = new Packet(Op.CP_BUY_ITEM);
            buy.PutInt(2002);
            buy.PutShort(45);
            buy.PutShort(0);
            FenmevanClient.Channel.SendPacket(buy);
            Find(DbManager.FindMessage("InvFull"));
            // After the refusal, nothing changed: 100 aurum, one rune and a single 2002 stack.
            Assert.Equal((100, 1, 1), (Inventory.GetMoney(), Inventory.GetItemById(22001).Amount, Inventory.GetItems(i => i.Id == 2002).Count));
        }

        [Fact]
        public void SwordAndPotionsAreSoldForTheirSellPrice()
        {
            CreateAccount();
            CreateHero();
            Talk("Trade", "Sell");
            _game.Tap(Stack(2002));
            _game.Tap(Stack(18001));
            Press("OK");
            _game.Tap(Box<Button>("btnSell"));
            // The sword and the 5 potions sell for 50 together.
            Find(DbManager.FindMessage("ConfirmSale") + "50 aurum?");
            Press("OK");
            // 100 + 50 = 150, and both stacks are gone.
            GameFixture.WaitFor(() => Inventory.GetMoney() == 150);
            Assert.Null(Inventory.GetItemById(2002));
            Assert.Null(Inventory.GetItemById(18001));
        }

        [Fact]
        public void PotionsAreBankedAndTakenBackLeavingTheBankEmpty()
        {
            CreateAccount();
            CreateHero();
            Talk("Bank", "Deposit");
            _game.Tap(Stack(18001));
            _game.Tap(Box<Button>("btnDeposit"));
            Press("OK");
            GameFixture.WaitFor(() => Inventory.GetItemById(18001) == null);
            Press("Close");

            Talk("Bank", "Withdraw");
            _game.Tap(Stack(18001));
            // Withdraw uses the button named btnDeposit too.
            _game.Tap(Box<Button>("btnDeposit"));
            Press("OK");
            GameFixture.WaitFor(() => Inventory.GetItemById(18001)?.Amount == 5);
            Press("Close");

            // The emptied bank stack is gone.
            Talk("Bank", "Withdraw");
            // Waits for the withdraw dialog to be up before checking that no item is in it.
            Box<Button>("btnDeposit");
            Assert.DoesNotContain(Controls(_game.Gui.ActiveScreen.Content), c => c is ItemButton);
        }

        [Fact]
        public void SkinIsRefusedForWantOfNummus()
        {
            CreateAccount();
            CreateHero();
            // A copy, so the later check compares against the looks from before, not against the
            // live array.
            var looks = (short[])((HeroAppearance)Player.Appearance).HeroPart.Clone();
            Talk("Trade", "Skins");
            _game.Tap(Box<ToggleButton>("Hair"));
            _game.Tap(Shown(c => c is Button { Tag: SkinTypes skin } && !skin.Purchased));
            Press("OK");
            Find(DbManager.FindMessage("NotEnoughMoney"));
            Press("OK");

            // Asked for all the same, the stand-in refuses it too.
            var priced = (HeroAppearance)((HeroAppearance)Player.Appearance).Clone();
            // A part index set to a value the hero does not have, sent without going through the
            // shop.
            priced.HeroPart[1] = 10;
            Send.CP_CHANGE_APPEARANCE(priced);
            Find(DbManager.FindMessage("NotEnoughMoney"));
            // The refused change leaves every part as it was.
            Assert.Equal(looks, ((HeroAppearance)Player.Appearance).HeroPart);
        }

        [Fact]
        public void RuneIsEmbeddedAndRemovedForItsFee()
        {
            CreateAccount();
            CreateHero();
            Talk("Runes", "Embed");
            _game.Tap(Stack(2002));
            _game.Tap(Stack(22001));
            _game.Tap(Box<Button>("OKbtn"));
            Press("Yes");
            Find(DbManager.FindMessage("RuneEmbeddedSuccess"));
            Press("OK");
            // The rune leaves the bag when set in the sword.
            Assert.Null(Inventory.GetItemById(22001));

            Talk("Runes", "Remove");
            _game.Tap(Stack(2002));
            _game.Tap(Stack(22001));
            _game.Tap(Box<Button>("OKbtn"));
            Press("Yes");
            Find(DbManager.FindMessage("RuneUnequipSuccess"));
            // Embedding and removing together cost 20: 100 - 20 = 80, and the rune is back in the
            // bag.
            Assert.Equal((80, 1), (Inventory.GetMoney(), Inventory.GetItemById(22001).Amount));
            Assert.Empty(Inventory.GetItemById(2002).AttachedRunes);
        }

        [Fact]
        public void RuneIsUpgradedAndAnotherEngraved()
        {
            CreateAccount();
            CreateHero();
            Talk("Runes", "Upgrade");
            _game.Tap(Stack(22001));
            _game.Tap(Box<Button>("OKbtn"));
            Press("Yes");
            Find(DbManager.FindMessage("UpgradeSuccessful"));
            Press("OK");
            // The upgrade takes all 100 aurum and brings the rune to level 2; item 20001 is used
            // up as well.
            Assert.Equal((0, 2), (Inventory.GetMoney(), Inventory.GetItemById(22001).Upgrade));
            Assert.Null(Inventory.GetItemById(20001));

            Talk("Runes", "Engrave");
            _game.Tap(Find("Sword rune"));
            Press("Yes");
            Find(DbManager.FindMessage("RuneEngraveSuccess"));
            // Engraving uses item 18030 and leaves exactly one rune, 22001, on the sword.
            Assert.Null(Inventory.GetItemById(18030));
            Assert.Equal(22001, Assert.Single(Inventory.GetItemById(2002).AttachedRunes).Id);
        }

        [Fact]
        public void RuneIsEngravedOnTheWornSword()
        {
            CreateAccount();
            CreateHero();
            HeroMenu("Inventory");
            _game.Tap(Stack(2002));
            Press("Equip");
            // Engraving must find the sword in the weapon slot, not in the bag.
            GameFixture.WaitFor(() => Inventory.GetItem(EquipSlot.Weapon).Id == 2002);
            Press("Back");
            Press("Back");
            Talk("Runes", "Engrave");
            _game.Tap(Find("Sword rune"));
            Press("Yes");
            Find(DbManager.FindMessage("RuneEngraveSuccess"));
            Assert.Equal(22001, Assert.Single(Inventory.GetItem(EquipSlot.Weapon).AttachedRunes).Id);
            // The worn rune adds 0.01 crit chance to the inventory's stats.
            Assert.Equal(0.01f, Inventory.InventoryStats.CritChance);

            // The hero wearing it enters its world again, the Guide there, with the rune's bonus.
            Press("OK");
            LogOutAndIn();
            // Waiting for the Guide again shows the world is loaded before the crit chance is
            // read.
            Talk();
            Assert.Equal(0.01f, Inventory.InventoryStats.CritChance);
        }

        [Fact]
        public void SpellIsLearnedFromTheSpellBooks()
        {
            CreateAccount();
            CreateHero();
            Talk("Spells");
            _game.Tap(Find("Mage"));
            _game.Tap(Find("Ice bolt"));
            Press("Acquire");
            Press("Yes");
            // Ice bolt is spell 12002, learned at level 1.
            GameFixture.WaitFor(() => Player.Abilities.Get(12002)?.Level == 1);
            Press("Back");

            HeroMenu("Spells");
            Find("Ice bolt");
        }

        [Fact]
        public void PvpRulesAreRead()
        {
            CreateAccount();
            CreateHero();
            Talk("PvP rules");
            Press("BriefSummary");
            // The brief summary shows the text of dialog 41.
            Dialogue(DbManager.FindDialog(41).dialog);
            Press("OK");
            Press("Cancel");
            // Cancelling the PvP menu ends on the Guide's farewell.
            Dialogue($"Good luck, {_hero}.");
            Press("OK");
            GameFixture.WaitFor(() => _game.Screen("PvpMenu") == null && _game.Screen("CharacterDialogue") == null);
        }

        [Fact]
        public void QuestPotionIsHandedInOnceAndPaid()
        {
            CreateAccount();
            CreateHero();
            Talk("Quest");
            _game.Tap(Find("Here it is"));
            Dialogue("Thank you! Here is your pay.");
            Press("OK");
            Press("OK");
            // The quest takes one potion, 5 to 4, and pays 10: 100 + 10 = 110.
            GameFixture.WaitFor(() => Inventory.GetMoney() == 110 && Inventory.GetItemById(18001).Amount == 4);

            LogOutAndIn();
            Talk("Quest");
            // After a new sign-in the Guide remembers the quest as done.
            Dialogue($"Thank you again for the potion, {_hero}.");
        }

        [Fact]
        public void QuestWantsItsPotion()
        {
            CreateAccount();
            CreateHero();
            // All 5 potions are destroyed, so the hero has none to hand in.
            CharacterSend.CP_DESTROY_ITEM(Inventory.GetItemById(18001), 5);
            GameFixture.WaitFor(() => Inventory.GetItemById(18001) == null);
            Talk("Quest");
            _game.Tap(Find("Here it is"));
            Dialogue($"You have no small HP potion, {_hero}.");
            // Refused, the quest does not count as completed.
            Assert.DoesNotContain((short)1, Player.Quests.CompletedQuests);
        }
    }
}
