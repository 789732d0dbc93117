/*
 * Keeps a character's abilities and derives stat changes from them. Abilities sit in a dictionary
 * keyed by Id, and a second dictionary holds the ones switched on. When equipment changes, passive
 * abilities are cleared, the default set is added again, and runes on equipped items are turned
 * into abilities and stat bonuses. The party-size mana bonus is then worked out again. The Ability
 * class loads its data by Id, and its Activate method checks the weapon and conditions before it
 * casts through the network layer and the HUD.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Database;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    public class Abilities
    {
        /// <summary>
        /// Every ability the character knows, keyed by Id; Add keeps the highest level seen for
        /// each Id.
        /// </summary>
        private ConcurrentDictionary<int, Ability> _abilities = new ConcurrentDictionary<int, Ability>();
        /// <summary>
        /// Subset of _abilities that Toggle has switched on; Activate treats a non-empty set as a
        /// spell already being cast.
        /// </summary>
        private ConcurrentDictionary<int, Ability> _activeAbilities = new ConcurrentDictionary<int, Ability>();

        /// <summary>
        /// Amount that PartyChanged last added to player.Stats.BonusMP, kept so the next call can
        /// subtract exactly that amount before it works out a new one.
        /// </summary>
        int _supportMp;
        public int Count => _abilities.Count;
        public ICharacter Character { get; }

        public Abilities(ICharacter character)
        {
            Character = character;
        }

        /// <summary>
        /// Refuses only a strictly lower level, so an equal level replaces the stored ability and
        /// returns true. For example, with level 3 stored, adding level 2 returns false and adding
        /// level 3 replaces it.
        /// </summary>
        public bool Add(Ability ability)
        {
            if (_abilities.ContainsKey(ability.Id) && _abilities[ability.Id].Level > ability.Level)
                return false;

            _abilities.AddOrUpdate(ability.Id, ability, (k, v) => ability);

            return true;
        }

        public bool Remove(int abilityId)
        {
            return _abilities.TryRemove(abilityId, out Ability ability);
        }

        public Ability[] GetList() => _abilities.Values.ToArray();

        public Ability[] GetActiveList() => _activeAbilities.Values.ToArray();

        public bool Has(int abilityId, int level = 0)
        {
            Ability ability = Get(abilityId);

            return ability != null && ability.Level >= level;
        }

        public Ability Get(int abilityId)
        {
            _abilities.TryGetValue(abilityId, out Ability ability);

            return ability;
        }

        /// <summary>
        /// Flips the ability's Active flag and keeps _activeAbilities and the player's
        /// HasActiveAbility in step; the flag is cleared only once the active set is empty. Returns
        /// false only for an unknown Id.
        /// </summary>
        public bool Toggle(int id)
        {
            _abilities.TryGetValue(id, out Ability ability);
            if (ability == null)
                return false;

            if (ability.Active)
            {
                _activeAbilities.TryRemove(ability.Id, out Ability a);
                a.Active = false;

                if (_activeAbilities.Count == 0)
                    Account.Instance.Player.HasActiveAbility = false;
            }
            else
            {
                ability.Active = true;
                _activeAbilities.AddOrUpdate(ability.Id, ability, (k, v) => ability);
                Account.Instance.Player.HasActiveAbility = true;
            }

            return true;
        }

        /// <summary>
        /// The order matters: passive abilities are removed first, so runes on items that were
        /// taken off disappear, and ApplyRunes then adds back those still equipped along with their
        /// stats.
        /// </summary>
        internal void EquipChanged(Game game)
        {
            foreach (var item in GetList())
                if (item.Data.passive)
                    Remove(item.Id);

            // Defaults are added at level 0, so Add leaves any higher-level copy of the same Id in
            // place.
            LoadDefaultAbilities(game);

            Player player = (Player)Character;
            ApplyRunes(game, player);
        }

        private void LoadDefaultAbilities(Game game)
        {
            // Default attack
            Add(new Ability(game, 10008, 0));
            Add(new Ability(game, 10010, 0));

            // Skills
            Add(new Ability(game, 10016, 0));
            Add(new Ability(game, 10017, 0));
            Add(new Ability(game, 10018, 0));
            Add(new Ability(game, 10031, 0));
            Add(new Ability(game, 10024, 0));
        }

        /// <summary>
        /// Collects runes from every equipped item and keeps one per rune Id. Stats are applied
        /// only when Add accepts the rune's ability, and PartyChanged runs at the end because
        /// mana-related abilities may have changed.
        /// </summary>
        internal void ApplyRunes(Game game, Player player)
        {
            Item[] items = player.Inventory.GetEquip().Values.ToArray();

            List<RuneData> data = items.SelectMany(f => f.AttachedRunes).ToList();
            // Runes Id 5 at upgrades 3 and 8 leave the upgrade-8 rune; on a tie the first one met
            // is kept, because the comparison is strict.
            List<RuneData> list = data
              // Group by id
              .GroupBy(x => x.Id)
              // Take the max from each group
              .Select(g => g.Aggregate((a, x) => x.Upgrade > a.Upgrade ? x : a))
              // Collect results to list
              .ToList();

            foreach (var rune in list)
            {
                ItemData iData = DbManager.FindItem(rune.Id);
                if (iData == null)
                    continue;

                // Upgrades fall into tiers of five: upgrade 7 gives tier 2, so values[1] is used;
                // upgrade 5 still gives tier 1. Upgrade 0 is treated as tier 1.
                int tierIndex = Math.Max(1, (int)Math.Ceiling(rune.Upgrade / 5F));
                int index = rune.Upgrade - ((int)Math.Ceiling(rune.Upgrade / 5F) - 1) * 5;
                var equip = player.Inventory.GetEquipItem(EquipSlot.Weapon);

                // Runes carrying these two ability Ids are skipped unless the weapon slot holds a
                // shield or a sword respectively.
                if (rune.AbilityId == 10030 && equip.Data.equipType1 != EquipType.Shield.ToString())
                {
                    continue;
                }
                else if (rune.AbilityId == 10029 && equip.Data.equipType1 != EquipType.Sword.ToString())
                {
                    continue;
                }

                // A rejected Add adds no stats, so a rune whose ability is already held at a
                // higher level gives no bonus.
                if (Add(new Ability(game, rune.AbilityId, rune.Upgrade)))
                    ApplyRuneStats(player, iData.values[tierIndex - 1], rune.Upgrade);
            }

            PartyChanged();
        }

        /// <summary>
        /// Adds each per-upgrade stat multiplied by the upgrade, truncating integer stats toward
        /// zero: str 1.5 at upgrade 3 gives 4.5, which adds 4. atkRate is subtracted rather than
        /// added, and atk raises Strength, Dexterity and Magic alike.
        /// </summary>
        private void ApplyRuneStats(Player player, ItemStats stat, int upgrade)
        {
            player.Inventory.InventoryStats.Accuracy += (int)(stat.acc * upgrade);
            player.Inventory.InventoryStats.Agility += (int)(stat.agi * upgrade);
            player.Inventory.InventoryStats.Strength += (int)(stat.str * upgrade);
            player.Inventory.InventoryStats.Dexterity += (int)(stat.dex * upgrade);
            player.Inventory.InventoryStats.Magic += (int)(stat.mag * upgrade);
            player.Inventory.InventoryStats.Defense += (int)(stat.def * upgrade);
            player.Inventory.InventoryStats.MaxHp += (int)(stat.hp * upgrade);
            player.Inventory.InventoryStats.MaxMp += (int)(stat.mp * upgrade);
            player.Inventory.InventoryStats.Speed += (stat.speed * upgrade);
            player.Inventory.InventoryStats.Block += (stat.block * upgrade);
            player.Inventory.InventoryStats.CritChance += stat.critX * upgrade;
            player.Inventory.InventoryStats.CritMultiplier += stat.critY * upgrade;
            player.Inventory.InventoryStats.AttackRate -= (int)(stat.atkRate * upgrade);
            player.Inventory.InventoryStats.Strength += (int)(stat.atk * upgrade);
            player.Inventory.InventoryStats.Dexterity += (int)(stat.atk * upgrade);
            player.Inventory.InventoryStats.Magic += (int)(stat.atk * upgrade);

            // A weapon multiplier applies only when the weapon's two equip types match. Each
            // listed bonus is then added once more in full, plus the bonus times rate rounded up:
            // def 10 with wpn 0.5 at upgrade 2 gives rate 1 and adds 10 + 10 = 20.
            if (stat.wpn > 0)
            {
                Item item = player.Inventory.GetEquip()[EquipSlot.Weapon];
                if (item.Data.equipType1 == item.Data.equipType2)
                {
                    float rate = stat.wpn * upgrade;
                    item.Data.bonus.TryGetValue("acc", out float acc);
                    item.Data.bonus.TryGetValue("agi", out float agi);
                    item.Data.bonus.TryGetValue("block", out float block);
                    item.Data.bonus.TryGetValue("critX", out float critX);
                    item.Data.bonus.TryGetValue("critY", out float critY);
                    item.Data.bonus.TryGetValue("def", out float def);
                    item.Data.bonus.TryGetValue("dex", out float dex);
                    item.Data.bonus.TryGetValue("mag", out float mag);
                    item.Data.bonus.TryGetValue("hp", out float hp);
                    item.Data.bonus.TryGetValue("mp", out float mp);
                    item.Data.bonus.TryGetValue("speed", out float speed);
                    item.Data.bonus.TryGetValue("str", out float str);
                    item.Data.bonus.TryGetValue("atk", out float atk);
                    item.Data.bonus.TryGetValue("armor", out float armor);

                    player.Inventory.InventoryStats.Defense += (int)def + (int)Math.Ceiling(def * rate);
                    player.Inventory.InventoryStats.Strength += (int)str + (int)Math.Ceiling(str * rate);
                    player.Inventory.InventoryStats.Magic += (int)mag + (int)Math.Ceiling(mag * rate);
                    player.Inventory.InventoryStats.Dexterity += (int)dex + (int)Math.Ceiling(dex * rate);
                    player.Inventory.InventoryStats.MaxHp += (int)hp + (int)Math.Ceiling(hp * rate);
                    player.Inventory.InventoryStats.MaxMp += (int)mp + (int)Math.Ceiling(mp * rate);
                    player.Inventory.InventoryStats.CritChance += critX + (critX * rate);
                    player.Inventory.InventoryStats.CritMultiplier += critY + (critY * rate);
                    player.Inventory.InventoryStats.Block += block + (block * rate);
                }
            }
        }

        /// <summary>
        /// Recomputes the mana bonus that depends on party size. The old bonus is always taken off
        /// BonusMP first, so repeated calls do not stack.
        /// </summary>
        public void PartyChanged()
        {
            Player player = Character as Player;
            if (player != null)
            {
                player.Stats.BonusMP -= _supportMp;
                
                if (Has(10060))
                {
                    int memberCount = player.Party.GetMembers().Count;
                    if (memberCount > 1)
                    {
                        // Indexed by memberCount - 1, so 2 members give 0.25, 3 give 0.6 and 4
                        // give 1.
                        float[] multipliers = new float[] { 0, 0.25f, 0.6f, 1f };
                        RuneData data = player.Inventory.GetEquipRune(10060);
                        // Without the rune the old bonus stays subtracted and is forgotten, so a
                        // later call does not subtract it again.
                        if (data == null)
                        {
                            _supportMp = 0;
                            return;
                        }

                        ItemData iData = DbManager.FindItem(data.Id);
                        int index = Math.Max(1, (int)Math.Ceiling(data.Upgrade / 5F));
                        float val = iData.values[index - 1].val * data.Upgrade;
                        // Scales the mana that excludes bonuses and never gives less than the
                        // upgrade. For example, Mp 100 and BonusMP 20 with 3 members and val 0.5
                        // give 80 × 0.6 × 0.5 = 24, and at upgrade 4 the result is max(24, 4) =
                        // 24.
                        _supportMp = (int)Math.Max((player.Stats.Mp - player.Stats.BonusMP) * multipliers[memberCount - 1] * val, data.Upgrade);
                    }
                    else
                    {
                        _supportMp = 0;
                        // Alone, the bonus is gone, so current Mp is clamped down to MaxMp.
                        if (player.Stats.Mp > player.Stats.MaxMp)
                            player.Stats.Mp = (int)player.Stats.MaxMp;
                    }
                }
                else _supportMp = 0;

                player.Stats.BonusMP += _supportMp;
            }
        }

        /// <summary>
        /// Items are checked from the highest Id down and the first one found wins. Ids 24004 to
        /// 24015 give capacities 1 to 12, and having none of them also gives 1.
        /// </summary>
        public void SetSpellCapacity(Player player)
        {
            if (player.Inventory.HasItem(24015))
                player.Stats.SpellCapacity = 12;
            else if (player.Inventory.HasItem(24014))
                player.Stats.SpellCapacity = 11;
            else if (player.Inventory.HasItem(24013))
                player.Stats.SpellCapacity = 10;
            else if (player.Inventory.HasItem(24012))
                player.Stats.SpellCapacity = 9;
            else if (player.Inventory.HasItem(24011))
                player.Stats.SpellCapacity = 8;
            else if (player.Inventory.HasItem(24010))
                player.Stats.SpellCapacity = 7;
            else if (player.Inventory.HasItem(24009))
                player.Stats.SpellCapacity = 6;
            else if (player.Inventory.HasItem(24008))
                player.Stats.SpellCapacity = 5;
            else if (player.Inventory.HasItem(24007))
                player.Stats.SpellCapacity = 4;
            else if (player.Inventory.HasItem(24006))
                player.Stats.SpellCapacity = 3;
            else if (player.Inventory.HasItem(24005))
                player.Stats.SpellCapacity = 2;
            else if (player.Inventory.HasItem(24004))
                player.Stats.SpellCapacity = 1;
            else
                player.Stats.SpellCapacity = 1;
        }
    }

    /// <summary>
    /// One learned ability or spell, usable as a quick item; its data comes from the database by
    /// Id.
    /// </summary>
    public class Ability : IQuickItem
    {
        public short Id { get; set; }
        public short Level { get; set; } = 0;
        public string ClassName { get; set; }
        public AbilityData Data { get; set; }
        public short MaxLevel { get; set; }
        public bool Active { get; set; }
        public float Value { get; set; }
        /// <summary>
        /// The data's cool value multiplied by 1000.
        /// </summary>
        public int Time => (Data.cool * 1000);
        public bool ActivateOnClick { get; internal set; }
        public int Cooldown { get; internal set; }

        Game _game;

        public Ability(Game game, short abilityId, short level)
        {
            _game = game;
            Id = abilityId;
            Level = level;
            // If no ability data matches the Id, spell data is tried next.
            AbilityData data = DbManager.FindAbility(Id);

            if (data == null)
                data = DbManager.FindSpell(Id);

            MaxLevel = data.maxLevel;
            ClassName = data.className;
            Value = data.value;
            Data = data;
            ActivateOnClick = data.click;
        }

        /// <summary>
        /// Checks equipment first: the player's weapon type or the weapon slot item's type must be
        /// in Data.equip. Conditions 8012 and 8013 cancel any match.
        /// </summary>
        public bool Activate()
        {
            FenmevanGame game = (FenmevanGame)_game;
            Player player = Account.Instance.Player;
            var item = player.Inventory.GetItem(EquipSlot.Weapon);
            bool equipValid = false;

            // An empty list asks for no equipment, as AbilityData.equip says.
            if (Data.equip == null || Data.equip.Length == 0)
                equipValid = true;
            else if (Data.equip.Contains((int)player.WeaponType))
                equipValid = true;
            else if (Data.equip.Contains((int)item.EquipType) && item.EquipType != EquipType.None)
                equipValid = true;

            if (player.Conditions.Has(8012) || player.Conditions.Has(8013))
                equipValid = false;

            if (equipValid)
            {
                // Ensure only one spell is active and cast
                var spells = player.Abilities.GetActiveList();
                // When an ability is already active, the cast is only toggled on the HUD. No mana
                // is checked, nothing is sent, and the result is true.
                if (spells.Length != 0)
                {
                    game.GameControls.ToggleSpell(Id);

                    return true;
                }
                else
                {
                    // Not enough mana pulses the mana bar and sends nothing.
                    if (Account.Instance.Player.Stats.Mp < Data.mana)
                    {
                        game.GameControls.ManaBar.StartPulse();
                        return false;
                    }

                    // Sending comes before Toggle, so the server is told before the ability is
                    // marked active.
                    CharacterSend.CP_ACTIVATE_SKILL(this);

                    Account.Instance.Player.Abilities.Toggle(Id);

                    game.GameControls.ToggleSpell(Id);
                }
            }
            else
                game.GameControls.HudText = DbManager.FindMessage("InvalidEquip");

            // The cast path also reaches this line, so the result is true only in the branch where
            // an ability was already active.
            return false;
        }

        /// <summary>
        /// Returns the atlas region named by Data.image, or null when the data has no image.
        /// </summary>
        public MonoGame.Extended.TextureAtlases.TextureRegion2D GetImage()
        {
            if (!string.IsNullOrEmpty(Data.image))
                return GameConfig.Atlas.GetRegion(Data.image);

            return null;
        }
    }
}
