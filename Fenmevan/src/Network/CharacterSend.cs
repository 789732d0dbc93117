/*
 * Builds the client's outgoing requests to the game server: each static method creates a Packet
 * for one PacketDefinitions code, writes its fields in a fixed order and sends it at once through
 * FenmevanClient.Channel. The order and width of the fields written here are the wire format, so
 * any change must be matched by the server's reader for that code. Most methods only serialize
 * their arguments. CP_MOVE_PC and CP_ROTATE turn a vector into a Direction, and CP_USE_ITEM reads
 * and updates the player's state in Account.Instance around the send. No method waits for or
 * returns a reply.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Database;
using Fenmevan.Entities.Components;
using Fenmevan.Entities.Helpers;
using Fenmevan.Entities.Systems;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network.Chat;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Network
{
    public class CharacterSend
    {
        /// <summary>
        /// Move PC only by 1
        /// </summary>
        /// <param name="position"></param>
        /// <param name="vector"></param>
        public static void CP_MOVE_PC(Position position, Vector2 vector)
        {
            // Direction starts as Idle, so a zero vector sends nothing. The Y tests run after the
            // X tests and overwrite them, so a diagonal resolves to the vertical. For example,
            // vector (1, -1) first sets East and then North, and North is sent.
            Direction dir = Direction.Idle;
            if (vector.X > 0)
                dir = Direction.East;
            if (vector.X < 0)
                dir = Direction.West;

            if (vector.Y > 0)
                dir = Direction.South;
            if (vector.Y < 0)
                dir = Direction.North;

            if (dir != Direction.Idle)
            {
                // Coordinates are divided by 20 with integer division, which truncates: (105, 47)
                // becomes (5, 2). Z is carried over but never written to the packet.
                position = new Position(position.X / 20, position.Y / 20, position.Z);

                Packet packet = new Packet(PacketDefinitions.CP_MOVE_PC);
                // Each reduced coordinate is cast to byte, so values above 255 wrap; a value of
                // 300 is sent as 44.
                packet.PutByte((byte)position.X);
                packet.PutByte((byte)position.Y);
                packet.PutByte((byte)dir);
                FenmevanClient.Channel.SendPacket(packet);
            }
        }
        public static void CP_EMOTE(EmoteType emoteType)
        {
            Packet packet = new Packet(PacketDefinitions.CP_EMOTE);
            packet.PutByte((byte)emoteType);
            FenmevanClient.Channel.SendPacket(packet);
        }
        public static void CP_INC_STAT(StatIndex stat, short value)
        {
            Packet packet = new Packet(PacketDefinitions.CP_INC_STAT);
            packet.PutByte((byte)stat);
            packet.PutShort(value);
            FenmevanClient.Channel.SendPacket(packet);
        }       
        /// <summary>
        /// The target is identified by its handle followed by its EntityType as one byte.
        /// CP_SET_TARGET uses the same layout under a different code.
        /// </summary>
        public static void CP_ATTACK(int handle, EntityType pcType)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ATTACK);
            packet.PutInt(handle);
            packet.PutByte((byte)pcType);
            FenmevanClient.Channel.SendPacket(packet);
        }
        internal static void CP_ACTIVATE_SKILL(Ability ability)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ACTIVATE_SKILL);
            packet.PutShort(ability.Id);
            FenmevanClient.Channel.SendPacket(packet);
        }      
        /// <summary>
        /// Unlike CP_MOVE_PC, the position is not divided by 20 before the byte casts, so callers
        /// pass values already in the range the server expects; anything above 255 wraps.
        /// </summary>
        internal static void CP_ACTIVATE_SKILL_POS(Ability ability, Vector2 position)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ACTIVATE_SKILL_POS);
            packet.PutShort(ability.Id);

            packet.PutByte((byte)position.X);
            packet.PutByte((byte)position.Y);
            FenmevanClient.Channel.SendPacket(packet);
        }
        public static void CP_OPEN_LOOT(Loot loot)
        {
            Packet packet = new Packet(PacketDefinitions.CP_OPEN_LOOT);
            packet.PutInt(loot.Handle);
            FenmevanClient.Channel.SendPacket(packet);
        }
        public static void CP_CLOSE_LOOT(Loot loot)
        {
            Packet packet = new Packet(PacketDefinitions.CP_CLOSE_LOOT);
            packet.PutInt(loot.Handle);
            FenmevanClient.Channel.SendPacket(packet);
        }
        /// <summary>
        /// Items are listed by Id, not WorldId, after a one-byte count. More than 255 items would
        /// wrap the count and leave it out of step with the entries that follow it.
        /// </summary>
        public static void CP_LOOT_ITEMS(Loot loot)
        {
            Packet packet = new Packet(PacketDefinitions.CP_LOOT_ITEMS);
            packet.PutInt(loot.Handle);
            packet.PutByte((byte)loot.Items.Length);
            foreach(Item item in loot.Items)
            {
                packet.PutInt(item.Id);
                packet.PutInt(item.Amount);
            }
            FenmevanClient.Channel.SendPacket(packet);
        }
        /// <summary>
        /// Horizontal components take priority here, the opposite of CP_MOVE_PC, so (1, -1) sends
        /// East. Only the signs of the components matter, not their size.
        /// </summary>
        internal static void CP_ROTATE(Vector2 direction)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ROTATE);
            if (direction.X < 0)
                packet.PutByte((byte)Direction.West);
            else if (direction.X > 0)
                packet.PutByte((byte)Direction.East);
            else if (direction.Y < 0)
                packet.PutByte((byte)Direction.North);
            else if (direction.Y > 0)
                packet.PutByte((byte)Direction.South);
            FenmevanClient.Channel.SendPacket(packet);
        }
        /// <summary>
        /// Equipment is addressed by the item's WorldId, and the slot goes as one EquipSlot byte.
        /// </summary>
        public static void CP_EQUIP_ITEM(Item item, EquipSlot slot)
        {
            Packet packet = new Packet(PacketDefinitions.CP_EQUIP_ITEM);
            packet.PutInt(item.WorldId);
            packet.PutByte((byte)slot);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// These checks run against the client's own copy of the player's stats before anything is
        /// sent. For an item with Time above 0 and one of the first three listed ids, nothing is
        /// sent while Hp is at MaxHp. The next three ids are held back the same way while Mp is at
        /// MaxMp. For example, id 18001 at Hp 100 of 100 returns early, while Hp 99 of 100 goes on.
        /// </summary>
        internal static void CP_USE_ITEM(Item item, short amount = 1)
        {			
            if (item.Time > 0 && (item.Id == 18001 || item.Id == 18002 || item.Id == 18003) && !(Account.Instance.Player.Stats.Hp < Account.Instance.Player.Stats.MaxHp))
                return;
            if (item.Time > 0 && (item.Id == 18015 || item.Id == 18016 || item.Id == 18017) && !(Account.Instance.Player.Stats.Mp < Account.Instance.Player.Stats.MaxMp))
                return;

            // An item with an Amount of 0 or less is not sent. The amount defaults to 1 and is
            // written as a short.
            if (item.Amount > 0)
            {
                Packet packet = new Packet(PacketDefinitions.CP_USE_ITEM);
                packet.PutInt(item.WorldId);
                packet.PutShort(amount);
                FenmevanClient.Channel.SendPacket(packet);

                // PotTime is set locally right after sending, without waiting for the server, and
                // only if some Hp or Mp is missing at that moment. A timed item used at full Hp
                // and Mp, with an id outside the checks above, is sent but leaves PotTime alone.
                if(item.Time > 0 && (Account.Instance.Player.Stats.Hp < Account.Instance.Player.Stats.MaxHp || Account.Instance.Player.Stats.Mp < Account.Instance.Player.Stats.MaxMp))
                    Account.Instance.Player.PotTime = item.Time;

            }
        }
        public static void CP_UNEQUIP_ITEM(EquipSlot slot)
        {
            Packet packet = new Packet(PacketDefinitions.CP_UNEQUIP_ITEM);
            packet.PutByte((byte)slot);
            FenmevanClient.Channel.SendPacket(packet);
        }
        /// <summary>
        /// productId goes through the PutString overload with a width of 12, the same width
        /// CP_BEFRIEND uses for names; the token uses the plain overload.
        /// </summary>
        public static void CP_VALIDATE_PURCHASE(string productId, string purchaseToken)
        {
            Packet packet = new Packet(PacketDefinitions.CP_VALIDATE_PURCHASE);
            packet.PutString(productId, 12);
            packet.PutString(purchaseToken);
            FenmevanClient.Channel.SendPacket(packet);
        }
        internal static void CP_ACQUIRE_SPELL(short id, byte level)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ACQUIRE_SPELL);
            packet.PutShort(id);
            packet.PutByte(level);
            FenmevanClient.Channel.SendPacket(packet);
        }
        internal static void CP_LEVEL_SPELL(short id)
        {
            Packet packet = new Packet(PacketDefinitions.CP_LEVEL_SPELL);
            packet.PutShort(id);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_RESPAWN()
        {
            Packet packet = new Packet(PacketDefinitions.CP_RESPAWN);
            FenmevanClient.Channel.SendPacket(packet);
        }
        internal static void CP_REVIVE()
        {
            Packet packet = new Packet(PacketDefinitions.CP_REVIVE);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_REVIVE_POTION()
        {
            Packet packet = new Packet(PacketDefinitions.CP_REVIVE_POTION);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The time is truncated to a single byte, so 300 is sent as 44.
        /// </summary>
        internal static void CP_REVIVE_TIME(int time)
        {
            Packet packet = new Packet(PacketDefinitions.CP_REVIVE_TIME);
            packet.PutByte((byte)time);
            FenmevanClient.Channel.SendPacket(packet);
        }

        public static void CP_DESTROY_ITEM(Item item, int amount)
        {
            Packet packet = new Packet(PacketDefinitions.CP_DESTROY_ITEM);
            packet.PutInt(item.WorldId);
            packet.PutInt(amount);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_SET_TARGET(int handle, EntityType pcType)
        {
            Packet packet = new Packet(PacketDefinitions.CP_SET_TARGET);
            packet.PutInt(handle);
            packet.PutByte((byte)pcType);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_WARP_OK()
        {
            Packet packet = new Packet(PacketDefinitions.CP_WARP_OK);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_REQ_TRADE(Player character)
        {
            Packet packet = new Packet(PacketDefinitions.CP_REQ_TRADE);
            packet.PutInt(character.Handle);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The count is written as a short before the entries. Each entry carries WorldId, Id and
        /// Amount, so the server receives both identifiers for every offered item.
        /// </summary>
        internal static void CP_OFFER(List<Item> items)
        {
            Packet packet = new Packet(PacketDefinitions.CP_OFFER);
            packet.PutShort(items.Count);
            foreach(Item i in items)
            {
                packet.PutInt(i.WorldId);
                packet.PutShort(i.Id);
                packet.PutInt(i.Amount);
            }           
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_COMPLETE_TRADE()
        {
            Packet packet = new Packet(PacketDefinitions.CP_COMPLETE_TRADE);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_REQ_TRADE_CANCEL()
        {
            Packet packet = new Packet(PacketDefinitions.CP_REQ_TRADE_CANCEL);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_PC_HEAL(Player character)
        {
            Packet packet = new Packet(PacketDefinitions.CP_PC_HEAL);
            packet.PutInt(character.Handle);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The packet's layout is owned by SettingsHelper.BuildSettingsPacket; this method only
        /// sends what that call returns.
        /// </summary>
        internal static void CP_UPDATE_SETTINGS(FenmevanGame game)
        {
            var packet = SettingsHelper.BuildSettingsPacket(game);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The friend is keyed by the long id, and the name follows in the 12-wide string form.
        /// </summary>
        internal static void CP_BEFRIEND(long id, string name)
        {
            Packet packet = new Packet(PacketDefinitions.CP_BEFRIEND);
            packet.PutLong(id);
            packet.PutString(name, 12);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_UNFRIEND(long id)
        {
            Packet packet = new Packet(PacketDefinitions.CP_UNFRIEND);
            packet.PutLong(id);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_UPGRADE_ITEM(Item item, List<Item> materials)
        {
        }

        internal static void CP_EMBED_RUNE(Item equipItem, Item runeItem)
        {
            Packet packet = new Packet(PacketDefinitions.CP_EMBED_RUNE);
            packet.PutInt(equipItem.WorldId);
            packet.PutInt(runeItem.WorldId);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_REMOVE_RUNE(Item equipItem, short runeId)
        {
            Packet packet = new Packet(PacketDefinitions.CP_REMOVE_RUNE);
            packet.PutInt(equipItem.WorldId);
            packet.PutShort(runeId);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// A null selectedEquip is written as world id 0 so the layout stays the same. selectedRune
        /// is dereferenced unconditionally and must not be null.
        /// </summary>
        internal static void CP_UPGRADE_RUNE(Item selectedEquip, Item selectedRune)
        {
            Packet packet = new Packet(PacketDefinitions.CP_UPGRADE_RUNE);
            if (selectedEquip == null)
                packet.PutInt(0);
            else
                packet.PutInt(selectedEquip.WorldId);
             packet.PutShort(selectedRune.Id);
            packet.PutByte(selectedRune.Upgrade);

            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_ENGRAVE_RUNE(int worldId, short itemId)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ENGRAVE_RUNE);
            packet.PutInt(worldId);
            packet.PutShort(itemId);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_ASSIGN_QUEST(QuestEnum selectedQuest)
        {
            Packet packet = new Packet(PacketDefinitions.CP_ASSIGN_QUEST);
            packet.PutByte((byte)selectedQuest);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_GET_REVIVETIME(int handle)
        {
            Packet packet = new Packet(PacketDefinitions.CP_GET_REVIVETIME);
            packet.PutInt(handle);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The difficulty byte comes from the player's saved settings, not from an argument;
        /// CP_BOSS_DIFFICULTY sends an explicit value instead.
        /// </summary>
        internal static void CP_BOSS_READY()
        {
            Packet packet = new Packet(PacketDefinitions.CP_BOSS_READY);
            packet.PutByte(Account.Instance.Player.Settings.BossDifficulty);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_BOSS_FIGHTEND_OK()
        {
            Packet packet = new Packet(PacketDefinitions.CP_BOSS_FIGHTEND_OK);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_BOSS_DIFFICULTY(byte bossDifficulty)
        {
            Packet packet = new Packet(PacketDefinitions.CP_BOSS_DIFFICULTY);
            packet.PutByte(bossDifficulty);
            FenmevanClient.Channel.SendPacket(packet);
        }
        internal static void CP_RESET(bool isSpells)
        {
            Packet packet = new Packet(PacketDefinitions.CP_RESET);
            // This uses PutByte's bool overload, so isSpells travels as a single byte.
            packet.PutByte(isSpells);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_RESET_STAT(byte index)
        {
            Packet packet = new Packet(PacketDefinitions.CP_RESET_STAT);
            packet.PutByte(index);
            FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Deposit and withdraw both send the item's full Amount, so the quantity moved is whatever
        /// Amount holds when the method is called.
        /// </summary>
        internal static void CP_DEPOSIT_ITEM(Item item)
        {
            Packet packet = new Packet(PacketDefinitions.CP_DEPOSIT_ITEM);
            packet.PutInt(item.WorldId);
            packet.PutInt(item.Amount);
            FenmevanClient.Channel.SendPacket(packet);

        }

        internal static void CP_WITHDRAW_ITEM(Item item)
        {
            Packet packet = new Packet(PacketDefinitions.CP_WITHDRAW_ITEM);
            packet.PutInt(item.WorldId);
            packet.PutInt(item.Amount);
            FenmevanClient.Channel.SendPacket(packet);

        }
		
		/// <summary>
		/// The wire order differs from the parameter order: action, id, selection, tileId, then X
		/// and Y as bytes. Keep the server's reader in step with this order, not with the method
		/// signature.
		/// </summary>
		internal static void CP_MAP_ACTION(MapActionType action, short id, short tileId, byte selection, Position position)
        {
            Packet packet = new Packet(PacketDefinitions.CP_MAP_ACTION);
            packet.PutByte((byte)action);
            packet.PutShort(id);
            packet.PutByte(selection);
            packet.PutShort(tileId);
            packet.PutByte((byte)position.X);
            packet.PutByte((byte)position.Y);
            FenmevanClient.Channel.SendPacket(packet);

        }

		 internal static void CP_GET_TIME()
        {
            Packet packet = new Packet(PacketDefinitions.CP_GET_TIME);
            FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_GMWARP()
        {
            Packet packet = new Packet(PacketDefinitions.CP_GMWARP);
            FenmevanClient.Channel.SendPacket(packet);
        }

    }
}
