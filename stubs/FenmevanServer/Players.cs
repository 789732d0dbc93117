// Stand-in for the game's servers (not the real servers): other players. It answers a player's card and keeps
// friends per hero, telling them when a friend enters or leaves the world.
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
            public List<Hero> Friends = new List<Hero>();
        }

        void OnPlayers(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_GET_PLAYER_APPEARANCE:
                    {
                        // The card of a hero in the world carries its handle; an absent hero's carries 0.
                        string name = packet.GetString(12);
                        var account = _accounts.Values.FirstOrDefault(a => a.Heroes.Any(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase)));
                        if (account == null)
                        {
                            Message(session, MsgType.PlayerNotFound);
                            break;
                        }
                        var hero = account.Heroes.First(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
                        Send(session, Op.SP_RETURN_PLAYER_APPEARANCE, r =>
                        {
                            r.PutInt(_sessions.Any(s => s.Hero == hero) ? hero.Handle : 0);
                            r.PutShort(hero.PkPoints);
                            PutHero(r, hero, account.Heroes.IndexOf(hero) + 1);
                        });
                        break;
                    }
                case Op.CP_BEFRIEND:
                    {
                        long id = packet.GetLong();
                        var friend = _accounts.Values.SelectMany(a => a.Heroes).FirstOrDefault(h => h.Id == id);
                        if (friend != null && !session.Hero.Friends.Contains(friend))
                        {
                            session.Hero.Friends.Add(friend);
                            // The first friend is an achievement (earned once).
                            Achieve(session, 2);
                        }
                        break;
                    }
                case Op.CP_UNFRIEND:
                    {
                        long id = packet.GetLong();
                        session.Hero.Friends.RemoveAll(h => h.Id == id);
                        break;
                    }
            }
        }

        /// <summary>
        /// The friends block of SP_CHANNEL_CONNECT_OK: the count, then one text of name and flag pairs,
        /// "name,1,name,0", 1 for a friend in the world.
        /// </summary>
        void PutFriends(Packet r, Hero hero)
        {
            r.PutShort(hero.Friends.Count);
            if (hero.Friends.Count > 0)
                r.PutString(string.Join(",", hero.Friends.Select(f => f.Name + "," + (_sessions.Any(s => s.Hero == f) ? 1 : 0))));
        }

        /// <summary>
        /// Tells the heroes in the world who list this session's hero as a friend that it entered or left
        /// the world (SP_FRIEND_CONNECTED, SP_FRIEND_DISCONNECTED). A session without a hero tells no one.
        /// </summary>
        void TellFriends(Session session, short op)
        {
            foreach (var other in _sessions.Where(s => s.Hero != null && s.Hero.Friends.Contains(session.Hero)))
                Send(other, op, r => r.PutString(session.Hero.Name, 12));
        }
    }
}
