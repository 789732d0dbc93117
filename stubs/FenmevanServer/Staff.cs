// Stand-in for the game's servers (not the real servers): the staff's moderation tools. The setting
// FENMEVAN_STAFF names the staff accounts; the stand-in keeps each account's offenses and answers the
// moderation card, rap sheets, sanctions, bot checks and another account's purchases with the packets the
// client's handlers read, and tells the hero sanctioned.
using Fenmevan.Network;
using Fenmevan.Network.Chat;
using Fenmevan.Utils.Const;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Account
        {
            // 10 is a player; a lower number has more rights.
            public byte Authority = 10;
            public List<Offense> Offenses = new List<Offense>();
        }

        partial class Hero
        {
            // Asked for a new name at its account's next sign-in.
            public bool Namelocked;
        }

        /// <summary>
        /// A sanction given with the abuse dialog: on which hero, when (Unix seconds), for how many minutes
        /// (int.MaxValue: forever), why and by whom, and its revocation.
        /// </summary>
        class Offense
        {
            public long Id;
            public string Name, Reason, By, RevokeReason, RevokedBy;
            public Punishment Punishment;
            public Infraction Infraction;
            public int Date, Duration;
            public bool Revoked;

            /// <summary>
            /// Not revoked, and its minutes not yet over.
            /// </summary>
            public bool Runs => !Revoked && Date + Duration * 60L > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// The authority the setting FENMEVAN_STAFF ("e-mail=authority,e-mail=authority") gives this
        /// e-mail, or null for an e-mail it does not name. It is read at each sign-in.
        /// </summary>
        static byte? StaffAuthority(string email)
        {
            foreach (var entry in (Environment.GetEnvironmentVariable("FENMEVAN_STAFF") ?? "").Split(','))
            {
                var parts = entry.Split('=');
                if (parts.Length == 2 && string.Equals(parts[0].Trim(), email, StringComparison.OrdinalIgnoreCase))
                    return byte.Parse(parts[1]);
            }
            return null;
        }

        /// <summary>
        /// At sign-in: the staff setting gives the account its authority (else it keeps a player's 10, or
        /// what /promote gave it); an account under a ban is refused with the message the client shows
        /// for a blocked account.
        /// </summary>
        bool Admit(Session session, Account account)
        {
            account.Authority = StaffAuthority(account.Email) ?? account.Authority;
            if (!account.Offenses.Any(o => o.Punishment == Punishment.Ban && o.Runs))
                return true;
            Message(session, MsgType.AccountBlocked1);
            return false;
        }

        /// <summary>
        /// The player's own rap sheet in SP_LOGINOK: the offenses not revoked, each with its punishment,
        /// hero, date and minutes.
        /// </summary>
        static void PutRapSheet(Packet r, Account account)
        {
            var offenses = account.Offenses.Where(o => !o.Revoked).ToList();
            r.PutShort(offenses.Count);
            foreach (var offense in offenses)
            {
                r.PutByte((byte)offense.Punishment);
                r.PutString(offense.Name, 12);
                r.PutInt(offense.Date);
                r.PutInt(offense.Duration);
                r.PutByte(false);
            }
        }

        /// <summary>
        /// After the hero list: a namelocked hero of the account is to be renamed (SP_NAMELOCK with its
        /// place in the list; the client asks for the name and sends CP_CHANGE_HERO_NAME).
        /// </summary>
        void AskRename(Session session, bool retry = false)
        {
            int index = session.Account.Heroes.FindIndex(h => h.Namelocked) + 1;
            if (index > 0)
                Send(session, Op.SP_NAMELOCK, r =>
                {
                    r.PutByte((byte)index);
                    r.PutByte(retry);
                });
        }

        Account Owner(Hero hero)
        {
            return _accounts.Values.First(a => a.Heroes.Contains(hero));
        }

        /// <summary>
        /// The hero of that name, in any case; for none, the staff hero is told "PlayerNotFound".
        /// </summary>
        Hero Named(Session staff, string name)
        {
            var hero = _accounts.Values.SelectMany(a => a.Heroes).FirstOrDefault(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            if (hero == null)
                Message(staff, MsgType.PlayerNotFound);
            return hero;
        }

        /// <summary>
        /// The channel session of the hero of that name; for a hero not in the world the staff hero is
        /// told "PlayerNotOnline".
        /// </summary>
        Session InWorld(Session staff, string name)
        {
            var hero = Named(staff, name);
            if (hero == null)
                return null;
            var session = _sessions.FirstOrDefault(s => s.Hero == hero);
            if (session == null)
                Message(staff, MsgType.PlayerNotOnline);
            return session;
        }

        /// <summary>
        /// Whether the hero's account may make this staff request, as the client offers it: the moderation
        /// tools (card, rap sheets, offenses, sanctions, bot check) to authority below 3 and to 4 (bots),
        /// another account's purchases below 2, a command to the authority its row of commands-en.txt
        /// names. A refused request is answered "InsufficientPriveleges".
        /// </summary>
        bool Permitted(Session session, short op)
        {
            byte authority = Owner(session.Hero).Authority;
            var row = Table("commands").FirstOrDefault(c => (short)c["Op"] == op);
            bool permitted = op == Op.CP_GET_PURCHASES ? authority < 2
                : row != null && op != Op.CP_BOT ? authority <= (byte)row["authority"]
                : authority < 3 || authority == 4;
            if (!permitted)
                Message(session, MsgType.InsufficientPriveleges);
            return permitted;
        }

        /// <summary>
        /// The moderation card (SP_PLAYER_MODERATION): every hero of the named hero's account, with its
        /// level, last play and address.
        /// </summary>
        void Moderate(Session session, string name)
        {
            var hero = Named(session, name);
            if (hero == null)
                return;
            var account = Owner(hero);
            // Every client reaches the stand-in on loopback.
            int address = BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0);
            Send(session, Op.SP_PLAYER_MODERATION, r =>
            {
                r.PutString(hero.Name, 12);
                r.PutByte((byte)account.Heroes.Count);
                foreach (var each in account.Heroes)
                {
                    r.PutLong(account.Id);
                    r.PutString(each.Name, 12);
                    r.PutShort(each.Level);
                    r.PutLong(each.LastPlayed);
                    r.PutInt(address);
                }
            });
        }

        void OnStaff(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_PLAYER_MODERATION:
                    if (Permitted(session, packet.OpCode))
                        Moderate(session, packet.GetString(12));
                    break;
                case Op.CP_GET_RAP_SHEET:
                    {
                        long accountId = packet.GetLong();
                        var account = _accounts.Values.FirstOrDefault(a => a.Id == accountId);
                        if (account != null && Permitted(session, packet.OpCode))
                            SendRapSheet(session, account);
                        break;
                    }
                case Op.CP_GET_SINGLE_OFFENSE:
                    {
                        long id = packet.GetLong();
                        var offense = _accounts.Values.SelectMany(a => a.Offenses).FirstOrDefault(o => o.Id == id);
                        if (offense == null || !Permitted(session, packet.OpCode))
                            break;
                        Send(session, Op.SP_RETURN_SINGLE_OFFENSE, r =>
                        {
                            r.PutString(offense.Name, 12);
                            r.PutLong(offense.Id);
                            r.PutByte((byte)offense.Punishment);
                            r.PutByte((byte)offense.Infraction);
                            r.PutInt(offense.Date);
                            r.PutInt(offense.Duration);
                            r.PutString(offense.By, 12);
                            PutNote(r, offense.Reason);
                            r.PutByte(offense.Revoked);
                            if (offense.Revoked)
                            {
                                PutNote(r, offense.RevokeReason);
                                r.PutString(offense.RevokedBy, 12);
                            }
                        });
                        break;
                    }
                case Op.CP_REVOKE_OFFENSE:
                    {
                        long id = packet.GetLong();
                        packet.GetString(12);
                        string reason = packet.GetString(256);
                        var offense = _accounts.Values.SelectMany(a => a.Offenses).FirstOrDefault(o => o.Id == id);
                        if (offense == null || !Permitted(session, packet.OpCode))
                            break;
                        offense.Revoked = true;
                        offense.RevokeReason = reason;
                        offense.RevokedBy = session.Hero.Name;
                        SendRapSheet(session, _accounts.Values.First(a => a.Offenses.Contains(offense)));
                        break;
                    }
                case Op.CP_BAN:
                    {
                        // The abuse dialog sends it for every punishment (and CP_MUTE to the chat for a
                        // mute, which this offense already holds).
                        string name = packet.GetString(12);
                        var punishment = (Punishment)packet.GetByte();
                        var infraction = (Infraction)packet.GetByte();
                        int duration = packet.GetInt();
                        string reason = packet.GetString();
                        if (!Permitted(session, packet.OpCode) || !(Named(session, name) is Hero hero))
                            break;
                        var offense = new Offense
                        {
                            Id = _nextId++, Name = hero.Name, Punishment = punishment, Infraction = infraction, Duration = duration,
                            Date = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Reason = reason, By = session.Hero.Name
                        };
                        Owner(hero).Offenses.Add(offense);
                        SendRapSheet(session, Owner(hero));
                        var target = _sessions.FirstOrDefault(s => s.Hero == hero);
                        // A namelock asks for a new name at the next sign-in, so the hero in the world is
                        // signed out (SP_LOGOUT); the others are told at once (SP_BAN: a warning, a mute,
                        // or a ban on which the client disconnects).
                        hero.Namelocked |= punishment == Punishment.Namelock;
                        if (target == null)
                            break;
                        if (punishment == Punishment.Namelock)
                            Send(target, Op.SP_LOGOUT, r => r.PutByte(0));
                        else
                            Send(target, Op.SP_BAN, r =>
                            {
                                r.PutByte((byte)punishment);
                                r.PutByte((byte)infraction);
                                r.PutInt(offense.Date);
                                r.PutInt(duration);
                            });
                        break;
                    }
                case Op.CP_BOT:
                    {
                        // The hero's client answers with its record of the packets it sent (CP_RETURN_PACKETS),
                        // which carries back the staff hero's id.
                        string name = packet.GetString(12);
                        if (Permitted(session, packet.OpCode) && InWorld(session, name) is Session target)
                            Send(target, Op.SP_GET_PACKETS, r => r.PutLong(session.Hero.Id));
                        break;
                    }
                case Op.CP_RETURN_PACKETS:
                    {
                        // The record goes to the staff hero as the timeline the list dialog shows
                        // (SP_BOTTERS): the hero, its account, each opcode and time.
                        long staffId = packet.GetLong();
                        byte count = packet.GetByte();
                        var sent = Enumerable.Range(0, count).Select(i => (Op: packet.GetShort(), Time: packet.GetInt())).ToList();
                        var staff = _sessions.FirstOrDefault(s => s.Hero?.Id == staffId);
                        if (staff != null)
                            Send(staff, Op.SP_BOTTERS, r =>
                            {
                                r.PutString(session.Hero.Name, 12);
                                r.PutLong(Owner(session.Hero).Id);
                                r.PutByte(count);
                                foreach (var each in sent)
                                {
                                    r.PutShort(each.Op);
                                    r.PutInt(each.Time);
                                }
                            });
                        break;
                    }
                case Op.CP_GET_PURCHASES:
                    {
                        // Another account's purchases: none, as billing answers unpaid, and no refunds.
                        string name = packet.GetString(12);
                        if (Permitted(session, packet.OpCode) && Named(session, name) is Hero hero)
                            Send(session, Op.SP_PURCHASES, r =>
                            {
                                r.PutLong(Owner(hero).Id);
                                r.PutByte(0);
                                r.PutShort(0);
                            });
                        break;
                    }
                case Op.SP_REFUND:
                    // The stand-in keeps no purchase to refund.
                    Message(session, MsgType.CannotRefund);
                    break;
            }
        }

        /// <summary>
        /// The account's rap sheet (SP_RETURN_RAP_SHEET), asked for or new after a sanction or a
        /// revocation: the staff's rap sheet dialog shows it.
        /// </summary>
        void SendRapSheet(Session session, Account account)
        {
            var offenses = account.Offenses.Take(byte.MaxValue).ToList();
            Send(session, Op.SP_RETURN_RAP_SHEET, r =>
            {
                r.PutLong(account.Id);
                r.PutByte((byte)offenses.Count);
                foreach (var offense in offenses)
                    PutOffense(r, offense);
            });
        }

        /// <summary>
        /// An offense of a staff's rap sheet or list: hero, id, date, minutes, punishment, giver, revoked.
        /// </summary>
        static void PutOffense(Packet r, Offense offense)
        {
            r.PutString(offense.Name, 12);
            r.PutLong(offense.Id);
            r.PutInt(offense.Date);
            r.PutInt(offense.Duration);
            r.PutByte((byte)offense.Punishment);
            r.PutString(offense.By, 12);
            r.PutByte(offense.Revoked);
        }

        /// <summary>
        /// A note of a single offense: its length in a byte, then the text.
        /// </summary>
        static void PutNote(Packet r, string note)
        {
            int length = Math.Min(Encoding.UTF8.GetByteCount(note), byte.MaxValue);
            r.PutByte((byte)length);
            r.PutString(note, length);
        }

        /// <summary>
        /// The hero list's rename of a namelocked hero (CP_CHANGE_HERO_NAME): a free name ends the namelock
        /// and the list comes again; a taken or empty one is asked for again.
        /// </summary>
        void OnRename(Session session, Packet packet)
        {
            if (packet.OpCode != Op.CP_CHANGE_HERO_NAME)
                return;
            byte index = packet.GetByte();
            string name = packet.GetString(12);
            var hero = session.Account.Heroes.ElementAtOrDefault(index - 1);
            if (hero == null || !hero.Namelocked)
                return;
            if (string.IsNullOrWhiteSpace(name) || _accounts.Values.SelectMany(a => a.Heroes).Any(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                AskRename(session, true);
                return;
            }
            hero.Name = name;
            hero.Namelocked = false;
            SendCharacterList(session);
            AskRename(session);
        }

        /// <summary>
        /// Whether the chatter may join the room: the staff rooms CM and Audit take the authorities the
        /// client offers them to (below 3, and 4), as the chat connection told it; a refused join is
        /// answered "InsufficientPriveleges" (SS_MESSAGE).
        /// </summary>
        bool MayJoin(Session session, int roomId)
        {
            if ((roomId != (int)ChatRooms.CM && roomId != (int)ChatRooms.Audit) || session.Authority < 3 || session.Authority == 4)
                return true;
            Send(session, Op.SS_MESSAGE, r => r.PutByte((byte)MsgType.InsufficientPriveleges));
            return false;
        }

        /// <summary>
        /// A text of the game's messages (Fenmevan/Data/messages-en.txt, copied beside the program).
        /// </summary>
        static string Message(string key)
        {
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "messages-en.txt"));
            return (string)JsonNode.Parse(text.Substring(text.IndexOf('\n') + 1))[key];
        }

        /// <summary>
        /// Whether the chatter's account is under a mute; its line is then refused with a notice of the
        /// minutes left (SP_SEND_NOTICE).
        /// </summary>
        bool Muted(Session session)
        {
            var hero = _accounts.Values.SelectMany(a => a.Heroes).FirstOrDefault(h => h.Name == session.Name);
            var mute = hero == null ? null : Owner(hero).Offenses.Where(o => o.Punishment == Punishment.Mute && o.Runs).OrderBy(o => o.Date + o.Duration * 60L).LastOrDefault();
            if (mute == null)
                return false;
            // The time left as the client's mute dialog shows a mute's length.
            var left = TimeSpan.FromSeconds(mute.Date + mute.Duration * 60L - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            string text = Message("Muted") + (mute.Duration == int.MaxValue ? Message("Forever") : $"{left.Days} Days, {left.Hours} Hrs, and {left.Minutes} Min");
            Send(session, Op.SP_SEND_NOTICE, r =>
            {
                r.PutByte((byte)MessageType.Warning);
                r.PutByte((byte)text.Length);
                r.PutString(text);
            });
            return true;
        }
    }
}
