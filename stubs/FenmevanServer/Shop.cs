// Stand-in for the game's servers (not the real servers): the town's shop, bank and rune work. It keeps each
// item's upgrade level and runes and each account's bank, and answers buying, selling, depositing and
// withdrawing and the four rune dialogs with the inventory packets and messages the client's handlers read.
using Fenmevan.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Item
        {
            // A rune's tier and step (1 is T1L1), an equipment's count of rune slots.
            public byte Upgrade;
            // The runes set in an equipment, each with its own upgrade level.
            public List<Item> Runes = new List<Item>();
        }

        partial class Account
        {
            // The stacks its heroes left in the bank, money too.
            public List<Item> Bank = new List<Item>();
        }

        // What the client may carry, in stacks as it counts them.
        const int MaxWeight = 50;

        // The stacks a bank holds, money aside: what the client's bank dialog shows.
        const int BankSize = 100;

        const int Money = 32001;

        /// <summary>
        /// What the town's shop sells, at the prices of items-en.txt: a sword with a rune slot, small HP and
        /// MP potions, a sword rune, the minae a rune's upgrade takes and a weapon engraving.
        /// </summary>
        static readonly short[] Goods = { 2002, 18001, 18015, 22001, 20001, 18030 };

        /// <summary>
        /// The skins the client's catalogue (WorldContent/Purchases.cs) gives away, by their number in the
        /// looks. Every other is sold for 10 Nummus or more, which an account here never has (billing is
        /// never paid; an achievement gives one), so a look with one is not covered.
        /// </summary>
        static readonly short[] FreeSkins = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 144, 156, 157 };

        /// <summary>
        /// The upgrade level a new item comes with. No job upgrades an item, so equipment comes with the rune
        /// slots its data's maxRune names (the client shows it as its rune slots); a rune comes at T1L1, the
        /// first step of upgrades-en.txt.
        /// </summary>
        static byte FirstUpgrade(int itemId)
        {
            var data = ItemData(itemId);
            return (byte)((string)data["category"] == "Runes" ? 1 : (int?)data["maxRune"] ?? 0);
        }

        /// <summary>
        /// Whether the client weighs the item: all but money, quest and collection items.
        /// </summary>
        static bool Weighs(int itemId)
        {
            return !new[] { "Money", "Quest", "Collection" }.Contains((string)ItemData(itemId)["category"]);
        }

        /// <summary>
        /// Whether that many of the item fit in what the hero may carry, counted in stacks in the bag and
        /// worn as the client counts them: a stack of the same item tops up, a new stack weighs one.
        /// </summary>
        static bool Fits(Hero hero, int itemId, byte upgrade, int amount)
        {
            int stacks = (int)ItemData(itemId)["maxStack"] == 1 ? amount : hero.Items.Any(i => i.Id == itemId && i.Upgrade == upgrade && i.Slot == 0) ? 0 : 1;
            return !Weighs(itemId) || hero.Items.Count(i => Weighs(i.Id)) + stacks <= MaxWeight;
        }

        /// <summary>
        /// Whether the hero's bag holds that many of the item.
        /// </summary>
        static bool Has(Hero hero, int itemId, int amount)
        {
            return hero.Items.Where(i => i.Id == itemId && i.Slot == 0).Sum(i => i.Amount) >= amount;
        }

        /// <summary>
        /// The shop's goods, at the data's prices.
        /// </summary>
        static void SendShop(Session session)
        {
            Send(session, Op.SP_BUY_DIALOG, r =>
            {
                r.PutString("Town shop", 32);
                r.PutShort(Goods.Length);
                foreach (short itemId in Goods)
                {
                    r.PutShort(itemId);
                    r.PutFloat(1f);
                    // No product of the store.
                    r.PutShort(0);
                }
            });
        }

        /// <summary>
        /// The bank dialog for a deposit (the client lists its own inventory) or a withdraw (the bank's
        /// stacks), with the stacks the bank holds.
        /// </summary>
        static void SendBank(Session session, Account account, bool withdraw)
        {
            var bank = account.Bank;
            Send(session, Op.SP_RETURN_BANK, r =>
            {
                r.PutByte((byte)bank.Count(i => i.Id != Money));
                r.PutByte(withdraw);
                if (!withdraw)
                    return;
                r.PutByte((byte)bank.Count);
                foreach (var item in bank)
                {
                    r.PutInt(item.WorldId);
                    r.PutShort(item.Id);
                    r.PutInt(item.Amount);
                    r.PutByte(true);
                    PutUpgrade(r, item);
                }
            });
        }

        void OnShop(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_BUY_ITEM:
                    {
                        // The price of items-en.txt, rounded up as the client shows it.
                        int itemId = packet.GetInt();
                        short amount = packet.GetShort();
                        if (!Goods.Contains((short)itemId) || amount <= 0)
                            break;
                        int price = (int)Math.Ceiling((float)ItemData(itemId)["price"] * amount);
                        if (!Fits(hero, itemId, FirstUpgrade(itemId), amount))
                            Message(session, MsgType.InvFull);
                        else if (!TakeItem(session, Money, price))
                            Message(session, MsgType.NotEnoughMoney);
                        else
                            AddItem(session, itemId, amount);
                        break;
                    }
                case Op.CP_SELL_ITEMS:
                    {
                        // Each stack pays its sell price a piece, times its upgrade level once upgraded, as the
                        // client counts it; the runes set in it go with it.
                        int count = packet.GetShort(), pay = 0;
                        for (int n = 0; n < count; n++)
                        {
                            int worldId = packet.GetInt(), amount = packet.GetInt();
                            var item = hero.Items.FirstOrDefault(i => i.WorldId == worldId && i.Slot == 0);
                            if (item == null || amount <= 0 || amount > item.Amount)
                                continue;
                            pay += (int)ItemData(item.Id)["sellPrice"] * amount * Math.Max(1, (int)item.Upgrade);
                            Take(session, item, amount);
                        }
                        if (pay > 0)
                            AddItem(session, Money, pay);
                        break;
                    }
                case Op.CP_DEPOSIT_ITEM:
                    {
                        // Into a bank stack of the same item and level, or a stack of its own while the bank
                        // has room.
                        int worldId = packet.GetInt(), amount = packet.GetInt();
                        var account = _accounts.Values.First(a => a.Heroes.Contains(hero));
                        var item = hero.Items.FirstOrDefault(i => i.WorldId == worldId && i.Slot == 0);
                        if (item == null || amount <= 0 || amount > item.Amount)
                            break;
                        var stack = account.Bank.FirstOrDefault(i => i.Id == item.Id && i.Upgrade == item.Upgrade && (int)ItemData(i.Id)["maxStack"] > 1);
                        if (stack == null && item.Id != Money && account.Bank.Count(i => i.Id != Money) >= BankSize)
                        {
                            Message(session, MsgType.BankFull);
                            break;
                        }
                        Take(session, item, amount);
                        if (stack != null)
                            stack.Amount += amount;
                        else
                            account.Bank.Add(new Item { WorldId = _nextWorldId++, Id = item.Id, Amount = amount, Upgrade = item.Upgrade, Runes = item.Runes });
                        break;
                    }
                case Op.CP_WITHDRAW_ITEM:
                    {
                        // Back into the bag, keeping its level and runes; an emptied bank stack is gone.
                        int worldId = packet.GetInt(), amount = packet.GetInt();
                        var account = _accounts.Values.First(a => a.Heroes.Contains(hero));
                        var stack = account.Bank.FirstOrDefault(i => i.WorldId == worldId);
                        if (stack == null || amount <= 0 || amount > stack.Amount)
                            break;
                        if (!Fits(hero, stack.Id, stack.Upgrade, amount))
                        {
                            Message(session, MsgType.InvFull);
                            break;
                        }
                        stack.Amount -= amount;
                        if (stack.Amount == 0)
                            account.Bank.Remove(stack);
                        AddItem(session, new Item { Id = stack.Id, Amount = amount, Upgrade = stack.Upgrade, Runes = stack.Runes });
                        break;
                    }
                case Op.CP_EMBED_RUNE:
                    {
                        // A rune from the bag into a free rune slot; the client sets it in at once.
                        int equipId = packet.GetInt(), runeId = packet.GetInt();
                        var equip = hero.Items.FirstOrDefault(i => i.WorldId == equipId);
                        var rune = hero.Items.FirstOrDefault(i => i.WorldId == runeId && i.Slot == 0 && (string)ItemData(i.Id)["category"] == "Runes");
                        if (equip == null || rune == null || equip.Runes.Count >= equip.Upgrade)
                            break;
                        equip.Runes.Add(new Item { Id = rune.Id, Upgrade = rune.Upgrade });
                        Take(session, rune, 1);
                        Message(session, MsgType.RuneEmbeddedSuccess);
                        break;
                    }
                case Op.CP_REMOVE_RUNE:
                    {
                        // The first rune of that id back to the bag, for twice its sell price times its level,
                        // the fee the client asks.
                        int equipId = packet.GetInt();
                        short runeId = packet.GetShort();
                        var equip = hero.Items.FirstOrDefault(i => i.WorldId == equipId);
                        var rune = equip?.Runes.FirstOrDefault(i => i.Id == runeId);
                        if (rune == null)
                            break;
                        if (!TakeItem(session, Money, (int)ItemData(runeId)["sellPrice"] * rune.Upgrade * 2))
                        {
                            Message(session, MsgType.NotEnoughMoney);
                            break;
                        }
                        equip.Runes.Remove(rune);
                        AddItem(session, new Item { Id = runeId, Amount = 1, Upgrade = rune.Upgrade });
                        Message(session, MsgType.RuneUnequipSuccess);
                        break;
                    }
                case Op.CP_UPGRADE_RUNE:
                    UpgradeRune(session, packet.GetInt(), packet.GetShort(), packet.GetByte());
                    break;
                case Op.CP_ENGRAVE_RUNE:
                    {
                        // The engraving is used up and the rune engraved on the hero's first item of a kind it
                        // fits that has a free rune slot.
                        int toolId = packet.GetInt();
                        short runeId = packet.GetShort();
                        var tool = hero.Items.FirstOrDefault(i => i.WorldId == toolId && i.Slot == 0);
                        var kinds = ItemData(runeId)["equip"]?.AsArray().Select(e => (string)e).ToList();
                        var equip = hero.Items.FirstOrDefault(i => kinds != null && kinds.Contains((string)ItemData(i.Id)["equipType1"]) && i.Runes.Count < i.Upgrade);
                        if (tool == null || equip == null)
                            break;
                        var rune = new Item { Id = runeId, Upgrade = FirstUpgrade(runeId) };
                        equip.Runes.Add(rune);
                        Take(session, tool, 1);
                        Send(session, Op.SP_ATTACH_RUNE, r =>
                        {
                            r.PutInt(equip.WorldId);
                            r.PutByte(1);
                            r.PutShort(rune.Id);
                            r.PutByte(rune.Upgrade);
                            r.PutByte(true);
                        });
                        Message(session, MsgType.RuneEngraveSuccess);
                        break;
                    }
            }
        }

        /// <summary>
        /// A rune of the bag (equipId 0) or set in an equipment goes one step up, paying what its step of
        /// upgrades-en.txt asks (normal and legendary minae, money). A tier's last step also takes another
        /// rune of the same level from the bag, as the client checks. The client moves a set rune up itself.
        /// </summary>
        void UpgradeRune(Session session, int equipId, short runeId, byte upgrade)
        {
            var hero = session.Hero;
            int tier = (upgrade + 4) / 5, step = upgrade - (tier - 1) * 5, extra = step == 5 ? 1 : 0;
            var mats = Table("upgrades").FirstOrDefault(u => (int)u["T"] == tier && (int)u["L"] == step)?["mats"].AsArray().Select(m => (int)m).ToArray();
            var stack = hero.Items.FirstOrDefault(i => i.Id == runeId && i.Upgrade == upgrade && i.Slot == 0);
            var rune = equipId == 0 ? stack : hero.Items.FirstOrDefault(i => i.WorldId == equipId)?.Runes.FirstOrDefault(i => i.Id == runeId && i.Upgrade == upgrade);
            if (mats == null || rune == null || upgrade >= 25)
                return;
            if (!Has(hero, 20001, mats[0]) || !Has(hero, 20002, mats[1]) || !Has(hero, Money, mats[2]) || (rune == stack ? 1 : 0) + extra > (stack?.Amount ?? 0))
            {
                Message(session, MsgType.UpgradeFailed);
                return;
            }
            TakeItem(session, 20001, mats[0]);
            TakeItem(session, 20002, mats[1]);
            TakeItem(session, Money, mats[2]);
            if (rune == stack)
            {
                Take(session, stack, 1 + extra);
                AddItem(session, new Item { Id = runeId, Amount = 1, Upgrade = (byte)(upgrade + 1) });
            }
            else
            {
                if (extra > 0)
                    Take(session, stack, extra);
                rune.Upgrade++;
            }
            Message(session, MsgType.UpgradeSuccessful);
        }
    }
}
