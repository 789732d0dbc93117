// Stand-in for the game's servers (not the real servers): parties. It carries invites between heroes, keeps
// each party (its members, its captain and its chat room) and tells the members who joins, leaves or is put
// out, who becomes captain, who comes and goes, and how each member's HP stands.
using Fenmevan.Network;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        /// <summary>
        /// Up to four heroes, one of them captain. Its id is also the id of its chat room.
        /// </summary>
        class Party
        {
            public int Id;
            public Hero Captain;
            public List<Hero> Members = new List<Hero>();
        }

        partial class Hero
        {
            public Party Party;
        }

        /// <summary>
        /// An invite carries the inviter's handle, which the invitee's answer names. A party forms when the
        /// first invite is accepted, with the inviter as captain; it holds on while its members come and go,
        /// and breaks up when its captain leaves or one hero is left, as the members' clients have it. The
        /// chat room is keyed by the party, so a new captain (CP_REASSIGN_PARTY_CHAT) leaves it as it is.
        /// </summary>
        void OnParty(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_INVITE_PARTY_MEMBER:
                    {
                        var other = Playing(packet.GetInt());
                        if (other == null)
                            Message(session, MsgType.PlayerNotOnline);
                        else if (other.Hero.Party != null)
                            Message(session, MsgType.PlayerAlreadyInParty);
                        else
                            Send(other, Op.SP_RECEIVE_PARTY_INVITE, r =>
                            {
                                r.PutInt(hero.Handle);
                                r.PutString(hero.Name, 12);
                            });
                        break;
                    }
                case Op.CP_RESCIND_PARTY_INVITE:
                    SendHandle(Playing(packet.GetInt()), Op.SP_RESCIND_PARTY_INVITE, hero.Handle);
                    break;
                case Op.CP_REJECT_PARTY_INVITE:
                    SendHandle(Playing(packet.GetInt()), Op.SP_PARTY_INVITE_REJECTED, hero.Handle);
                    break;
                case Op.CP_ACCEPT_PARTY_INVITE:
                    {
                        int handle = packet.GetInt();
                        var inviter = Playing(handle);
                        if (inviter == null || hero.Party != null)
                            break;
                        var party = inviter.Hero.Party;
                        if (party?.Members.Count == 4)
                        {
                            SendHandle(session, Op.SP_PARTY_FULL, handle);
                            break;
                        }
                        var joined = new List<Session> { session };
                        if (party == null)
                        {
                            // The first id no chat room holds, above the named rooms and below the whisper
                            // rooms; its room is kept from now on.
                            party = inviter.Hero.Party = new Party { Id = Enumerable.Range(13, 2008).First(id => !_rooms.ContainsKey(id)), Captain = inviter.Hero };
                            party.Members.Add(inviter.Hero);
                            Room(party.Id);
                            joined.Add(inviter);
                        }
                        party.Members.Add(hero);
                        hero.Party = party;
                        // Each new member's client joins the party's chat room on this answer.
                        foreach (var member in joined)
                            Send(member, Op.SP_ACCEPT_PARTY_OK, r =>
                            {
                                r.PutInt(party.Id);
                                r.PutLong(hero.Id);
                                r.PutString(party.Captain.Name, 12);
                            });
                        SendMembers(party);
                        break;
                    }
                case Op.CP_KICK_PARTY_MEMBER:
                    {
                        // A hero leaves by putting itself out; only the captain puts out another.
                        long id = packet.GetLong();
                        var party = hero.Party;
                        var member = party?.Members.FirstOrDefault(m => m.Id == id);
                        if (member == null || (member != hero && party.Captain != hero))
                            break;
                        foreach (var other in Online(party))
                            Send(other, Op.SP_KICK_PLAYER_PARTY, r => r.PutLong(id));
                        party.Members.Remove(member);
                        member.Party = null;
                        if (member == party.Captain || party.Members.Count == 1)
                            foreach (var left in party.Members)
                                left.Party = null;
                        break;
                    }
                case Op.CP_REASSIGN_PARTY_CAPTAIN:
                    {
                        packet.GetInt();
                        string name = packet.GetString(12);
                        var other = hero.Party?.Captain == hero ? Online(hero.Party).FirstOrDefault(s => s.Hero.Name == name) : null;
                        if (other != null)
                            Send(other, Op.SP_REQUEST_CAPTAIN);
                        break;
                    }
                case Op.CP_REQUEST_CAPTAIN_RESPONSE:
                    {
                        var party = hero.Party;
                        if (party == null)
                            break;
                        if (packet.GetBool())
                        {
                            party.Captain = hero;
                            SendMembers(party);
                        }
                        else
                            foreach (var captain in Online(party).Where(s => s.Hero == party.Captain))
                                Message(captain, MsgType.PartyCaptainRejected);
                        break;
                    }
                case Op.CP_GAME_READY_OK:
                    // A member back in the world finds its party and chat room again; the others see it
                    // come back.
                    if (hero.Party == null)
                        break;
                    Send(session, Op.SP_ACCEPT_PARTY_OK, r =>
                    {
                        r.PutInt(hero.Party.Id);
                        r.PutLong(hero.Id);
                        r.PutString(hero.Party.Captain.Name, 12);
                    });
                    TellConnection(session, true);
                    SendMembers(hero.Party);
                    break;
                case Op.CP_JOIN_PARTY_CHAT:
                    {
                        // On the chat connection: the party's room.
                        int roomId = packet.GetInt();
                        if (!Room(roomId).Contains(session))
                        {
                            Room(roomId).Add(session);
                            TellRoom(session, roomId, Op.SP_PLAYER_JOINED_CHAT);
                        }
                        Send(session, Op.SP_PRIVATE_ROOM_ID, r =>
                        {
                            r.PutInt(roomId);
                            // Room type 7: party.
                            r.PutByte(7);
                        });
                        break;
                    }
                case Op.CP_DISBAND_PARTY_CHAT:
                    {
                        // A client out of its party leaves the party's room; the last one out frees its id.
                        int roomId = packet.GetInt();
                        if (Room(roomId).Remove(session))
                            TellRoom(session, roomId, Op.SP_PLAYER_LEFT_CHAT);
                        if (Room(roomId).Count == 0)
                            _rooms.Remove(roomId);
                        Send(session, Op.SP_LEAVE_ROOM_OK, r => r.PutInt(roomId));
                        break;
                    }
            }
        }

        /// <summary>
        /// The connection of the hero in the world with this handle, if any.
        /// </summary>
        Session Playing(int handle)
        {
            return _sessions.FirstOrDefault(s => s.Hero != null && s.Hero.Handle == handle);
        }

        /// <summary>
        /// The connections of the party's members in the world.
        /// </summary>
        List<Session> Online(Party party)
        {
            return _sessions.Where(s => s.Hero != null && party.Members.Contains(s.Hero)).ToList();
        }

        /// <summary>
        /// Sends a packet that holds one handle, when there is someone to send it to.
        /// </summary>
        static void SendHandle(Session session, short op, int handle)
        {
            if (session != null)
                Send(session, op, r => r.PutInt(handle));
        }

        /// <summary>
        /// Each member in the world gets the party as SP_PARTY_MEMBERS has it: the count with itself, then
        /// every other member (handle, 0 when out of the world; name, id, not ready, whether captain,
        /// looks), then the HP of those in the world. The client counts itself captain unless
        /// another member is.
        /// </summary>
        void SendMembers(Party party)
        {
            var online = Online(party);
            foreach (var session in online)
            {
                Send(session, Op.SP_PARTY_MEMBERS, r =>
                {
                    r.PutByte((byte)party.Members.Count);
                    foreach (var member in party.Members.Where(m => m != session.Hero))
                    {
                        r.PutInt(online.Any(s => s.Hero == member) ? member.Handle : 0);
                        r.PutString(member.Name, 12);
                        r.PutLong(member.Id);
                        // The client reads this flag as the member's readiness for a boss fight.
                        r.PutByte(false);
                        r.PutByte(member == party.Captain);
                        r.PutByte(member.Gender);
                        PutLooks(r, member);
                    }
                });
                foreach (var other in online.Where(s => s != session))
                    SendPartyHp(session, other.Hero);
            }
        }

        /// <summary>
        /// Tells the hero's party in the world how its HP stands (SP_MODIFY_PARTYMEMBER_HP).
        /// </summary>
        void TellPartyHp(Session session)
        {
            if (session.Hero.Party != null)
                foreach (var other in Online(session.Hero.Party).Where(s => s != session))
                    SendPartyHp(other, session.Hero);
        }

        static void SendPartyHp(Session session, Hero member)
        {
            // HP travels as unsigned shorts.
            Send(session, Op.SP_MODIFY_PARTYMEMBER_HP, r =>
            {
                r.PutInt(member.Handle);
                r.PutShort(member.Hp + short.MinValue);
                r.PutShort(member.MaxHp + short.MinValue);
            });
        }

        /// <summary>
        /// Tells the other members in the world that the hero entered or left it (SP_PARTY_CONN_CHANGED),
        /// with its handle, 0 once out.
        /// </summary>
        void TellConnection(Session session, bool playing)
        {
            var hero = session.Hero;
            if (hero?.Party == null)
                return;
            foreach (var other in Online(hero.Party).Where(s => s != session))
                Send(other, Op.SP_PARTY_CONN_CHANGED, r =>
                {
                    r.PutInt(playing ? hero.Handle : 0);
                    r.PutLong(hero.Id);
                    r.PutByte(playing);
                    r.PutByte(hero.Gender);
                    PutLooks(r, hero);
                });
        }
    }
}
