// Stand-in for the game's channel server (not the real server): monsters, the boss and the town's NPC, and
// the fights. A hero's attack or spell hits or misses a monster, the boss or (on the PvP map) another hero by
// one plain rule, a slain monster gives experience and loot and comes back after a while, a wounded one
// strikes back, and a hero that falls comes back by the death dialog's ways or by another hero's hand.
using Fenmevan.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Hero
        {
            public short PkPoints;
            // While the hero lies dead: when it may get up where it fell (struggles bring it nearer).
            public DateTime ReviveAt;
        }

        partial class Session
        {
            // The boss the hero fights, since when.
            public Monster Fight;
            public DateTime FightStart;
        }

        /// <summary>
        /// A monster, the boss or the town's NPC: what SP_ENTER_MONSTER and SP_ENTER_NPC send, its experience
        /// and loot, and its fight.
        /// </summary>
        class Monster
        {
            public short Kind;
            public int Handle;
            public string Name;
            // Its picture: the row of the client's monster, boss or NPC sheet.
            public byte Image;
            public byte Type;
            public short Level;
            public int MaxHp, Hp, Exp;
            // The items of items-en.txt a slain one leaves, and how many.
            public (short Item, int Amount)[] Loot;
            public short MapId;
            public byte X, Y;
            // How often it has been struck: one above the striker's level dodges every other blow.
            public int Blows;
            // The hero it strikes back at: the last that wounded it.
            public Session Foe;

            public Monster Copy()
            {
                return (Monster)MemberwiseClone();
            }
        }

        // The client's EntityType values the stand-in sends.
        const byte EntityPlayer = 0, EntityMonster = 1, EntityNpc = 2, EntityBoss = 7;

        // The client's AttackAnimation of a blow and of a spell.
        const byte Melee = 1, Magic = 3;

        // The town, where a fallen hero may come back.
        const short Town = 13;

        // Seconds a fallen hero waits before it may get up where it fell.
        const byte ReviveSeconds = 12;

        // Seconds another hero holds on before a fallen one gets up.
        const byte HealSeconds = 3;

        /// <summary>
        /// The kinds of monsters, the boss and the NPC. No data file holds them, so this fixed list gives
        /// their names, pictures, levels, HP, experience and loot (items of items-en.txt that carry no
        /// upgrade, so SP_ADD_LOOT needs no more than id and amount).
        /// </summary>
        static readonly Monster[] Kinds =
        {
            new Monster { Kind = 1, Name = "Slime", Image = 0, Type = EntityMonster, Level = 1, MaxHp = 20, Exp = 40, Loot = new (short, int)[] { (32001, 5), (18001, 1) } },
            new Monster { Kind = 2, Name = "Bat", Image = 1, Type = EntityMonster, Level = 2, MaxHp = 20, Exp = 60, Loot = new (short, int)[] { (32001, 8), (18004, 1) } },
            new Monster { Kind = 3, Name = "Wolf", Image = 2, Type = EntityMonster, Level = 3, MaxHp = 60, Exp = 90, Loot = new (short, int)[] { (32001, 12), (18015, 1) } },
            new Monster { Kind = 100, Name = "Ogre", Image = 0, Type = EntityBoss, Level = 3, MaxHp = 20, Exp = 200, Loot = new (short, int)[] { (32001, 50), (18002, 2) } },
            new Monster { Kind = 200, Name = "Guide", Image = 0, Type = EntityNpc, Level = 1, MaxHp = 100, Loot = new (short, int)[0] }
        };

        /// <summary>
        /// Where each stands: kind, map, tile. The monsters and the boss around the Field's way in, the NPC
        /// near the town's start.
        /// </summary>
        static readonly (short Kind, short Map, byte X, byte Y)[] Places =
        {
            (1, 14, 9, 14),
            (1, 14, 11, 14),
            (2, 14, 9, 13),
            (3, 14, 11, 13),
            (100, 14, 12, 14),
            (200, Town, 12, 8)
        };

        // A slain monster comes back at its place after this while.
        static readonly TimeSpan Respawn = TimeSpan.FromSeconds(5);

        readonly List<Monster> _monsters = new List<Monster>();

        /// <summary>
        /// The Bestiary's name and level of a kind: the list's.
        /// </summary>
        partial void DescribeMonster(int kind, ref string name, ref short level)
        {
            var monster = Kinds.FirstOrDefault(k => k.Kind == kind);
            if (monster != null)
                (name, level) = (monster.Name, monster.Level);
        }

        /// <summary>
        /// Puts a monster of that kind on the tile, with a new handle and full HP, and shows it to the heroes
        /// on that map.
        /// </summary>
        Monster Spawn(short kind, short mapId, byte x, byte y)
        {
            var monster = Kinds.First(k => k.Kind == kind).Copy();
            monster.Handle = _nextHandle++;
            monster.Hp = monster.MaxHp;
            monster.MapId = mapId;
            monster.X = x;
            monster.Y = y;
            _monsters.Add(monster);
            foreach (var session in Heroes(mapId))
                ShowMonster(session, monster);
            return monster;
        }

        /// <summary>
        /// The monsters, the boss and the NPC at their places, once at the start.
        /// </summary>
        void SpawnAll()
        {
            foreach (var place in Places)
                Spawn(place.Kind, place.Map, place.X, place.Y);
        }

        /// <summary>
        /// The living monsters of the hero's map, as it enters.
        /// </summary>
        void ShowMonsters(Session session)
        {
            foreach (var monster in _monsters.Where(m => m.MapId == session.Hero.MapId))
                ShowMonster(session, monster);
        }

        /// <summary>
        /// Monster40 (or the NPC's first 38 bytes): kind, handle, name, picture, type, tile, height, facing
        /// south, HP, level, melee, speed 1, not appearing; a monster's size 1, not hidden.
        /// </summary>
        static void ShowMonster(Session session, Monster monster)
        {
            Send(session, monster.Type == EntityNpc ? Op.SP_ENTER_NPC : Op.SP_ENTER_MONSTER, r =>
            {
                r.PutShort(monster.Kind);
                r.PutInt(monster.Handle);
                r.PutString(monster.Name, 12);
                r.PutByte(monster.Image);
                r.PutByte(monster.Type);
                r.PutByte(monster.X);
                r.PutByte(monster.Y);
                r.PutByte(0);
                r.PutByte(1);
                r.PutInt(monster.MaxHp);
                r.PutInt(monster.Hp);
                r.PutShort(monster.Level);
                r.PutByte(Melee);
                r.PutShort(100);
                r.PutByte(false);
                if (monster.Type != EntityNpc)
                {
                    r.PutByte(1);
                    r.PutByte(false);
                }
            });
        }

        /// <summary>
        /// Whether the tile is within two tiles of the hero, each way.
        /// </summary>
        static bool InReach(Hero hero, byte x, byte y)
        {
            return Math.Max(Math.Abs(hero.X - x), Math.Abs(hero.Y - y)) <= 2;
        }

        void OnCombat(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_ATTACK:
                    {
                        int handle = packet.GetInt();
                        var monster = _monsters.FirstOrDefault(m => m.Handle == handle && m.MapId == hero.MapId && m.Type != EntityNpc);
                        if (hero.Hp == 0)
                            break;
                        if (monster != null && monster.Type == EntityBoss && session.Fight != monster)
                            OpenLobby(session, monster);
                        else if (monster != null && InReach(hero, monster.X, monster.Y))
                        {
                            Target(session, handle);
                            Strike(session, monster, Melee);
                        }
                        else if (Heroes(hero.MapId).FirstOrDefault(s => s.Hero.Handle == handle) is Session other)
                            StrikeHero(session, other);
                        break;
                    }
                case Op.CP_GET_STATS:
                    {
                        // A monster's card: its level, stats block and no abilities.
                        int handle = packet.GetInt();
                        var monster = _monsters.FirstOrDefault(m => m.Handle == handle);
                        if (monster == null)
                            break;
                        Send(session, Op.SP_RETURN_PC_DETAILS, r =>
                        {
                            r.PutShort(monster.Level);
                            foreach (int value in new[] { 0, 0, monster.MaxHp, monster.Hp, 0, 0 })
                                r.PutInt(value);
                            for (int i = 0; i < 6; i++)
                                r.PutShort(monster.Level);
                            r.PutEmptyBin(7);
                            r.PutFloat(1f);
                            r.PutByte(0);
                        });
                        break;
                    }
                case Op.CP_ACTIVATE_SKILL:
                    {
                        // A spell cast at a spot waits for its spot; any other strikes the hero's target,
                        // which must be in reach.
                        short id = packet.GetShort();
                        var spell = Table("spells").FirstOrDefault(s => (short)s["id"] == id);
                        if (spell == null || (bool)spell["click"])
                            break;
                        var monster = _monsters.FirstOrDefault(m => m.Handle == hero.Target && m.MapId == hero.MapId && m.Type != EntityNpc);
                        if (hero.Hp == 0 || monster == null || !InReach(hero, monster.X, monster.Y) || (monster.Type == EntityBoss && session.Fight != monster))
                        {
                            Send(session, Op.SP_SPELL_ACTIVATE_FAIL, r =>
                            {
                                r.PutShort(id);
                                r.PutShort((short)MsgType.SpellFailOutOfCombat);
                            });
                            break;
                        }
                        Cast(session, spell);
                        Strike(session, monster, Magic);
                        break;
                    }
                case Op.CP_ACTIVATE_SKILL_POS:
                    {
                        // Strikes every monster on the spot and around it, as far as the spell's size in
                        // tiles.
                        short id = packet.GetShort();
                        byte x = packet.GetByte(), y = packet.GetByte();
                        var spell = Table("spells").FirstOrDefault(s => (short)s["id"] == id);
                        if (spell == null || hero.Hp == 0)
                            break;
                        Cast(session, spell);
                        int size = (int)spell["size"] / 20;
                        foreach (var monster in _monsters.Where(m => m.MapId == hero.MapId && (m.Type == EntityMonster || session.Fight == m) && Math.Max(Math.Abs(m.X - x), Math.Abs(m.Y - y)) <= size).ToList())
                            Strike(session, monster, Magic);
                        break;
                    }
                case Op.CP_GET_BOSS_INFO:
                    {
                        // The boss's experience, HP, no abilities, the items it leaves.
                        int handle = packet.GetInt();
                        var boss = _monsters.FirstOrDefault(m => m.Handle == handle && m.Type == EntityBoss);
                        if (boss == null)
                            break;
                        Send(session, Op.SP_RETURN_BOSS_INFO, r =>
                        {
                            r.PutInt(boss.Exp);
                            r.PutInt(boss.MaxHp);
                            r.PutByte(0);
                            r.PutByte((byte)boss.Loot.Length);
                            foreach (var item in boss.Loot)
                                r.PutShort(item.Item);
                        });
                        break;
                    }
                case Op.CP_BOSS_READY:
                    {
                        // Ready (for a hero alone: Battle) starts the fight with the targeted boss; again,
                        // it leaves it.
                        var boss = _monsters.FirstOrDefault(m => m.Handle == hero.Target && m.Type == EntityBoss);
                        if (session.Fight != null)
                            LeaveFight(session);
                        else if (boss != null)
                        {
                            session.Fight = boss;
                            session.FightStart = DateTime.Now;
                        }
                        Send(session, Op.SP_RETURN_BOSS_READY, r =>
                        {
                            r.PutLong(hero.Id);
                            r.PutByte(session.Fight != null);
                        });
                        break;
                    }
                case Op.CP_BOSS_DIFFICULTY:
                    {
                        // A party's captain chooses for the whole party.
                        byte difficulty = packet.GetByte();
                        foreach (var member in hero.Party != null ? Online(hero.Party) : new List<Session> { session })
                            Send(member, Op.SP_BOSS_DIFFICULTY, r => r.PutByte(difficulty));
                        break;
                    }
                case Op.CP_REVIVE_TIME:
                    {
                        // Struggles bring the time nearer; the client counts down from what is left.
                        byte seconds = packet.GetByte();
                        if (hero.Hp > 0)
                            break;
                        hero.ReviveAt -= TimeSpan.FromSeconds(seconds);
                        Send(session, Op.SP_REVIVE_TIME, r => r.PutByte((byte)Math.Max(0, Math.Ceiling((hero.ReviveAt - DateTime.Now).TotalSeconds))));
                        break;
                    }
                case Op.CP_REVIVE:
                    // The death dialog offers it once its count is over.
                    if (hero.Hp == 0)
                        Revive(session);
                    break;
                case Op.CP_RESPAWN:
                    if (hero.Hp == 0)
                    {
                        Revive(session);
                        Warp(session, Town, Entry(Town).X, Entry(Town).Y);
                    }
                    break;
                case Op.CP_REVIVE_POTION:
                    if (hero.Hp == 0 && TakeItem(session, 18004, 1))
                        Revive(session);
                    break;
                case Op.CP_GET_REVIVETIME:
                    {
                        // Another hero holds on over a fallen one for a few seconds, then heals it.
                        int handle = packet.GetInt();
                        if (Heroes(hero.MapId).Any(s => s.Hero.Handle == handle && s.Hero.Hp == 0))
                            Send(session, Op.SP_RETURN_REVIVETIME, r =>
                            {
                                r.PutInt(handle);
                                r.PutByte(HealSeconds);
                            });
                        break;
                    }
                case Op.CP_PC_HEAL:
                    {
                        int handle = packet.GetInt();
                        var fallen = Heroes(hero.MapId).FirstOrDefault(s => s.Hero.Handle == handle && s.Hero.Hp == 0);
                        if (fallen != null && hero.Hp > 0)
                            Revive(fallen);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the hero's target, and the client's too when it changes.
        /// </summary>
        void Target(Session session, int handle)
        {
            if (session.Hero.Target == handle)
                return;
            session.Hero.Target = handle;
            Send(session, Op.SP_SET_TARGET, r => r.PutInt(handle));
        }

        /// <summary>
        /// A tap on the boss outside its fight opens its lobby: the boss becomes the target and SP_BOSS_DIALOG
        /// offers the four difficulties with the level each wants.
        /// </summary>
        void OpenLobby(Session session, Monster boss)
        {
            session.Hero.Target = boss.Handle;
            Send(session, Op.SP_SET_TARGET, r => r.PutInt(boss.Handle));
            Send(session, Op.SP_BOSS_DIALOG, r =>
            {
                r.PutByte(4);
                for (int i = 0; i < 4; i++)
                    r.PutShort(boss.Level + 5 * i);
            });
        }

        /// <summary>
        /// A spell leaves: its cooldown starts (SP_SPELL_ACTIVATE_OK) and its mana is spent (SP_MODIFY_MP).
        /// </summary>
        void Cast(Session session, JsonNode spell)
        {
            var hero = session.Hero;
            Send(session, Op.SP_SPELL_ACTIVATE_OK, r => r.PutShort((short)spell["id"]));
            hero.Mp = Math.Max(0, hero.Mp - (int)spell["mana"]);
            Send(session, Op.SP_MODIFY_MP, r =>
            {
                r.PutInt(hero.Handle);
                r.PutShort(hero.Mp);
                r.PutByte(false);
            });
        }

        /// <summary>
        /// The plain rule of a blow: 10 HP a level of the striker. A monster above the hero's level dodges
        /// every other blow. A wounded monster strikes back at once; a slain one falls (SP_DEAD), gives its
        /// experience and leaves a pile where it fell, and comes back there after a while (its body gone); a
        /// slain boss ends its fight.
        /// </summary>
        void Strike(Session session, Monster monster, byte animation)
        {
            var hero = session.Hero;
            if (monster.Level > hero.Level && monster.Blows++ % 2 == 1)
            {
                Blow(hero.MapId, hero.Handle, monster.Handle, -1, 0, animation);
                return;
            }
            monster.Hp = Math.Max(0, monster.Hp - 10 * hero.Level);
            monster.Foe = session;
            Blow(hero.MapId, hero.Handle, monster.Handle, monster.Hp, monster.MaxHp, animation);
            if (monster.Hp > 0)
            {
                StrikeBack(monster, session);
                return;
            }
            _monsters.Remove(monster);
            foreach (var other in Heroes(monster.MapId))
                Send(other, Op.SP_DEAD, r => r.PutInt(monster.Handle));
            hero.Kills[monster.Kind] = hero.Kills.GetValueOrDefault(monster.Kind) + 1;
            if (monster.Type == EntityBoss)
                EndFight(monster);
            else
            {
                GainExp(session, monster.Exp);
                Drop(monster.MapId, monster.X, monster.Y, monster.Loot);
            }
            Task.Delay(Respawn).ContinueWith(t =>
            {
                lock (_lock)
                {
                    foreach (var other in Heroes(monster.MapId))
                        Send(other, Op.SP_LEAVE_PC, r =>
                        {
                            r.PutInt(monster.Handle);
                            r.PutByte(monster.Type);
                        });
                    Spawn(monster.Kind, monster.MapId, monster.X, monster.Y);
                }
            });
        }

        /// <summary>
        /// A wounded monster's answer: the same rule on the hero it fights.
        /// </summary>
        void StrikeBack(Monster monster, Session session)
        {
            var hero = session.Hero;
            hero.Hp = Math.Max(0, hero.Hp - 10 * monster.Level);
            Blow(hero.MapId, monster.Handle, hero.Handle, hero.Hp, hero.MaxHp, Melee);
            if (hero.Hp == 0)
                Fall(session, monster.Name, monster.Type);
        }

        /// <summary>
        /// PvP: on the PvP map a living hero in reach takes a blow by the same rule; the striker's PvP points
        /// grow by one (SP_PK_POINTS, which shows the total).
        /// </summary>
        void StrikeHero(Session session, Session other)
        {
            Hero hero = session.Hero, target = other.Hero;
            if (hero.MapId != PvpMap || target.Hp == 0 || !InReach(hero, target.X, target.Y))
                return;
            hero.Target = target.Handle;
            target.Hp = Math.Max(0, target.Hp - 10 * hero.Level);
            Blow(hero.MapId, hero.Handle, target.Handle, target.Hp, target.MaxHp, Melee);
            hero.PkPoints++;
            Send(session, Op.SP_PK_POINTS, r =>
            {
                r.PutShort(hero.PkPoints);
                r.PutByte(3);
            });
            if (target.Hp == 0)
                Fall(other, hero.Name, EntityPlayer);
        }

        /// <summary>
        /// Shows a blow to every hero on the map: SP_ATTACK_HIT with the HP the target is left with and its
        /// most, then SP_MODIFY_HP; a negative HP is a miss (SP_ATTACK_MISS).
        /// </summary>
        void Blow(short mapId, int striker, int target, int hp, int maxHp, byte animation)
        {
            foreach (var session in Heroes(mapId))
            {
                if (hp < 0)
                {
                    Send(session, Op.SP_ATTACK_MISS, r =>
                    {
                        r.PutInt(striker);
                        r.PutInt(target);
                        r.PutByte(0);
                        r.PutByte(animation);
                    });
                    continue;
                }
                Send(session, Op.SP_ATTACK_HIT, r =>
                {
                    r.PutInt(striker);
                    r.PutInt(target);
                    r.PutShort(hp + short.MinValue);
                    r.PutByte(false);
                    r.PutShort(maxHp + short.MinValue);
                    r.PutByte(animation);
                    r.PutByte(0);
                });
                SendHp(session, target, hp, maxHp);
            }
            // A hero struck: its party sees its HP.
            if (Playing(target) is Session struck)
                TellPartyHp(struck);
        }

        static void SendHp(Session session, int handle, int hp, int maxHp)
        {
            Send(session, Op.SP_MODIFY_HP, r =>
            {
                r.PutInt(handle);
                r.PutShort(hp + short.MinValue);
                r.PutShort(maxHp + short.MinValue);
                r.PutByte(false);
            });
        }

        /// <summary>
        /// The hero falls: its death dialog opens (SP_PC_DEAD, with who felled it and the seconds before it
        /// may get up), the others see it fall (SP_DEAD). It leaves its boss fight, and the monsters it fought
        /// are whole again.
        /// </summary>
        void Fall(Session session, string killer, byte killerType)
        {
            var hero = session.Hero;
            hero.ReviveAt = DateTime.Now.AddSeconds(ReviveSeconds);
            Send(session, Op.SP_PC_DEAD, r =>
            {
                r.PutString(killer, 12);
                r.PutByte(killerType);
                r.PutByte(ReviveSeconds);
            });
            ToOthers(session, Op.SP_DEAD, r => r.PutInt(hero.Handle));
            LeaveFight(session);
            Forget(session);
        }

        /// <summary>
        /// The monsters that fought the hero (which fell or left) are whole again, and count its blows anew.
        /// </summary>
        void Forget(Session session)
        {
            foreach (var monster in _monsters.Where(m => m.Foe == session))
            {
                monster.Foe = null;
                monster.Blows = 0;
                monster.Hp = monster.MaxHp;
                foreach (var other in Heroes(monster.MapId))
                    SendHp(other, monster.Handle, monster.Hp, monster.MaxHp);
            }
        }

        /// <summary>
        /// The fallen hero gets up with full HP and no MP, as the client's SP_REVIVE_OK sets them; the others
        /// see it whole.
        /// </summary>
        void Revive(Session session)
        {
            var hero = session.Hero;
            hero.Hp = hero.MaxHp;
            hero.Mp = 0;
            Send(session, Op.SP_REVIVE_OK);
            TellPartyHp(session);
            foreach (var other in Heroes(hero.MapId))
                if (other != session)
                    SendHp(other, hero.Handle, hero.Hp, hero.MaxHp);
        }

        /// <summary>
        /// Experience: SP_EXP_UP, and at each threshold of exp-en.txt (the experience a level needs in all)
        /// the next level with a stat, a vitality and a spell point more (SP_PC_LEVELUP, seen by all on the
        /// map, and the new threshold, SP_MAX_EXP_CHANGED). The first level-up is an achievement.
        /// </summary>
        void GainExp(Session session, int amount)
        {
            var hero = session.Hero;
            hero.Exp += amount;
            Send(session, Op.SP_EXP_UP, r => r.PutInt(amount));
            var thresholds = Table("exp");
            while (thresholds.FirstOrDefault(t => (short)t["level"] == hero.Level) is JsonNode threshold && hero.Exp >= (int)threshold["exp"])
            {
                hero.Level++;
                hero.StatPoints++;
                hero.VitalityPoints++;
                hero.SpellPoints++;
                Leveled(session);
                if (hero.Level == 2)
                    Achieve(session, 1);
            }
        }

        /// <summary>
        /// The hero's new level and points (SP_PC_LEVELUP, seen by all on the map) and its experience with
        /// the new threshold (SP_MAX_EXP_CHANGED).
        /// </summary>
        void Leveled(Session session)
        {
            var hero = session.Hero;
            foreach (var other in Heroes(hero.MapId))
                Send(other, Op.SP_PC_LEVELUP, r =>
                {
                    r.PutInt(hero.Handle);
                    r.PutShort(hero.Level);
                    r.PutShort(hero.StatPoints);
                    r.PutShort(hero.SpellPoints);
                    r.PutShort(hero.VitalityPoints);
                });
            int next = (int)(Table("exp").FirstOrDefault(t => (short)t["level"] == hero.Level)?["exp"] ?? int.MaxValue);
            Send(session, Op.SP_MAX_EXP_CHANGED, r =>
            {
                r.PutInt(hero.Exp);
                r.PutInt(next);
            });
        }

        /// <summary>
        /// The boss fell: its fighters get its experience and items and the fight's end (SP_BOSS_FIGHTEND:
        /// the boss, the fight's length in seconds, the hero as tank and damage with rank 1 and a full bar, no
        /// support, the items).
        /// </summary>
        void EndFight(Monster boss)
        {
            foreach (var session in _sessions.Where(s => s.Fight == boss).ToList())
            {
                session.Fight = null;
                GainExp(session, boss.Exp);
                foreach (var item in boss.Loot)
                    AddItem(session, item.Item, item.Amount);
                int seconds = (int)(DateTime.Now - session.FightStart).TotalSeconds;
                Send(session, Op.SP_BOSS_FIGHTEND, r =>
                {
                    r.PutString(boss.Name, 12);
                    r.PutShort(boss.Level);
                    r.PutInt(seconds);
                    for (int i = 0; i < 2; i++)
                    {
                        r.PutByte(1);
                        r.PutString(session.Hero.Name, 12);
                        r.PutByte(1);
                        r.PutByte(100);
                    }
                    r.PutByte(0);
                    r.PutByte((byte)boss.Loot.Length);
                    foreach (var item in boss.Loot)
                    {
                        r.PutShort(item.Item);
                        r.PutShort(item.Amount);
                        r.PutByte(0);
                    }
                });
            }
        }

        /// <summary>
        /// A fighter that steps more than six tiles from its boss escapes the fight (SP_BOSS_ESCAPE starts the
        /// client's count).
        /// </summary>
        void Escaped(Session session)
        {
            var boss = session.Fight;
            if (boss == null || Math.Max(Math.Abs(session.Hero.X - boss.X), Math.Abs(session.Hero.Y - boss.Y)) <= 6)
                return;
            LeaveFight(session);
            Send(session, Op.SP_BOSS_ESCAPE, r => r.PutByte(true));
        }

        /// <summary>
        /// The hero is out of its boss fight; a boss left with no fighter is whole again.
        /// </summary>
        void LeaveFight(Session session)
        {
            var boss = session.Fight;
            if (boss == null)
                return;
            session.Fight = null;
            if (_sessions.Any(s => s.Fight == boss))
                return;
            boss.Hp = boss.MaxHp;
            foreach (var other in Heroes(boss.MapId))
                SendHp(other, boss.Handle, boss.Hp, boss.MaxHp);
        }
    }
}
