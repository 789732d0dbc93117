// Stand-in for the game's servers (not the real servers): the staff's chat commands (the rows of
// commands-en.txt above player level, each used by the authority its row names) and the notices they start,
// answered with the packets the client's handlers read.
using Fenmevan.Network;
using Fenmevan.Network.Chat;
using System;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Session
        {
            // The staff hero whose /warptome asked this hero to come, until it answers.
            public Session Summoner;
            // Hidden from the other heroes by /hide.
            public bool Hidden;
        }

        void OnCommands(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_FIND:
                    {
                        // Where the hero is, as a command's answer in the chat.
                        string name = packet.GetString(12);
                        if (!Permitted(session, packet.OpCode) || !(InWorld(session, name) is Session target))
                            break;
                        var hero = target.Hero;
                        string map = (string)Table("maps").FirstOrDefault(m => (short)m["mapId"] == hero.MapId)?["engName"] ?? hero.MapId.ToString();
                        Answer(session, $"{hero.Name}: {map} ({hero.X}, {hero.Y})");
                        break;
                    }
                case Op.CP_ABUSE:
                    {
                        // The named hero's moderation card, whose rap sheet offers the abuse dialog.
                        string name = packet.GetString(12);
                        if (Permitted(session, packet.OpCode))
                            Moderate(session, name);
                        break;
                    }
                case Op.CP_KICK_PLAYER:
                    {
                        // Out of the world: the client disconnects on SP_LOGOUT (any code but 2).
                        string name = packet.GetString(12);
                        if (Permitted(session, packet.OpCode) && InWorld(session, name) is Session target)
                            Send(target, Op.SP_LOGOUT, r => r.PutByte(0));
                        break;
                    }
                case Op.CP_DKICK:
                    {
                        // Out of the chat: the client shows why (SP_DISCORD_KICK), then disconnects.
                        string name = packet.GetString(12);
                        if (Permitted(session, packet.OpCode) && InWorld(session, name) is Session target)
                            Send(target, Op.SP_DISCORD_KICK);
                        break;
                    }
                case Op.CP_PROMOTE:
                    {
                        // The account's new authority; the hero in the world is told (SP_PROMOTE_OK), and
                        // its next sign-in carries it.
                        string name = packet.GetString(12);
                        byte authority = packet.GetByte();
                        if (!Permitted(session, packet.OpCode) || !(Named(session, name) is Hero hero))
                            break;
                        Owner(hero).Authority = authority;
                        var target = _sessions.FirstOrDefault(s => s.Hero == hero);
                        if (target != null)
                            Send(target, Op.SP_PROMOTE_OK, r => r.PutByte(authority));
                        break;
                    }
                case Op.CP_GIVE:
                    {
                        string name = packet.GetString(12);
                        short itemId = packet.GetShort();
                        int amount = packet.GetInt();
                        if (!Permitted(session, packet.OpCode) || !(InWorld(session, name) is Session target))
                            break;
                        if (amount > 0 && Table("items").Any(i => (int)i["itemId"] == itemId))
                            AddItem(target, itemId, amount);
                        else
                            Message(session, MsgType.InvalidCommand);
                        break;
                    }
                case Op.CP_PVP:
                    {
                        // The hero's PvP mode setting, which the client reads at its next enter-world.
                        string name = packet.GetString(12);
                        short mode = packet.GetShort();
                        if (Permitted(session, packet.OpCode) && Named(session, name) is Hero hero)
                            hero.PvPMode = (byte)mode;
                        break;
                    }
                case Op.CP_WARPTOME:
                    {
                        // The hero is asked (SP_MESSAGE GMWarp); its Yes (CP_GMWARP) takes it to the staff hero.
                        string name = packet.GetString(12);
                        if (!Permitted(session, packet.OpCode) || !(InWorld(session, name) is Session target))
                            break;
                        target.Summoner = session;
                        Message(target, MsgType.GMWarp);
                        break;
                    }
                case Op.CP_GMWARP:
                    {
                        // A staff hero no longer in the world leaves the hero where it is, told so on its HUD.
                        var staff = session.Summoner;
                        session.Summoner = null;
                        if (staff != null && _sessions.Contains(staff) && staff.OnMap)
                            Warp(session, staff.Hero.MapId, staff.Hero.X, staff.Hero.Y);
                        else
                            Send(session, Op.SP_HUD_MESSAGE, r => r.PutByte((byte)MsgType.CannotWarp));
                        break;
                    }
                case Op.CP_WARPMETO:
                    {
                        string name = packet.GetString(12);
                        if (Permitted(session, packet.OpCode) && InWorld(session, name) is Session target && target.OnMap)
                            Warp(session, target.Hero.MapId, target.Hero.X, target.Hero.Y);
                        break;
                    }
                case Op.CP_WARP:
                    {
                        short mapId = (short)packet.GetInt();
                        byte x = packet.GetByte(), y = packet.GetByte();
                        if (Permitted(session, packet.OpCode))
                            WarpTo(session, mapId, x, y);
                        break;
                    }
                case Op.CP_CHANNEL_WARP_VIA_NAME:
                    {
                        // The map's name is one word; the client sends the coordinates typed after it too.
                        string name = packet.GetString(12).Split(' ')[0];
                        byte x = packet.GetByte(), y = packet.GetByte();
                        var map = Table("maps").FirstOrDefault(m => string.Equals((string)m["engName"], name, StringComparison.OrdinalIgnoreCase));
                        if (Permitted(session, Op.CP_WARP))
                            WarpTo(session, (short?)map?["mapId"] ?? 0, x, y);
                        break;
                    }
                case Op.C2S_GM_SpawnEnemy_Req:
                    {
                        // From /spawn, or from the spawn scroll's list, which its holder may use (the scroll
                        // is used up after). A monster of that name appears on the hero's tile.
                        string name = packet.GetString(12);
                        if (!session.Hero.Items.Any(i => i.Id == 18014) && !Permitted(session, packet.OpCode))
                            break;
                        var kind = Kinds.FirstOrDefault(k => k.Type == EntityMonster && string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (kind != null)
                            Spawn(kind.Kind, session.Hero.MapId, session.Hero.X, session.Hero.Y);
                        else
                            Message(session, MsgType.InvalidCommand);
                        break;
                    }
                case Op.CP_LEVEL:
                    {
                        // Up: the experience that level needs in all (exp-en.txt), with its points. Down: the
                        // level and that experience are set.
                        string name = packet.GetString(12);
                        short level = packet.GetShort();
                        if (!Permitted(session, packet.OpCode) || !(InWorld(session, name) is Session target))
                            break;
                        var hero = target.Hero;
                        int exp = (int)(Table("exp").FirstOrDefault(t => (short)t["level"] == level - 1)?["exp"] ?? 0);
                        if (level < 1 || (level > 1 && exp == 0))
                            Message(session, MsgType.InvalidCommand);
                        else if (level > hero.Level)
                            GainExp(target, exp - hero.Exp);
                        else
                        {
                            (hero.Level, hero.Exp) = (level, exp);
                            Leveled(target);
                        }
                        break;
                    }
                case Op.CP_HIDE:
                    {
                        // The other heroes on its map see it go or come back (SP_CHANGE_VISIBILITY), and so
                        // do those it meets later.
                        bool hidden = packet.GetBool();
                        if (!Permitted(session, packet.OpCode))
                            break;
                        session.Hidden = hidden;
                        ToOthers(session, Op.SP_CHANGE_VISIBILITY, r => PutVisibility(r, session));
                        break;
                    }
                case Op.CP_BUYNUM:
                    // Billing answers unpaid, so no purchase has a number the stand-in knows.
                    if (Permitted(session, packet.OpCode))
                        Message(session, MsgType.InvalidCommand);
                    break;
                case Op.CP_ONLINE:
                    if (Permitted(session, packet.OpCode))
                        Send(session, Op.SP_RETURN_ONLINE, r => r.PutShort(_sessions.Count(s => s.Hero != null)));
                    break;
                case Op.CP_MODLIST:
                    {
                        // Every offense the stand-in keeps, of any account.
                        if (!Permitted(session, packet.OpCode))
                            break;
                        var offenses = _accounts.Values.SelectMany(a => a.Offenses.Select(o => (Account: a, Offense: o))).Take(byte.MaxValue).ToList();
                        Send(session, Op.SP_RETURN_MOD_LIST, r =>
                        {
                            r.PutByte((byte)offenses.Count);
                            foreach (var (account, offense) in offenses)
                            {
                                r.PutLong(account.Id);
                                PutOffense(r, offense);
                            }
                        });
                        break;
                    }
            }
        }

        /// <summary>
        /// /warp: to that map of the world, on the tile named, or at its way in when none is.
        /// </summary>
        void WarpTo(Session session, short mapId, byte x, byte y)
        {
            if (!Exits.Any(e => e.ToMap == mapId))
                Message(session, MsgType.InvalidCommand);
            else if (x == 0 && y == 0)
                Warp(session, mapId, Entry(mapId).X, Entry(mapId).Y);
            else
                Warp(session, mapId, x, y);
        }

        /// <summary>
        /// SP_CHANGE_VISIBILITY: the hero's handle, whether it is hidden.
        /// </summary>
        static void PutVisibility(Packet r, Session session)
        {
            r.PutInt(session.Hero.Handle);
            r.PutByte(session.Hidden);
        }

        /// <summary>
        /// A command's answer in the staff hero's chat (the channel's SP_CHAT of a command, shown in the
        /// room on view).
        /// </summary>
        static void Answer(Session session, string text)
        {
            Send(session, Op.SP_CHAT, r =>
            {
                r.PutString("", 12);
                r.PutInt(0);
                r.PutByte((byte)MessageType.Command);
                r.PutByte(0);
                r.PutString(text);
            });
        }

        /// <summary>
        /// The chat's command: /broadcast, its text to every chatter (SP_BROADCAST_CHAT), from an authority
        /// its row names.
        /// </summary>
        void OnChatCommands(Session session, Packet packet)
        {
            if (packet.OpCode != Op.CP_BROADCAST)
                return;
            packet.GetString(12);
            packet.GetInt();
            packet.GetByte();
            packet.GetByte();
            // The client sends the whole line, the command first.
            string text = packet.GetString().Substring("/broadcast".Length).Trim();
            if (session.Authority > (byte)Table("commands").First(c => (short)c["Op"] == Op.CP_BROADCAST)["authority"])
            {
                Send(session, Op.SS_MESSAGE, r => r.PutByte((byte)MsgType.InsufficientPriveleges));
                return;
            }
            foreach (var chatter in _sessions.Where(s => s.Name != null))
                Send(chatter, Op.SP_BROADCAST_CHAT, r =>
                {
                    r.PutByte(0);
                    r.PutString(text);
                });
        }
    }
}
