/*
 * Holds one Game's carried items and equipped gear. Carried items sit in a list for each
 * InventoryCategory and in a second index keyed by WorldId. Equipped gear sits in a slot table,
 * and an empty slot holds a DummyEquipItem placeholder. Adding an item first tops up matching
 * partial stacks through FillStacks, and AddStack then stores any remainder as a new stack. Equip
 * and Unequip move items between the lists and the slot table. OnEquipChanged re-sums the bonuses
 * of every slot and applies them to Account.Instance.Player, and one lock object guards the
 * collections.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Entities.Components;
using Fenmevan.Utils.Const;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.WorldContent
{
    public class Inventory
    {
        private Game _game;

        /// <summary>
        /// One list for every InventoryCategory value, filled by the constructor, so indexing by a
        /// defined category never throws a missing-key error.
        /// </summary>
        private Dictionary<InventoryCategory, List<Item>> _items;

        /// <summary>
        /// Maps WorldId to the stack holding it; AddStack, Equip and the Remove overloads keep it
        /// in step with _items.
        /// </summary>
        private Dictionary<int, Item> _itemsWorldIndex;

        /// <summary>
        /// Every slot except EquipSlot.Null always has an entry; an unequipped slot holds a
        /// DummyEquipItem rather than being removed.
        /// </summary>
        private Dictionary<EquipSlot, Item> _equip;

        /// <summary>
        /// Also the boundary in Equip: a worldId below this value is treated as a placeholder id
        /// rather than a real item.
        /// </summary>
        private const int EQUIPSLOTCOUNT = 10;

        public float MaxWeight { get; set; }

        public Stats InventoryStats { get; }

        /// <summary>
        /// Builds a new Inventory on the same Game by re-adding a new Item for each stack in the
        /// world index, so equipped items are not carried over. Because each item goes through Add,
        /// stacks that match can merge in the copy.
        /// </summary>
        internal Inventory Clone()
        {
            var newInventory = new Inventory(_game);

            // ToArray snapshots the values before the loop starts.
            foreach (var item in _itemsWorldIndex.Values.ToArray())
            {
                var newItem = new Item(item, item.Amount, item.IsTradable);
                newItem.Game = _game;
                newItem.IsTradable = item.IsTradable;
                newItem.CanUpgradeTier = item.CanUpgradeTier;
                newItem.Upgrade = item.Upgrade;
                newItem.AttachedRunes = item.AttachedRunes;
                newInventory.Add(newItem);
            }

            newInventory.MaxWeight = MaxWeight;
            return newInventory;
        }

        public Game GetGame()
        {
            return _game;
        }

        private object _syncLock = new object();

        /// <summary>
        /// The category lists and slot placeholders must exist before any other member runs,
        /// because every lookup indexes them directly.
        /// </summary>
        public Inventory(Game game)
        {
            _game = game;
            InventoryStats = new Stats();
            InventoryStats.Reset();

            _items = new Dictionary<InventoryCategory, List<Item>>();
            foreach (InventoryCategory category in Enum.GetValues(typeof(InventoryCategory)))
                _items.Add(category, new List<Item>());

            _equip = new Dictionary<EquipSlot, Item>(EQUIPSLOTCOUNT);
            // A placeholder takes the slot's byte value as its WorldId; Equip relies on this when
            // it treats ids below EQUIPSLOTCOUNT as placeholders.
            foreach (EquipSlot slot in Enum.GetValues(typeof(EquipSlot)).Cast<EquipSlot>())
                if (slot != EquipSlot.Null)
                    _equip.Add(slot, new DummyEquipItem(_game, slot));

            _itemsWorldIndex = new Dictionary<int, Item>();
        }

        public Dictionary<EquipSlot, Item> GetEquip()
        {
            lock (_syncLock)
            {
                // Returns a copy so callers can enumerate it outside the lock while the table
                // changes.
                return _equip.ToDictionary(a => a.Key, a => a.Value);
            }
        }

        public Item[] GetEquip(Func<Item, bool> predicate)
        {
            return _equip.Values.Where(predicate).ToArray();
        }

        /// <summary>
        /// Returns all inventory items
        /// </summary>
        /// <returns></returns>
        public IDictionary<int, Item> GetItems()
        {
            // Keys come from GetIndex on each category and position. Dictionary.Add throws if two
            // entries produce the same key.
            Dictionary<int, Item> result = new Dictionary<int, Item>();
            lock (_syncLock)
            {
                foreach (var cat in _items)
                {
                    for (int i = 0; i < cat.Value.Count; i++)
                        result.Add(cat.Key.GetIndex(i), cat.Value[i]);
                }
            }
            return result;
        }

        public IDictionary<int, Item> GetItems(Func<Item, bool> predicate)
        {
            Dictionary<int, Item> result = new Dictionary<int, Item>();
            lock (_syncLock)
            {
                foreach (var cat in _items)
                {
                    for (int i = 0; i < cat.Value.Count; i++)
                    {
                        var index = cat.Key.GetIndex(i);
                        var item = cat.Value[i];
                        if (predicate(item))
                            result.Add(index, item);
                    }
                }
            }
            return result;
        }

        public bool HasItem(int itemId)
        {
            lock (_syncLock)
            {
                // Matches on the item Id, not the WorldId, across every category.
                return _items.SelectMany(a => a.Value).Any(a => a.Id == itemId);
            }
        }

        public int CountItem(int itemId)
        {
            lock (_syncLock)
            {
                // Sums Amount over every stack with this Id, so stacks of 99 and 4 give 103. The
                // nested HasItem call takes the same lock again, which Monitor allows on one
                // thread.
                return !HasItem(itemId) ? 0 : _items.SelectMany(a => a.Value).Where(a => a.Id == itemId)
                     .Sum(a => a.Amount);
            }
        }

        public Item GetItem(int worldId)
        {
            Item item;
            lock (_syncLock)
            {
                _itemsWorldIndex.TryGetValue(worldId, out item);
            }

            // For worldId 2006 a new Item is built and returned whatever the index lookup found.
            if (worldId == 2006) return new Item(_game, int.MaxValue, (short)2006, 1);
            
            return item;
        }

        public Item GetEquipItem(int worldId)
        {
            lock (_syncLock)
            {
                foreach (var item in _equip)
                    if (item.Value.WorldId == worldId) return item.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the first rune with this ability id from the first equipped item whose HasRune
        /// is true; null if none matches.
        /// </summary>
        public RuneData GetEquipRune(short abilityId)
        {
            lock (_syncLock)
            {
                foreach (var item in _equip.Values)
                    if (item.HasRune(abilityId)) return item.AttachedRunes.Where(a => a.AbilityId == abilityId).FirstOrDefault();
            }
            return null;
        }

        internal Item GetEquipItem(EquipSlot slot)
        {
            Item item;
            lock (_syncLock)
            {
                _equip.TryGetValue(slot, out item);
            }

            return item;
        }

        public Item GetEquipItemById(int id)
        {
            lock (_syncLock)
            {
                foreach (var item in _equip)
                    if (item.Value.Id == id) return item.Value;
            }
            return null;
        }
        public Item GetItemById(int id)
        {
            // Valid ids run from 0 to 75000. The category is the id divided by 2000, so for
            // example id 6001 maps to category 3.
            if (id < 0 || id > 75000) throw new ArgumentOutOfRangeException("index");

            InventoryCategory category = (InventoryCategory)(id / 2000);
            lock (_syncLock)
            {
                List<Item> items = _items[category];
                return items.Where(a => a.Id == id).FirstOrDefault();
            }
        }

        public int GetMoney()
        {
            lock (_syncLock)
            {
                // Returns the Amount of the first stack found with Id 32001 only; other stacks
                // with that Id are not added in.
                foreach (var item in _itemsWorldIndex)
                    if (item.Value.Id == 32001) return item.Value.Amount;
            }
            return 0;
        }

        public Item GetItem(EquipSlot slot)
        {
            _equip.TryGetValue(slot, out Item item);

            return item;
        }

        /// <summary>
        /// Mutates the passed item. If FillStacks absorbs everything, the item is never stored;
        /// otherwise its Amount becomes the remainder and the object itself becomes the new stack.
        /// </summary>
        public void Add(Item item)
        {
            int remAmount = FillStacks(item);

            if (remAmount > 0)
            {
                item.Amount = remAmount;
                AddStack(item);
            }
        }

        public Item Add(int worldId, short itemId, int amount, byte upgrade, List<RuneData> runes, bool isTradable)
        {
            var item = new Item(_game, worldId, itemId, amount);
            item.Upgrade = upgrade;
            item.AttachedRunes = runes ?? new List<RuneData>();
            // Upgradable items that cannot be equipped store the flag in CanUpgradeTier and keep
            // the default IsTradable. All other items store it in IsTradable.
            if (item.IsUpgradable && !item.IsEquippable)
                item.CanUpgradeTier = isTradable;
            else
                item.IsTradable = isTradable;
            int remAmount = FillStacks(item);

            if (remAmount > 0)
            {
                item.Amount = remAmount;
                AddStack(item);
            }

            // Item ids 24004 through 24015 trigger a recalculation of the player's spell capacity.
            if (itemId > 24003 && itemId < 24016) Account.Instance.Player.Abilities.SetSpellCapacity(Account.Instance.Player);

            // Looks up by Id, so the result is the first stack with that Id in its category. This
            // may be an older stack the new amount was merged into, or a different one.
            return GetItemById(item.Id);
        }

        /// <summary>
        /// Returns the amount left over after filling. For example, with MaxStack 99 and stacks of
        /// 90 and 95, adding 20 puts 9 into the first stack and 4 into the second, returning 7.
        /// </summary>
        private int FillStacks(Item item)
        {
            //If an item is not stackable, do nothing
            if (!item.IsStackable)
                return item.Amount;

            short itemId = item.Id;
            int amount = item.Amount;
            InventoryCategory category = item.Category;

            //else we iterate trough items and try to put item into available stack
            List<int> stacks = GetStacks(category, item);
            foreach (var stackIndex in stacks)
            {
                lock (_syncLock)
                {
                    Item fromStack = _items[category][stackIndex];

                    //Check if there is some amount left in the stack
                    int stackLeft = fromStack.MaxStack - fromStack.Amount;
                    //We can only add the amount that will not overflow this stack
                    int toAdd = Math.Min(amount, stackLeft);
                    fromStack.Amount += toAdd;
                    amount -= toAdd;
                }
                if (amount == 0)
                {
                    break;
                }
            }

            return amount;
        }

        private void AddStack(Item item)
        {
            InventoryCategory category = item.Category;
            
            lock (_syncLock)
            {
                _items[category].Add(item);
                // The indexer overwrites any entry already stored under the same WorldId.
                _itemsWorldIndex[item.WorldId] = item;
            }
        }

        /// <summary>
        /// A stack qualifies only if it has room and matches on Id, Upgrade, IsTradable and
        /// CanUpgradeTier, so a tradable and an untradable copy never merge.
        /// </summary>
        private List<int> GetStacks(InventoryCategory cat, Item item)
        {
            List<int> indexes = new List<int>();
            lock (_syncLock)
            {
                List<Item> stackedList = _items[cat];
                for (int i = 0; i < stackedList.Count; i++)
                {
                    var entry = stackedList[i];
                    if (item.Id == entry.Id && entry.Amount < entry.MaxStack
                        && item.Upgrade == entry.Upgrade 
                        && item.IsTradable == entry.IsTradable
                        && item.CanUpgradeTier == entry.CanUpgradeTier)
                        indexes.Add(i);
                }
            }
            return indexes;
        }

        public InventoryResult Equip(EquipSlot slot, int worldId, bool updateCharacter = true)
        {
            if (!Enum.IsDefined(typeof(EquipSlot), slot) || slot == EquipSlot.Null)
                return InventoryResult.InvalidSlot;

            Item item = null;
            // if an item we are equiping is dummy one
            if (worldId < EQUIPSLOTCOUNT) item = new DummyEquipItem(_game, (EquipSlot)(byte)worldId);
            else item = GetItem(worldId);

            if (item == null) return InventoryResult.ItemNotFound;

            bool unequip = false;
            lock (_syncLock)
            {
                // A real item already in the slot is unequipped first; Unequip puts it back into
                // the bag and runs OnEquipChanged itself.
                unequip = !(_equip[slot] is DummyEquipItem);
            }
            if (unequip)
                Unequip(slot);
            // we don't want to mess with the world ids
            if (worldId < EQUIPSLOTCOUNT) return InventoryResult.Success;
            lock (_syncLock)
            {
                // The equipped item leaves both the category list and the world index, so
                // GetItem(worldId) no longer finds it.
                _equip[slot] = item;
                _items[item.Category].Remove(item);
                _itemsWorldIndex.Remove(item.WorldId);
            }

            // Callers equipping several items in a row can pass false and call OnEquipChanged once
            // at the end.
            if (updateCharacter)
                OnEquipChanged();

            return InventoryResult.Success;
        }

        public InventoryResult Unequip(EquipSlot slot)
        {
            if (!Enum.IsDefined(typeof(EquipSlot), slot))
                return InventoryResult.InvalidSlot;

            var item = GetItem(slot);
            // we don't want to unequip a dummy one
            if (item == null || item is DummyEquipItem) return InventoryResult.ItemNotFound;
            lock (_syncLock)
            {
                // The slot is reset before Add, so the item is never in both the slot and the bag.
                _equip[slot] = new DummyEquipItem(_game, slot);
            }
            // Add may merge the item into an existing stack, in which case this object is not
            // stored again.
            Add(item);
            item.Unequip();

            OnEquipChanged();
            return InventoryResult.Success;
        }

        private InventoryResult Remove(Item item)
        {
            lock (_syncLock)
            {
                // List.Remove compares by reference here, so only this exact stack object is
                // removed.
                if (!_items[item.Category].Remove(item))
                    return InventoryResult.ItemNotFound;

                _itemsWorldIndex.Remove(item.WorldId);
            }

            return InventoryResult.Success;
        }

        public InventoryResult Remove(Item item, int amount)
        {
            lock (_syncLock)
            {
                if (!_items[item.Category].Contains(item))
                    return InventoryResult.ItemNotFound;
            }

            // Removing at least the whole amount drops the stack through Remove(int, int) by its
            // WorldId; a smaller amount just lowers Amount and keeps the stack.
            if (item.Amount <= amount)
            {
                Remove(item.WorldId, item.Amount);
            }
            else
            {
                item.Amount -= amount;
            }

            return InventoryResult.Success;
        }

        /// <summary>
        /// Removes requested amount of an item; returns 0 if nothing was requested, otherwise 1
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="amount"></param>
        public int Remove(int itemId, int amount)
        {
            // The parameter is matched against WorldId, not Id.
            if (amount == 0) return 0;
            // GetItems returns a separate dictionary, so stacks can be removed from _items inside
            // this loop without disturbing the enumeration.
            var items = GetItems(x => x.WorldId == itemId);
            foreach (var kvp in items)
            {
                var item = kvp.Value;
                var itemAmount = item.Amount;
                InventoryCategory itemCategory = item.Category;
                int remove = Math.Min(amount, item.Amount);
                item.Amount -= remove;
                amount -= remove;
                // A stack is dropped only when this pass took its whole amount. For example, with
                // amount 5 and a stack of 5, remove is 5, the stack reaches 0 and it is removed.
                if (remove == itemAmount)
                {
                    lock (_syncLock)
                    {
                        _items[itemCategory].Remove(item);
                        _itemsWorldIndex.Remove(item.WorldId);
                    }
                }
            }
           
            return 1;
        }

        public float GetNowWeight()
        {
            float res = 0;
            lock (_syncLock)
            {
                // Counts one per carried stack outside the Money, Quest and Collection categories,
                // plus one per real equipped item; the item Amount and any weight field are not
                // read.
                res += _items.Where(f => f.Key != InventoryCategory.Money && f.Key != InventoryCategory.Quest && f.Key != InventoryCategory.Collection).SelectMany(a => a.Value).Count();
                res += _equip.Values.Where(a => !(a is DummyEquipItem)).Count();
            }
            return res;
        }

        /// <summary>
        /// Must run after any change to _equip. The previous totals are taken off the player before
        /// the reset, so the bonus changes by the net difference: an old MaxHp bonus of 30 and a
        /// new one of 50 give BonusHP -30 and then +50.
        /// </summary>
        internal void OnEquipChanged()
        {
            Player player = Account.Instance.Player;
            player.Stats.BonusHP -= InventoryStats.MaxHp;
            player.Stats.BonusMP -= InventoryStats.MaxMp;
            InventoryStats.Reset();
            // Placeholder items are summed too, so any bonus in their data counts toward the
            // totals.
            foreach (Item item in _equip.Values)
            {

                item.Data.bonus.TryGetValue("acc", out float acc);
                item.Data.bonus.TryGetValue("agi", out float agi);
                item.Data.bonus.TryGetValue("block", out float block);
                item.Data.bonus.TryGetValue("critX", out float critX);
                item.Data.bonus.TryGetValue("critY", out float critY);
                item.Data.bonus.TryGetValue("def", out float defense);
                item.Data.bonus.TryGetValue("dex", out float dex);
                item.Data.bonus.TryGetValue("mag", out float magic);
                item.Data.bonus.TryGetValue("hp", out float maxhp);
                item.Data.bonus.TryGetValue("mp", out float maxmp);
                item.Data.bonus.TryGetValue("speed", out float speed);
                item.Data.bonus.TryGetValue("str", out float str);
                item.Data.bonus.TryGetValue("atk", out float atk);
                item.Data.bonus.TryGetValue("armor", out float armor);
                item.Data.bonus.TryGetValue("atkRate", out float atkRate);
                // Whole-number stats truncate each item's float bonus before adding; Block,
                // CritChance, CritMultiplier and Speed keep the fraction.
                InventoryStats.Accuracy += (int)acc;
                InventoryStats.Agility += (int)agi;
                InventoryStats.Block += block;
                InventoryStats.CritChance += critX;
                InventoryStats.CritMultiplier += critY;
                InventoryStats.Defense += (int)defense;
                InventoryStats.Dexterity += (int)dex;
                InventoryStats.Magic += (int)magic;
                InventoryStats.MaxHp += (int)maxhp;
                InventoryStats.MaxMp += (int)maxmp;
                InventoryStats.Speed += speed;
                InventoryStats.Strength += (int)str;
                InventoryStats.Attack += (int)atk;
                InventoryStats.Armor += (int)armor;
                InventoryStats.AttackRate += (int)atkRate;
            }

            Account.Instance.Player.Abilities.EquipChanged(_game);

            player.Stats.BonusHP += InventoryStats.MaxHp;
            player.Stats.BonusMP += InventoryStats.MaxMp;
            // HP and MP are clamped after the bonuses are re-added, because removing gear can
            // lower MaxHp or MaxMp below the current value.
            if (player.Stats.Hp > player.Stats.MaxHp) player.Stats.Hp = player.Stats.MaxHp;
            if (player.Stats.Mp > player.Stats.MaxMp) player.Stats.Mp = player.Stats.MaxMp;
            var light = Account.Instance.Player.Entity?.Get<LightComponent>();
            // The light radius is 350 only while item 12002 is worn in the neck slot, and 250
            // otherwise.
            if (light != null && _equip[EquipSlot.Necklace].Id == 12002) light.Radius = 350;
            else if (light != null) light.Radius = 250;
        }

        /// <summary>
        /// Adds shortfalls from DoesMeetsRequirements across all slots, with Weapon and Secondary
        /// counted apart from the rest. Condition 8012 is added with 1 as its second argument
        /// whenever any armor shortfall exists, and condition 8013 is added with the weapon total
        /// as that argument.
        /// </summary>
        public void ApplyStartupEquipConditions()
        {
            // check for armor performance/weapon affinity
            int armorHits = 0;
            int weaponHits = 0;
            var player = Account.Instance.Player;
            foreach (var equip in _equip)
            {
                var item = equip.Value;
                int dif = DoesMeetsRequirements(item, player);
                if (equip.Key == EquipSlot.Weapon || equip.Key == EquipSlot.Secondary) weaponHits += dif;
                else armorHits += dif;
            }

            if (armorHits > 0)
            {
                var condSwap = Fenmevan.Database.DbManager.FindCondition(8012);
                player.Conditions.Add(new Condition(condSwap, 1));
            }
            if (weaponHits > 0)
            {
                var condSwap = Fenmevan.Database.DbManager.FindCondition(8013);
                player.Conditions.Add(new Condition(condSwap, weaponHits));
            }
        }

        /// <summary>
        /// Placeholder for an empty slot. Its WorldId is the slot's byte value and its Id comes
        /// from DefaultItems.
        /// </summary>
        public class DummyEquipItem : Item
        {
            public DummyEquipItem(Game game, EquipSlot slot) : base(game, (int)(byte)slot, DefaultItems[(byte)slot - 1], 1)
            {

            }

            /// <summary>
            /// Indexed by slot value minus one, so slot 1 maps to 12001; the table holds nine
            /// entries, in slot order.
            /// </summary>
            public static readonly short[] DefaultItems = new short[]
            {
                12001, // body
                8001, // head
                4001, // legs
                10001, // sleeve
                2001, // secondary
                6001, // weapon
                14001, // accessory
                14001, // accessory
                16001 // wing
            };
        }

        public enum InventoryResult : int
        {
            Success = 0,
            ItemNotFound = 1,
            InvalidSlot = 2,
            InvalidOperation = 3
        }

        /// <summary>
        /// Returns the summed shortfall of the character's stats against the item's positive
        /// requirements, truncated to int. For example, str 20 against Strength 15 plus dex 10
        /// against Dexterity 12 gives 5, and 0 means all are met.
        /// </summary>
        public int DoesMeetsRequirements(Item item, ICharacter character)
        {
            // An item with no requirements returns 0 at once.
            if (item.Data.req.Count == 0) return 0;


            float totalDif = 0;
            item.Data.req.TryGetValue("acc", out float accR);
            item.Data.req.TryGetValue("agi", out float agiR);
            item.Data.req.TryGetValue("str", out float strR);
            item.Data.req.TryGetValue("mag", out float magR);
            item.Data.req.TryGetValue("dex", out float dexR);
            item.Data.req.TryGetValue("hp", out float hpR);
            item.Data.req.TryGetValue("mp", out float mpR);
            item.Data.req.TryGetValue("def", out float defR);

            if (accR > 0 && accR - character.Stats.Accuracy > 0) totalDif += accR - character.Stats.Accuracy;
            if (agiR > 0 && agiR - character.Stats.Agility > 0) totalDif += agiR - character.Stats.Agility;
            if (strR > 0 && strR - character.Stats.Strength > 0) totalDif += strR - character.Stats.Strength;
            if (magR > 0 && magR - character.Stats.Magic > 0) totalDif += magR - character.Stats.Magic;
            if (dexR > 0 && dexR - character.Stats.Dexterity > 0) totalDif += dexR - character.Stats.Dexterity;
            if (hpR > 0 && hpR - character.Stats.MaxHp > 0) totalDif += hpR - character.Stats.MaxHp;
            if (mpR > 0 && mpR - character.Stats.MaxMp > 0) totalDif += mpR - character.Stats.MaxMp;
            if (defR > 0 && defR - character.Stats.Defense > 0) totalDif += defR - character.Stats.Defense;


            return (int)totalDif;
        }
    }
}
