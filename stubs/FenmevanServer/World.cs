// Stand-in for the game's channel server (not the real server): the shared world. Heroes on the same map see
// each other enter, step, turn, show emotes and leave; exits and the warp scroll move a hero between maps 13
// (Town) and 14 (Field); the objects of a map answer the client (a door or chest unlocks, a switch is kept);
// a target is echoed.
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
            // The handle of the entity the hero last targeted or attacked.
            public int Target;
        }

        partial class Session
        {
            // Whether the hero is shown on its map: from the end of the game-ready handshake or of a warp until
            // it leaves.
            public bool OnMap;
        }

        /// <summary>
        /// Where the exits of the maps lead: the tile of each map's "warp" object (Content/TiledMaps) and the
        /// tile a hero comes out on, which is also where the warp scroll puts a hero.
        /// </summary>
        static readonly (short Map, byte X, byte Y, short ToMap, byte ToX, byte ToY)[] Exits =
        {
            (13, 10, 6, 14, 10, 15),
            (14, 10, 17, 13, 10, 7)
        };

        // The PvP map, as its mapType property says.
        const short PvpMap = 14;

        // The switches of each map turned by a hero: the tile id each switch tile shows now.
        readonly Dictionary<(short Map, byte X, byte Y), short> _switches = new Dictionary<(short, byte, byte), short>();

        void OnWorld(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_EMOTE:
                    {
                        byte emote = packet.GetByte();
                        ToOthers(session, Op.SP_EMOTE, r =>
                        {
                            r.PutInt(hero.Handle);
                            r.PutByte(emote);
                            // The emote the hero shows on its right.
                            r.PutByte(true);
                        });
                        break;
                    }
                case Op.CP_SET_TARGET:
                    hero.Target = packet.GetInt();
                    Send(session, Op.SP_SET_TARGET, r => r.PutInt(hero.Target));
                    break;
                case Op.CP_WARP_OK:
                    // The zone change ends on the new map, over the same channel.
                    Send(session, Op.SP_MOVE_ZONE_OK, r =>
                    {
                        r.PutInt(0);
                        r.PutShort(_loginPort + 1);
                        r.PutInt(hero.MapId);
                        r.PutByte(false);
                        r.PutByte(false);
                    });
                    Join(session);
                    break;
                case Op.CP_PRIVATE_WARP:
                    {
                        // The warp scroll: to the map's way in.
                        short mapId = (short)packet.GetInt();
                        if (Exits.Any(e => e.ToMap == mapId))
                            Warp(session, mapId, Entry(mapId).X, Entry(mapId).Y);
                        break;
                    }
                case Op.CP_MAP_ACTION:
                    {
                        // Action, dialogue or tile id, selection, the object's id or the new tile id, tile.
                        var action = (MapAction)packet.GetByte();
                        short id = packet.GetShort();
                        packet.GetByte();
                        short tile = packet.GetShort();
                        byte x = packet.GetByte(), y = packet.GetByte();
                        if (action == MapAction.Unlock)
                            Send(session, Op.SP_UNLOCK, r => r.PutInt(tile));
                        else if (action == MapAction.Switch)
                            _switches[(hero.MapId, x, y)] = tile;
                        else if (action == MapAction.Dialogue)
                            HandIn(session, id);
                        break;
                    }
            }
        }

        // The client's MapActionType.
        enum MapAction : byte
        {
            Dialogue,
            Unlock,
            Move,
            Switch
        }

        /// <summary>
        /// A map's way in: the tile an exit of another map leads to.
        /// </summary>
        static (byte X, byte Y) Entry(short mapId)
        {
            var exit = Exits.First(e => e.ToMap == mapId);
            return (exit.ToX, exit.ToY);
        }

        /// <summary>
        /// The connections whose heroes are shown on a map.
        /// </summary>
        IEnumerable<Session> Heroes(short mapId)
        {
            return _sessions.Where(s => s.OnMap && s.Hero.MapId == mapId).ToList();
        }

        /// <summary>
        /// Sends the packet to every other hero on the session's map.
        /// </summary>
        void ToOthers(Session session, short op, Action<Packet> body)
        {
            foreach (var other in Heroes(session.Hero.MapId))
                if (other != session)
                    Send(other, op, body);
        }

        /// <summary>
        /// Shows the hero on its map (at the end of the game-ready handshake and of a warp): the heroes there see
        /// it enter, and it sees them, the monsters and NPC and the loot piles there.
        /// </summary>
        void Join(Session session)
        {
            var hero = session.Hero;
            foreach (var other in Heroes(hero.MapId))
            {
                Send(other, Op.SP_ENTER_PC, r => PutEnter(r, hero));
                Send(session, Op.SP_ENTER_PC, r => PutEnter(r, other.Hero));
                // A hero hidden by /hide stays hidden to those it meets.
                if (session.Hidden)
                    Send(other, Op.SP_CHANGE_VISIBILITY, r => PutVisibility(r, session));
                if (other.Hidden)
                    Send(session, Op.SP_CHANGE_VISIBILITY, r => PutVisibility(r, other));
            }
            session.OnMap = true;
            ShowMonsters(session);
            ShowPiles(session);
        }

        /// <summary>
        /// Takes the hero off its map (a warp, logout or a lost connection): the heroes there see it leave, it
        /// is out of its fights and trade, and a fallen hero is back in the town, whole, for when it comes back.
        /// </summary>
        void Leave(Session session)
        {
            var hero = session.Hero;
            LeaveTrade(session);
            if (!session.OnMap)
                return;
            LeaveFight(session);
            Forget(session);
            ToOthers(session, Op.SP_LEAVE_PC, r =>
            {
                r.PutInt(hero.Handle);
                r.PutByte(EntityPlayer);
            });
            session.OnMap = false;
            if (hero.Hp == 0)
                (hero.Hp, hero.MapId, (hero.X, hero.Y)) = (hero.MaxHp, Town, Entry(Town));
        }

        /// <summary>
        /// SP_ENTER_PC's hero: handle, tile, height, facing, HP, speed, the hero record, not appearing.
        /// </summary>
        static void PutEnter(Packet r, Hero hero)
        {
            r.PutInt(hero.Handle);
            r.PutByte(hero.X);
            r.PutByte(hero.Y);
            r.PutByte(0);
            r.PutByte(hero.Dir);
            r.PutInt(hero.MaxHp);
            r.PutInt(hero.Hp);
            r.PutFloat(1f);
            PutHero(r, hero, 0);
            r.PutByte(false);
        }

        /// <summary>
        /// A step the hero took (CP_MOVE_PC): the others see it, and an exit takes the hero to the map it
        /// leads to.
        /// </summary>
        void Stepped(Session session)
        {
            var hero = session.Hero;
            ToOthers(session, Op.SP_MOVE_DIR, r =>
            {
                r.PutInt(hero.Handle);
                r.PutByte(hero.X);
                r.PutByte(hero.Y);
                // The speed is not read.
                r.PutByte(0);
                r.PutByte(hero.Dir);
            });
            Escaped(session);
            var exit = Exits.FirstOrDefault(e => e.Map == hero.MapId && e.X == hero.X && e.Y == hero.Y);
            if (exit.Map != 0)
                Warp(session, exit.ToMap, exit.ToX, exit.ToY);
        }

        /// <summary>
        /// A turn without a step (CP_ROTATE): the others see it.
        /// </summary>
        void Turned(Session session)
        {
            ToOthers(session, Op.SP_ROTATE, r =>
            {
                r.PutInt(session.Hero.Handle);
                r.PutByte(session.Hero.Dir);
            });
        }

        /// <summary>
        /// Moves the hero to that map and tile. To another map: it leaves the heroes of its map, the client
        /// gets SP_MOVE_ZONE and answers CP_WARP_OK, which ends the move on the new map (SP_MOVE_ZONE_OK) among
        /// the heroes there. On its own map (where the client would not end a zone change) it is set on the
        /// tile with SP_SET_POS, seen by all there.
        /// </summary>
        void Warp(Session session, short mapId, byte x, byte y)
        {
            var hero = session.Hero;
            hero.X = x;
            hero.Y = y;
            if (mapId == hero.MapId && session.OnMap)
            {
                foreach (var other in Heroes(mapId))
                    Send(other, Op.SP_SET_POS, r =>
                    {
                        r.PutInt(hero.Handle);
                        r.PutByte(x);
                        r.PutByte(y);
                        r.PutByte(0);
                    });
                return;
            }
            Leave(session);
            hero.MapId = mapId;
            Send(session, Op.SP_MOVE_ZONE, r =>
            {
                r.PutInt(mapId);
                r.PutByte(x);
                r.PutByte(y);
                r.PutByte(0);
                r.PutByte(hero.Dir);
            });
        }
    }
}
