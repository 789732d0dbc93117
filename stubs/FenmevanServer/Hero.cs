// Stand-in for the game's servers (not the real servers): the hero's stats, points, spells, settings, looks
// and quest line. It keeps them per hero and answers the hero menu's stats, spells, appearance, quick-slot
// and settings requests, and the chat's /quest, with the packets the client's handlers read.
using Fenmevan.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Hero
        {
            public short Level = 1;
            // A new hero has 50 HP and MP, what the stats screen resets to.
            public int Exp, Hp = 50, MaxHp = 50, Mp = 50, MaxMp = 50;
            public byte QuestLine;
            // Monster kind -> kills, for the Bestiary.
            public Dictionary<int, int> Kills = new Dictionary<int, int>();
            // The stats points are spent on, by the client's stat index (3 defense, 4 strength, 5 magic,
            // 7 dexterity); 1 each at first.
            public Dictionary<byte, short> Attributes = new Dictionary<byte, short> { [3] = 1, [4] = 1, [5] = 1, [7] = 1 };
            // Vitality points buy 5 HP or MP each.
            public short StatPoints = 5, VitalityPoints = 5, SpellPoints = 5;
            // Spell id -> level: every spell of the data but the one the town's NPC teaches, at level 1.
            public Dictionary<short, byte> Spells = Table("spells").Where(s => (short)s["id"] != TaughtSpell).ToDictionary(s => (short)s["id"], s => (byte)1);
            public byte PvPMode, Scaling;
            // The quick slots as the client last sent them: kind (0 item or empty, 1 screen, 3 spell)
            // and id; 8 empty ones at first.
            public (byte Kind, int Id)[] QuickSlots = new (byte, int)[8];
        }

        /// <summary>
        /// The points a spell's levels cost in all, from level 1, as the client's spells screen counts
        /// them.
        /// </summary>
        static readonly int[] SpellLevelPoints = { 0, 1, 2, 4, 6, 9, 12, 16, 20, 25 };

        /// <summary>
        /// The stats block (what CharacterHelper.GetStats reads): experience to the next level of
        /// exp-en.txt, HP and MP, the six stats, the points, room for every spell of the data (their
        /// sizes' sum), speed 1. Agility and accuracy follow the level, as the client's level-up sets them.
        /// </summary>
        static void PutStats(Packet r, Hero hero)
        {
            r.PutInt((int)Table("exp").Last(e => (int)e["level"] <= hero.Level)["exp"]);
            foreach (int value in new[] { hero.Exp, hero.MaxHp, hero.Hp, hero.MaxMp, hero.Mp })
                r.PutInt(value);
            short byLevel = (short)(hero.Level * 1.2f);
            foreach (short value in new[] { hero.Attributes[4], hero.Attributes[3], hero.Attributes[5], byLevel, byLevel, hero.Attributes[7], hero.StatPoints, hero.VitalityPoints, hero.SpellPoints })
                r.PutShort(value);
            r.PutByte((byte)Table("spells").Sum(s => (int)s["size"]));
            r.PutFloat(1f);
        }

        /// <summary>
        /// The spells block: each spell's id and level, no cooldown.
        /// </summary>
        static void PutSpells(Packet r, Hero hero)
        {
            r.PutByte((byte)hero.Spells.Count);
            foreach (var spell in hero.Spells)
            {
                r.PutShort(spell.Key);
                r.PutByte(spell.Value);
                r.PutByte(0);
            }
        }

        /// <summary>
        /// The settings block: PvP mode, UI scaling and the quick slots, all shown.
        /// </summary>
        static void PutSettings(Packet r, Hero hero)
        {
            r.PutByte(hero.PvPMode);
            r.PutByte(hero.Scaling);
            r.PutByte((byte)hero.QuickSlots.Length);
            foreach (var slot in hero.QuickSlots)
            {
                r.PutByte(slot.Kind);
                r.PutInt(slot.Id);
                r.PutByte(true);
            }
        }

        /// <summary>
        /// Gives back the points spent on these stats (client stat index: 0 HP, 1 MP, the others as in
        /// Hero.Attributes) and sets them back to a new hero's, then sends the stats (SP_STAT_RESET) with
        /// no wait before the next reset.
        /// </summary>
        void ResetStats(Session session, params byte[] stats)
        {
            var hero = session.Hero;
            foreach (byte stat in stats)
            {
                if (stat == 0)
                {
                    hero.VitalityPoints += (short)((hero.MaxHp - 50) / 5);
                    hero.MaxHp = 50;
                    hero.Hp = Math.Min(hero.Hp, 50);
                }
                else if (stat == 1)
                {
                    hero.VitalityPoints += (short)((hero.MaxMp - 50) / 5);
                    hero.MaxMp = 50;
                    hero.Mp = Math.Min(hero.Mp, 50);
                }
                else
                {
                    hero.StatPoints += (short)(hero.Attributes[stat] - 1);
                    hero.Attributes[stat] = 1;
                }
            }
            Send(session, Op.SP_STAT_RESET, r =>
            {
                PutStats(r, hero);
                r.PutLong(0);
            });
            if (stats.Contains((byte)0))
                TellPartyHp(session);
        }

        /// <summary>
        /// Gives back the points spent on these spells' levels, sets them back to level 1 and sends the
        /// spells with the points (SP_SPELLS).
        /// </summary>
        void ResetSpells(Session session, params short[] spells)
        {
            var hero = session.Hero;
            foreach (short spell in spells)
            {
                hero.SpellPoints += (short)SpellLevelPoints[hero.Spells[spell] - 1];
                hero.Spells[spell] = 1;
            }
            Send(session, Op.SP_SPELLS, r =>
            {
                PutSpells(r, hero);
                r.PutShort(hero.SpellPoints);
            });
        }

        void OnHero(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_INC_STAT:
                    {
                        // HP (0) and MP (1) take vitality points and grow by 5 a point; the other stats
                        // take stat points. The points must be there.
                        byte stat = packet.GetByte();
                        short count = packet.GetShort();
                        bool vitality = stat < 2;
                        if (count <= 0 || count > (vitality ? hero.VitalityPoints : hero.StatPoints) || !(vitality || hero.Attributes.ContainsKey(stat)))
                            break;
                        int value;
                        if (stat == 0)
                            value = hero.MaxHp += count * 5;
                        else if (stat == 1)
                            value = hero.MaxMp += count * 5;
                        else
                            value = hero.Attributes[stat] += count;
                        if (vitality)
                            hero.VitalityPoints -= count;
                        else
                            hero.StatPoints -= count;
                        Send(session, Op.SP_STAT_UPDATE, r =>
                        {
                            r.PutByte(stat);
                            r.PutShort(value);
                        });
                        Send(session, Op.SP_DIST_STAT, r =>
                        {
                            r.PutByte(vitality);
                            r.PutShort(vitality ? hero.VitalityPoints : hero.StatPoints);
                        });
                        if (stat == 0)
                            TellPartyHp(session);
                        break;
                    }
                case Op.CP_RESET:
                    if (packet.GetBool())
                        ResetSpells(session, hero.Spells.Keys.ToArray());
                    else
                        ResetStats(session, 0, 1, 3, 4, 5, 7);
                    break;
                case Op.CP_RESET_STAT:
                    {
                        // Sent by the single-stat-reset item (18023) alone, which it uses up; the index
                        // is of the client's list HP, MP, strength, magic, dexterity, defense.
                        byte index = packet.GetByte();
                        if (index < 6 && TakeItem(session, 18023, 1))
                            ResetStats(session, new byte[] { 0, 1, 4, 5, 7, 3 }[index]);
                        break;
                    }
                case Op.CP_LEVEL_SPELL:
                    {
                        // SP_SPELL, not SP_SPELL_LEVEL_UP, refreshes the spells screen that asked,
                        // with the new level and points.
                        short id = packet.GetShort();
                        if (!hero.Spells.TryGetValue(id, out byte level))
                            break;
                        int cost = SpellLevelPoints[level] - SpellLevelPoints[level - 1];
                        if (cost > hero.SpellPoints || level >= (int)Table("spells").First(s => (short)s["id"] == id)["maxLevel"])
                            break;
                        hero.SpellPoints -= (short)cost;
                        hero.Spells[id] = ++level;
                        Send(session, Op.SP_SPELL, r =>
                        {
                            r.PutShort(id);
                            r.PutByte(level);
                            r.PutShort(hero.SpellPoints);
                        });
                        break;
                    }
                case Op.CP_UPDATE_SETTINGS:
                    {
                        hero.PvPMode = packet.GetByte();
                        hero.Scaling = packet.GetByte();
                        hero.QuickSlots = new (byte, int)[packet.GetByte()];
                        for (int i = 0; i < hero.QuickSlots.Length; i++)
                            hero.QuickSlots[i] = (packet.GetByte(), packet.GetInt());
                        break;
                    }
                case Op.CP_CHANGE_APPEARANCE:
                    {
                        // The new looks go to the hero and to everyone on its map; looks with a skin that is
                        // sold for Nummus are refused as the client's skin shop refuses them.
                        short[] parts = new short[6];
                        byte[] colors = new byte[5];
                        for (int i = 0; i < 5; i++)
                        {
                            parts[i] = packet.GetShort();
                            colors[i] = packet.GetByte();
                        }
                        parts[5] = packet.GetShort();
                        if (parts.Any(p => !FreeSkins.Contains(p)))
                        {
                            Message(session, MsgType.NotEnoughMoney);
                            break;
                        }
                        (hero.Parts, hero.Colors) = (parts, colors);
                        foreach (var other in _sessions.Where(s => s.Hero?.MapId == hero.MapId))
                            Send(other, Op.SP_PLAYER_APPEARANCE_CHANGED, r =>
                            {
                                r.PutInt(hero.Handle);
                                PutLooks(r, hero);
                            });
                        break;
                    }
                case Op.CP_ASSIGN_QUEST:
                    {
                        // The hero list carries the quest line; the client learns it at the next sign-in.
                        byte quest = packet.GetByte();
                        if (hero.QuestLine == quest)
                            Message(session, MsgType.QuestAlreadyAssigned);
                        hero.QuestLine = quest;
                        break;
                    }
            }
        }
    }
}
