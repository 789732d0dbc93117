// Stand-in for the game's servers (not the real servers): the hero's inventory. It keeps each hero's items
// (in the bag or worn) and answers the inventory screen's equip, unequip, use and destroy requests with the
// packets the client's handlers read. Money is the item 32001, which the client counts as its money.
using Fenmevan.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        /// <summary>
        /// A stack of one item in a hero's inventory: in the bag (slot 0) or worn in an equip slot (the
        /// client's EquipSlot: 1 accessory ... 5 weapon ... 9 necklace).
        /// </summary>
        partial class Item
        {
            public int WorldId;
            public short Id;
            public int Amount;
            public byte Slot;
        }

        partial class Hero
        {
            public List<Item> Items = new List<Item>();
        }

        // The client keeps world ids 0-9 for its empty equip slots and treats 2006 apart, so they start
        // above both.
        int _nextWorldId = 10000;

        /// <summary>
        /// A new hero's kit beside its default equipment: a weapon (with a rune slot) and an armour to
        /// wear, HP and MP potions, money, a warp scroll, a stat-reset and a spell-reset item, and what
        /// the rune dialogs work on: a sword rune, the normal minae its upgrade takes and a weapon
        /// engraving.
        /// </summary>
        void GiveKit(Hero hero)
        {
            foreach (var (itemId, amount) in new (short, int)[] { (2002, 1), (4002, 1), (18001, 5), (18015, 5), (32001, 100), (18013, 1), (18023, 1), (18024, 1), (22001, 1), (20001, 1), (18030, 1) })
                hero.Items.Add(new Item { WorldId = _nextWorldId++, Id = itemId, Amount = amount, Upgrade = FirstUpgrade(itemId) });
        }

        /// <summary>
        /// Puts the items in the hero's bag as the client stacks them: stacks of the same item are
        /// topped up to their maxStack first, the rest makes a new stack. Each new stack goes to the
        /// client in its own SP_ITEM_ADD, which the client stacks the same way.
        /// </summary>
        void AddItem(Session session, int itemId, int amount)
        {
            AddItem(session, new Item { Id = (short)itemId, Amount = amount, Upgrade = FirstUpgrade(itemId) });
        }

        /// <summary>
        /// The same for items that keep their upgrade level and runes (from the bank, off equipment).
        /// </summary>
        void AddItem(Session session, Item added)
        {
            int maxStack = (int)ItemData(added.Id)["maxStack"], amount = added.Amount;
            while (amount > 0)
            {
                int worldId = _nextWorldId++, put = Math.Min(amount, maxStack);
                amount -= put;
                Stack(session.Hero, added, put, worldId);
                Send(session, Op.SP_ITEM_ADD, r =>
                {
                    r.PutInt(worldId);
                    r.PutShort(added.Id);
                    r.PutInt(put);
                    PutUpgrade(r, added);
                    r.PutByte(true);
                });
            }
        }

        /// <summary>
        /// Puts at most a stack of the item in the hero's bag as the client does: its stacks of that item
        /// and upgrade level are topped up first, the rest makes a new stack with this world id, keeping the
        /// item's upgrade level and runes.
        /// </summary>
        void Stack(Hero hero, Item added, int amount, int worldId)
        {
            var data = ItemData(added.Id);
            int maxStack = (int)data["maxStack"];
            // The client stacks nothing of maxStack 1 and no ticket.
            bool stacks = maxStack > 1 && !((string)data["name"]).StartsWith("ticket");
            foreach (var item in hero.Items.Where(i => stacks && i.Id == added.Id && i.Upgrade == added.Upgrade && i.Slot == 0))
            {
                int add = Math.Min(amount, maxStack - item.Amount);
                item.Amount += add;
                amount -= add;
            }
            if (amount > 0)
                hero.Items.Add(new Item { WorldId = worldId, Id = added.Id, Amount = amount, Upgrade = added.Upgrade, Runes = added.Runes });
        }

        /// <summary>
        /// Takes that many of the item from the hero's bag, stack after stack, each with its
        /// SP_DESTROY_ITEM; false, and nothing taken or sent, when the bag holds fewer.
        /// </summary>
        bool TakeItem(Session session, int itemId, int amount)
        {
            var stacks = session.Hero.Items.Where(i => i.Id == itemId && i.Slot == 0).ToList();
            if (stacks.Sum(i => i.Amount) < amount)
                return false;
            foreach (var item in stacks.TakeWhile(i => amount > 0))
            {
                int take = Math.Min(amount, item.Amount);
                amount -= take;
                Take(session, item, take);
            }
            return true;
        }

        void Take(Session session, Item item, int amount)
        {
            item.Amount -= amount;
            if (item.Amount == 0)
                session.Hero.Items.Remove(item);
            Send(session, Op.SP_DESTROY_ITEM, r =>
            {
                r.PutInt(item.WorldId);
                r.PutInt(amount);
            });
        }

        static JsonNode ItemData(int itemId)
        {
            return Table("items").First(i => (int)i["itemId"] == itemId);
        }

        /// <summary>
        /// What the client reads after an item of ids 2001-12000 (upgrade level, then its runes, each
        /// free to upgrade) or a rune (upgrade level). An offer in a trade has the tier flag (its tier may be
        /// raised) after the upgrade level.
        /// </summary>
        static void PutUpgrade(Packet r, Item item, bool offered = false)
        {
            bool slotted = item.Id > 2000 && item.Id < 12001;
            if (slotted || (string)ItemData(item.Id)["category"] == "Runes")
            {
                r.PutByte(item.Upgrade);
                if (offered)
                    r.PutByte(true);
            }
            if (!slotted)
                return;
            r.PutByte((byte)item.Runes.Count);
            foreach (var rune in item.Runes)
            {
                r.PutShort(rune.Id);
                r.PutByte(rune.Upgrade);
                r.PutByte(true);
            }
        }

        /// <summary>
        /// The inventory block of SP_CHANNEL_CONNECT_OK: the weight limit, the bag with each stack's
        /// amount, then the worn items with their slot. Every item is tradable.
        /// </summary>
        static void PutInventory(Packet r, Hero hero)
        {
            r.PutShort(MaxWeight);
            var bag = hero.Items.Where(i => i.Slot == 0).ToList();
            r.PutShort(bag.Count);
            foreach (var item in bag)
            {
                r.PutInt(item.WorldId);
                r.PutShort(item.Id);
                r.PutInt(item.Amount);
                PutUpgrade(r, item);
                r.PutByte(true);
            }
            var worn = hero.Items.Where(i => i.Slot != 0).ToList();
            r.PutShort(worn.Count);
            foreach (var item in worn)
            {
                r.PutInt(item.WorldId);
                r.PutShort(item.Id);
                PutUpgrade(r, item);
                r.PutByte(true);
                r.PutByte(item.Slot);
            }
        }

        void OnItems(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_EQUIP_ITEM:
                    {
                        // The item goes from the bag to the slot; what the slot held goes back to the bag.
                        int worldId = packet.GetInt();
                        byte slot = packet.GetByte();
                        var item = hero.Items.FirstOrDefault(i => i.WorldId == worldId && i.Slot == 0);
                        if (item == null || slot == 0)
                            break;
                        foreach (var worn in hero.Items.Where(i => i.Slot == slot))
                            worn.Slot = 0;
                        item.Slot = slot;
                        Send(session, Op.SP_EQUIP_ITEM, r =>
                        {
                            r.PutInt(worldId);
                            r.PutByte(slot);
                        });
                        break;
                    }
                case Op.CP_UNEQUIP_ITEM:
                    {
                        byte slot = packet.GetByte();
                        var item = hero.Items.FirstOrDefault(i => i.Slot == slot && slot != 0);
                        if (item == null)
                            break;
                        item.Slot = 0;
                        Send(session, Op.SP_UNEQUIP_ITEM, r => r.PutByte(slot));
                        break;
                    }
                case Op.CP_USE_ITEM:
                    {
                        // The item does what its id or data says, then that many leave the stack. The
                        // warp scroll's warp is its own request (CP_PRIVATE_WARP), before this one.
                        int worldId = packet.GetInt();
                        short amount = packet.GetShort();
                        var item = hero.Items.FirstOrDefault(i => i.WorldId == worldId && i.Slot == 0);
                        if (item == null || amount <= 0 || amount > item.Amount)
                            break;
                        // A potion restores the HP or MP its data's bonus names, up to the maximum.
                        var bonus = ItemData(item.Id)["bonus"];
                        if (bonus?["hp"] != null)
                        {
                            hero.Hp = Math.Min(hero.MaxHp, hero.Hp + (int)bonus["hp"]);
                            // HP travels as unsigned shorts.
                            Send(session, Op.SP_MODIFY_HP, r =>
                            {
                                r.PutInt(hero.Handle);
                                r.PutShort(hero.Hp + short.MinValue);
                                r.PutShort(hero.MaxHp + short.MinValue);
                                r.PutByte(true);
                            });
                            TellPartyHp(session);
                        }
                        if (bonus?["mp"] != null)
                        {
                            hero.Mp = Math.Min(hero.MaxMp, hero.Mp + (int)bonus["mp"]);
                            Send(session, Op.SP_MODIFY_MP, r =>
                            {
                                r.PutInt(hero.Handle);
                                r.PutShort(hero.Mp);
                                r.PutByte(true);
                            });
                        }
                        if (item.Id == 18005 || item.Id == 18025)
                            ResetStats(session, 0, 1, 3, 4, 5, 7);
                        else if (item.Id == 18006 || item.Id == 18026)
                            ResetSpells(session, hero.Spells.Keys.ToArray());
                        else if (item.Id == 18024)
                            // The client names the last spell of its list, which holds the data's spells
                            // in id order.
                            ResetSpells(session, hero.Spells.Keys.Max());
                        Take(session, item, amount);
                        break;
                    }
                case Op.CP_DESTROY_ITEM:
                    {
                        // At most the whole stack.
                        int worldId = packet.GetInt(), amount = packet.GetInt();
                        var item = hero.Items.FirstOrDefault(i => i.WorldId == worldId && i.Slot == 0);
                        if (item != null && amount > 0 && amount <= item.Amount)
                            Take(session, item, amount);
                        break;
                    }
            }
        }
    }
}
