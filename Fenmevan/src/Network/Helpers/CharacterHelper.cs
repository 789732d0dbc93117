/*
 * Decodes server packets into client-side objects: character lists, a loaded hero's position,
 * stats, inventory, friends, quests, settings, session values, purchases, offenses, abilities,
 * monsters and NPCs. Every method reads its fields from a Packet in a fixed order, and each read
 * moves on to the next field, so a method must be called when the packet is at its section.
 * Changing the size or order of any read shifts every field after it. GetCharacters calls the
 * Player overload of GetCharacterAppearances once per record. Objects that need a Game all get the
 * shared static Game property.
 */
using Fenmevan.Database;
using Fenmevan.Entities.Components;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Fenmevan.Network.Helpers
{
    public static class CharacterHelper
    {
        /// <summary>
        /// Shared Game handed to every Player, HeroAppearance, Ability and Monster built here, so
        /// it has to be assigned before any of these methods run.
        /// </summary>
        public static Game Game { get; set; }
        /// <summary>
        /// Builds the character-select list and throws if the packet's account id differs from
        /// Account.Instance.Id. A count of zero returns an empty array, and the count byte caps the
        /// list at 255 characters.
        /// </summary>
        public static Player[] GetCharacters(Packet packet)
        {
            long accountId = packet.GetLong();
            if (accountId != Account.Instance.Id) throw new Exception("Account ID does not match ");

            byte exitFlag = packet.GetByte();

            byte charWritten = packet.GetByte();

            // Skips 15 bytes so the first character record starts at the right offset.
            packet.GetBin(15);

            Player[] characters = new Player[charWritten];
            for (int i = 0; i < charWritten; i++)
            {
                // Each record is read by GetCharacterAppearances straight after the previous one,
                // so records must be laid out back to back.
                characters[i] = new Player(Game, true);
                GetCharacterAppearances(packet, characters[i]);
            }

            return characters;
        }
        /// <summary>
        /// Fills the passed hero in place and returns it, or returns null when the start byte is
        /// not 181. In that case Index has already been overwritten and the rest of the section has
        /// not been read.
        /// </summary>
        public static Player LoadCharacter(Packet packet, Player hero)
        {
            hero.Index = packet.GetByte();

            byte startFlag = packet.GetByte();
            if (startFlag != 181) return null;

            hero.MapId = packet.GetShort();
            hero.Channel = packet.GetShort();

            // Coordinates arrive as single bytes scaled by 20, so bytes 3 and 7 give the position
            // (60, 140). Z and direction are taken unscaled.
            hero.Position = new Vector2(packet.GetByte() * 20, packet.GetByte() * 20);
            hero.Z = packet.GetByte();
            hero.SetDirection((Direction)packet.GetByte());

            // The second coordinate triple and direction are still read, which keeps the read
            // position aligned for whatever follows in the packet.
            Position end = new Position(packet.GetByte() * 20, packet.GetByte() * 20, packet.GetByte());
            Direction dir = (Direction)packet.GetByte();

            return hero;
        }
        /// <summary>
        /// Reads one character-select record into an existing Player: name in 12 characters, team
        /// name in 16, id, index, last-played time as ticks, level, quest line, then the
        /// appearance. It also marks the entity as a Player.
        /// </summary>
        public static void GetCharacterAppearances(Packet packet, Player hero)
        {
            hero.Name = packet.GetString(12);
            hero.TeamName = packet.GetString(16);

            hero.Id = packet.GetLong();
            hero.Index = packet.GetByte();

            // The long is passed to the DateTime constructor, so it is read as a tick count.
            hero.LastPlayed = new DateTime(packet.GetLong());

            hero.Level = packet.GetShort();
            hero.QuestLine = (Const.QuestEnum)packet.GetByte();

            HeroAppearance appear = new HeroAppearance(Game);
            appear.Gender = (Const.Gender)packet.GetByte();
            // SetFromPacket reads whatever follows the gender byte, so gender has to be set and
            // consumed first.
            appear.SetFromPacket(packet);
            hero.Appearance = appear;
            hero.EntityType = Const.EntityType.Player;
        }
        /// <summary>
        /// Reads the same gender-plus-appearance tail as the overload above, without the player
        /// header fields, and returns a new appearance.
        /// </summary>
        public static HeroAppearance GetCharacterAppearances(Packet packet)
        {
            HeroAppearance appear = new HeroAppearance(Game);
            appear.Gender = (Const.Gender)packet.GetByte();
            appear.SetFromPacket(packet);
            return appear;
        }
        /// <summary>
        /// Although this is an extension on an account, it writes to Account.Instance and not to
        /// the account it is called on.
        /// </summary>
        public static void GetAccountVars(this Account account, Packet packet)
        {
            Account.Instance.Nummus = packet.GetShort();
            Account.Instance.Achievements.Set(packet);
        }
        /// <summary>
        /// Reads six ints (max and current exp, hp, mp), nine shorts for attributes and points, one
        /// byte for spell capacity and a float for speed, in that order.
        /// </summary>
        public static void GetStats(this ICharacter character, Packet packet)
        {
            character.Stats.MaxExp = packet.GetInt();
            character.Stats.Exp = packet.GetInt();
            character.Stats.MaxHp = packet.GetInt();
            character.Stats.Hp = packet.GetInt();
            character.Stats.MaxMp = packet.GetInt();
            character.Stats.Mp = packet.GetInt();
            character.Stats.Strength = packet.GetShort();
            character.Stats.Defense = packet.GetShort();
            character.Stats.Magic = packet.GetShort();
            character.Stats.Agility = packet.GetShort();
            character.Stats.Accuracy = packet.GetShort();
            character.Stats.Dexterity = packet.GetShort();
            character.Stats.StatPoints = packet.GetShort();
            character.Stats.VitalityPoints = packet.GetShort();
            character.Stats.SpellPoints = packet.GetShort();
            character.Stats.SpellCapacity = packet.GetByte();
            character.Speed = packet.GetFloat();
        }
        /// <summary>
        /// Reads bag items first, then equipped items, and recalculates equipment effects once at
        /// the end. For each item the DbManager entry decides whether extra bytes follow.
        /// Upgradable items carry an upgrade level byte, and slotted ones also carry a rune count
        /// and 4 bytes per rune. For example, an upgradable slotted item with 2 runes adds 1 + 1 +
        /// 2×4 = 10 bytes.
        /// </summary>
        public static void GetInventory(this Player character, Packet packet)
        {
            character.Inventory.MaxWeight = packet.GetShort();
            short itemCount = packet.GetShort();
            for (int i = 0; i < itemCount; i++)
            {
                int id = packet.GetInt();
                short itemId = packet.GetShort();
                int itemCount2 = packet.GetInt();
                byte upgradeLevel = 0;
                ItemData data = DbManager.FindItem(itemId);
                List<RuneData> runes = new List<RuneData>();
                if (data.IsUpgradable)
                {
                    upgradeLevel = packet.GetByte();
                    // Slot data is looked for only inside the upgradable branch, so an item
                    // flagged slotted but not upgradable reads no rune bytes.
                    if (data.IsSlotted)
                    {
                        byte runeSlots = packet.GetByte();
                        for (int rs = 0; rs < runeSlots; rs++)
                        {
                            short runeId = packet.GetShort();
                            byte efficiency = packet.GetByte();
                            bool unlocked = packet.GetBool();
                            runes.Add(new RuneData(runeId, efficiency, unlocked));
                        }
                    }
                }
                // The new-item flag comes after any upgrade or rune bytes, whatever the item's
                // type.
                bool newItem = packet.GetBool();
                Item item = character.Inventory.Add(id, itemId, itemCount2, upgradeLevel, runes, newItem);
            }

            short equipCount = packet.GetShort();
            for (int i = 0; i < equipCount; i++)
            {
                int id = packet.GetInt();
                short itemId = packet.GetShort();
                byte upgradeLevel = 0;
                ItemData data = DbManager.FindItem(itemId);
                List<RuneData> runes = new List<RuneData>();
                if (data.IsUpgradable)
                {
                    upgradeLevel = packet.GetByte();
                    if (data.IsSlotted)
                    {
                        byte runeSlots = packet.GetByte();
                        for (int rs = 0; rs < runeSlots; rs++)
                        {
                            short runeId = packet.GetShort();
                            byte efficiency = packet.GetByte();
                            bool unlocked = packet.GetBool();
                            runes.Add(new RuneData(runeId, efficiency, unlocked));
                        }
                    }
                }
                bool newItem = packet.GetBool();
                var equipFlag = (Const.EquipSlot)packet.GetByte();
                // Equipped entries carry no count and are added with a quantity of 1, then moved
                // into their slot with the flag set to false.
                Item item = character.Inventory.Add(id, itemId, 1, upgradeLevel, runes, newItem);
                character.Inventory.Equip(equipFlag, id, false);
            }

            // Called once after all equips so the change handling runs a single time, not once per
            // item.
            character.Inventory.OnEquipChanged();
        }
        /// <summary>
        /// Friends arrive as one comma-separated string of name and flag pairs, and the loop runs
        /// for the count field, not the string's length. With count 2, "a,1,b,0" stores a as true
        /// and b as false. A repeated name keeps the last flag because the dictionary indexer
        /// overwrites it.
        /// </summary>
        public static void GetFriends(this Player character, Packet packet)
        {
            short friendCount = packet.GetShort();
            if (friendCount > 0)
            {
                string friendString = packet.GetString();
                string[] friends = friendString.Split(',');
                for (int i = 0; i < friendCount; i++) character.FriendList[friends[i * 2]] = friends[i * 2 + 1] == "1";
            }
        }
        /// <summary>
        /// Appends current quest ids, then completed ids, each list prefixed by a short count.
        /// Existing entries are not cleared first.
        /// </summary>
        public static void GetQuests(this Player character, Packet packet)
        {
            short currentQuestCount = packet.GetShort();
            for (int i = 0; i < currentQuestCount; i++) character.Quests.CurrentQuests.Add(packet.GetShort());

            short completedCount = packet.GetShort();
            for (int i = 0; i < completedCount; i++) character.Quests.CompletedQuests.Add(packet.GetShort());
        }
        /// <summary>
        /// Replaces the quick-slot array with a new one sized by the count byte. Each slot is built
        /// with its array index, then takes a type byte, an object int and a visibility flag.
        /// </summary>
        public static void LoadSettings(this Player character, Packet packet)
        {
            character.Settings.PvPMode = (Const.PvPModeSetting)packet.GetByte();
            character.Settings.Scaling = (Const.ScalingEnum)packet.GetByte();
            byte settingCount = packet.GetByte();
            character.Settings.Slots = new QuickSlot[settingCount];
            for (int i = 0; i < settingCount; i++)
            {
                character.Settings.Slots[i] = new QuickSlot(i);
                character.Settings.Slots[i].SlotType = packet.GetByte();
                character.Settings.Slots[i].ObjId = packet.GetInt();
                character.Settings.Slots[i].Visible = packet.GetBool();
            }
        }
        /// <summary>
        /// The int is an offset from the client's current time, so a value of 30 sets LastPkPoint
        /// 30 seconds from now. The two reset times are absolute tick counts.
        /// </summary>
        public static void LoadSessionVars(this Player character, Packet packet)
        {
            character.Settings.PkPoints = packet.GetShort();
            Const.PvpType type = (Const.PvpType)packet.GetByte();
            character.Settings.LastPkPoint = DateTime.Now + TimeSpan.FromSeconds(packet.GetInt());
            character.Settings.SpellResetTime = new DateTime(packet.GetLong());
            character.Settings.StatResetTime = new DateTime(packet.GetLong());
            // Each of the four PvP types maps to one emote, and any other type leaves the current
            // emote unchanged.
            if (type == Const.PvpType.Abuser) character.SetEmote(Const.EmoteType.SkullAbuser, false, false);
            else if (type == Const.PvpType.Defense) character.SetEmote(Const.EmoteType.Shield, false, false);
            else if (type == Const.PvpType.Pk) character.SetEmote(Const.EmoteType.Skull, false, false);
            else if (type == Const.PvpType.PK_Defender) character.SetEmote(Const.EmoteType.Helper, false, false);
        }
        /// <summary>
        /// The refund count is read before the purchase list. Each purchase takes 25 bytes: two
        /// longs, three shorts and two bools. The whole list is handed over at once through
        /// SetPurchases.
        /// </summary>
        public static void LoadPurchases(this Account account, Packet packet)
        {
            List<Purchase> purchases = new List<Purchase>();
            account.Purchases.RefundCount = packet.GetByte();
            short purchaseCount = packet.GetShort();
            for (int i = 0; i < purchaseCount; i++)
            {
                long transactionId = packet.GetLong();
                long date = packet.GetLong();
                PurchaseIndex refundKey = (PurchaseIndex)packet.GetShort();
                short sku = packet.GetShort();
                short nummus = packet.GetShort();
                bool cosmetics = packet.GetBool();
                bool pack = packet.GetBool();
                purchases.Add(new Purchase(transactionId, date, refundKey, sku, nummus, cosmetics, pack));
            }
            account.Purchases.SetPurchases(purchases.ToArray());
        }
        /// <summary>
        /// Each offense is appended with id 0, the infraction fixed to Swearing and the text fields
        /// empty. Only the type, name, time, amount and applied flag come from the packet.
        /// </summary>
        public static void GetRapSheet(this Account account, Packet packet)
        {
            short mercyCount = packet.GetShort();
            for (int i = 0; i < mercyCount; i++)
            {
                Const.Punishment type = (Const.Punishment)packet.GetByte();
                string name = packet.GetString(12);
                // The time arrives as an int and is converted by the ToDateTime extension, not
                // read as ticks.
                DateTime time = packet.GetInt().ToDateTime();
                int amount = packet.GetInt(); 
                bool isApplied = packet.GetBool();
                account.RapSheet.Add(new Offense(0, account.Id, name, type, Const.Infraction.Swearing, time, amount, string.Empty, string.Empty, isApplied, string.Empty, string.Empty));
            }
        }
        /// <summary>
        /// Adds abilities from id and level pairs, 3 bytes each, after a byte count. Nothing is
        /// removed, so calling it twice duplicates entries.
        /// </summary>
        public static void GetAbilities(this ICharacter character, Packet packet)
        {
            byte passiveCount = packet.GetByte();
            for (int i = 0; i < passiveCount; i++)
            {
                short passiveId = packet.GetShort();
                byte passiveLevel = packet.GetByte();
                Ability passive = new Ability(Game, passiveId, passiveLevel);
                character.Abilities.Add(passive);
            }
        }
        /// <summary>
        /// Same layout as abilities plus a cooldown byte that is multiplied by 1000, so 5 becomes a
        /// Cooldown of 5000.
        /// </summary>
        public static void GetSpells(this ICharacter character, Packet packet)
        {
            byte spellCount = packet.GetByte();
            for (int i = 0; i < spellCount; i++)
            {
                short spellId = packet.GetShort();
                byte spellLevel = packet.GetByte();
                byte cdr = packet.GetByte();
                Ability spell = new Ability(Game, spellId, spellLevel);
                spell.Cooldown = cdr * 1000;
                character.Abilities.Add(spell);
            }
        }
        /// <summary>
        /// Builds a monster from its spawn record. Hp is capped at MaxHp, so a sent Hp of 120 with
        /// MaxHp 100 becomes 100.
        /// </summary>
        internal static Monster LoadMonster(Packet packet)
        {
            short monsterId = packet.GetShort();
            int monsterUid = packet.GetInt();
            string name = packet.GetString(12);
            byte level = packet.GetByte();
            Const.EntityType type = (Const.EntityType)packet.GetByte();
            Monster monster = new Monster(monsterId, monsterUid, name, level, type, Game);
            monster.EntityType = type;
            monster.Position = new Vector2(packet.GetByte() * 20, packet.GetByte() * 20);
            monster.Z = packet.GetByte();
            monster.Direction = ((Direction)packet.GetByte()).ToVector();
            monster.Stats.MaxHp = packet.GetInt();
            monster.Stats.Hp = Math.Min(monster.Stats.MaxHp, packet.GetInt());
            monster.Level = packet.GetShort();
            Const.AttackType attackType = (Const.AttackType)packet.GetByte();
            monster.WeaponType = Const.EquipType.None;
            // Speed is sent as a short scaled by 100, so 150 gives 1.5.
            monster.Speed = packet.GetShort() / 100f;
            bool appear = Convert.ToBoolean(packet.GetByte());
            if (appear) monster.SetAnimation(AnimationComponent.AnimationState.Appearing);
            monster.Size = packet.GetByte();
            // The cast assumes the monster's appearance is a CharacterAppearance so that the size
            // byte can be applied to it.
            var mAppearance = monster.Appearance as CharacterAppearance;
            mAppearance.SetSize(monster.Size);
            monster.SetHidden(packet.GetBool());
            return monster;
        }
        /// <summary>
        /// Same leading layout as LoadMonster, but Hp is taken as sent without the cap, and there
        /// is no size or hidden field.
        /// </summary>
        internal static Monster LoadNPC(Packet packet)
        {
            short monsterId = packet.GetShort();
            int monsterUid = packet.GetInt();
            string name = packet.GetString(12);
            byte level = packet.GetByte();
            Const.EntityType type = (Const.EntityType)packet.GetByte();
            Monster monster = new Monster(monsterId, monsterUid, name, level, type, Game);
            monster.EntityType = type;
            monster.Position = new Vector2(packet.GetByte() * 20, packet.GetByte() * 20);
            monster.Z = packet.GetByte();
            monster.Direction = ((Direction)packet.GetByte()).ToVector();
            monster.Stats.MaxHp = packet.GetInt();
            monster.Stats.Hp = packet.GetInt();
            monster.Level = packet.GetShort();
            Const.AttackType attackType = (Const.AttackType)packet.GetByte();
            monster.WeaponType = Const.EquipType.None;
            monster.Speed = packet.GetShort() / 100f;
            bool appear = Convert.ToBoolean(packet.GetByte());
            if (appear) monster.SetAnimation(AnimationComponent.AnimationState.Appearing);
            // A level byte of 255 means 11 more bytes follow: part and colour pairs for body,
            // legs, torso, hair and back, then an accessory part with no colour. These replace the
            // monster's appearance. Any other level keeps the appearance set by the Monster
            // constructor.
            if (level == 255)
            {
                HeroAppearance hAppear = new HeroAppearance(Game);
                hAppear.HeroPart[(int)HeroPartIndex.Body] = packet.GetByte();
                hAppear.HeroPartColor[(int)HeroPartIndex.Body] = packet.GetByte();
                hAppear.HeroPart[(int)HeroPartIndex.Legs] = packet.GetByte();
                hAppear.HeroPartColor[(int)HeroPartIndex.Legs] = packet.GetByte();
                hAppear.HeroPart[(int)HeroPartIndex.Torso] = packet.GetByte();
                hAppear.HeroPartColor[(int)HeroPartIndex.Torso] = packet.GetByte();
                hAppear.HeroPart[(int)HeroPartIndex.Hair] = packet.GetByte();
                hAppear.HeroPartColor[(int)HeroPartIndex.Hair] = packet.GetByte();
                hAppear.HeroPart[(int)HeroPartIndex.Back] = packet.GetByte();
                hAppear.HeroPartColor[(int)HeroPartIndex.Back] = packet.GetByte();
                hAppear.HeroPart[(int)HeroPartIndex.Accessory] = packet.GetByte();
                monster.Appearance = hAppear;
            }
            return monster;
        }
    }
}
