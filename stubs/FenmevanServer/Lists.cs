// Stand-in for the game's servers (not the real servers): the account menu's lists. It keeps each account's
// achievements and answers Achievements, Leaderboard and Bestiary with the packets the client's handlers
// read, from the heroes it holds.
using Fenmevan.Network;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Account
        {
            // The achievements earned, a bit per id as the client reads them, and the Nummus their
            // rewards gave.
            public long Achieved;
            public short Nummus;
        }

        /// <summary>
        /// Records an achievement of achievements-en.txt for the hero's account, once: credits its
        /// reward (numN: N Nummus, as the client credits it) and tells the client (SP_ACHIEVEMENT).
        /// </summary>
        void Achieve(Session session, int achievementId)
        {
            var account = _accounts.Values.First(a => a.Heroes.Contains(session.Hero));
            var data = Table("achievements").FirstOrDefault(a => (int)a["id"] == achievementId);
            if (data == null || (account.Achieved & (1L << achievementId)) != 0)
                return;
            account.Achieved |= 1L << achievementId;
            account.Nummus += short.Parse(((string)data["reward"]).Substring(3));
            Send(session, Op.SP_ACHIEVEMENT, r => r.PutShort(achievementId));
        }

        /// <summary>
        /// The name and level a monster kind shows in the Bestiary; the area that places the monsters
        /// tells them. Without it a kind shows its number.
        /// </summary>
        partial void DescribeMonster(int kind, ref string name, ref short level);

        void OnLists(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_GET_ACHIEVEMENTS:
                    // The dialog shows each achievement of the data as complete or not, from the flags
                    // of the enter-world; the 14 counters it reads belong to achievements the data does
                    // not hold, so they are all 0.
                    Send(session, Op.SP_RETURN_ACHIEVEMENTS);
                    break;
                case Op.CP_GET_LB:
                    {
                        // Every hero the stand-in holds, by level, then experience (the value shown).
                        var heroes = _accounts.Values.SelectMany(a => a.Heroes).OrderByDescending(h => h.Level).ThenByDescending(h => h.Exp).Take(byte.MaxValue).ToList();
                        Send(session, Op.SP_LB, r =>
                        {
                            r.PutByte((byte)heroes.Count);
                            foreach (var hero in heroes)
                            {
                                r.PutString(hero.Name, 12);
                                r.PutShort(hero.Level);
                                r.PutLong(hero.Exp);
                            }
                        });
                        break;
                    }
                case Op.CP_GET_BESTIARY:
                    {
                        var kills = session.Hero.Kills.Take(byte.MaxValue).ToList();
                        Send(session, Op.SP_RETURN_BESTIARY, r =>
                        {
                            r.PutByte((byte)kills.Count);
                            foreach (var kind in kills)
                            {
                                string name = kind.Key.ToString();
                                short level = 0;
                                DescribeMonster(kind.Key, ref name, ref level);
                                r.PutShort(kind.Key);
                                r.PutString(name, 12);
                                r.PutShort(level);
                                r.PutInt(kind.Value);
                                // The first sprite, a monster.
                                r.PutByte(0);
                                r.PutByte(1);
                            }
                        });
                        break;
                    }
            }
        }
    }
}
