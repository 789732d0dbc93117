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
                            Send(session, Op.SP_MESSAGE, r => r.PutByte((byte)MsgType.InvalidCommand));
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
                case Op.CP_BUYNUM:
                    // Billing answers unpaid, so no purchase has a number the stand-in knows.
                    if (Permitted(session, packet.OpCode))
                        Send(session, Op.SP_MESSAGE, r => r.PutByte((byte)MsgType.InvalidCommand));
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
