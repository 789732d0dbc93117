// Stand-in for the game's servers (not the real servers): trade between two heroes. It opens a trade when two
// heroes near each other have each asked to trade with the other, carries each offer to the other side, and
// once both have accepted both offers moves the offered items between the inventories it keeps.
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Session
        {
            // The connection this hero asked to trade with (the trade is open once each asked the other), the
            // hero's offer once made, and whether it accepted both offers.
            public Session Trader;
            public List<Item> Offer;
            public bool Accepted;
        }

        /// <summary>
        /// A request waits (SP_REQ_TRADE, the client's wait box) until the other hero asks in turn, as a hero
        /// seeing the trade emote does; then both offer dialogs open (SP_REQ_TRADE_OK). A hero out of the
        /// world, trading or asking another, or not within five tiles on the same map (the client's 100
        /// pixels) is refused (CannotTrade).
        /// </summary>
        void OnTrade(Session session, Packet packet)
        {
            var other = session.Trader;
            bool open = other?.Trader == session;
            switch (packet.OpCode)
            {
                case Op.CP_REQ_TRADE:
                    {
                        other = Playing(packet.GetInt());
                        if (other == null || other == session || (other.Trader != null && other.Trader != session) || !Near(session.Hero, other.Hero))
                        {
                            Message(session, MsgType.CannotTrade);
                            LowerEmote(session);
                            break;
                        }
                        session.Trader = other;
                        if (other.Trader != session)
                            Send(session, Op.SP_REQ_TRADE);
                        else
                        {
                            Send(session, Op.SP_REQ_TRADE_OK);
                            Send(other, Op.SP_REQ_TRADE_OK);
                        }
                        break;
                    }
                case Op.CP_OFFER:
                    {
                        if (!open)
                            break;
                        var offer = session.Offer = new List<Item>();
                        short count = packet.GetShort();
                        for (int i = 0; i < count; i++)
                            offer.Add(new Item { WorldId = packet.GetInt(), Id = packet.GetShort(), Amount = packet.GetInt() });
                        Send(other, Op.SP_OTHER_OFFER, r =>
                        {
                            r.PutShort(offer.Count);
                            foreach (var item in offer)
                            {
                                r.PutInt(item.WorldId);
                                r.PutShort(item.Id);
                                r.PutInt(item.Amount);
                                PutUpgrade(r, session.Hero.Items.FirstOrDefault(i => i.WorldId == item.WorldId) ?? item, true);
                            }
                        });
                        if (other.Offer != null)
                        {
                            Send(session, Op.SP_OFFERS_COMPLETE);
                            Send(other, Op.SP_OFFERS_COMPLETE);
                        }
                        break;
                    }
                case Op.CP_COMPLETE_TRADE:
                    if (!open || session.Offer == null || other.Offer == null)
                        break;
                    session.Accepted = true;
                    if (!other.Accepted)
                        break;
                    // Each side's offer goes to the other; the clients move the items themselves.
                    Give(session, other);
                    Give(other, session);
                    CloseTrade(session, Op.SP_TRADE_OK);
                    break;
                case Op.CP_REQ_TRADE_CANCEL:
                    EndTrade(session);
                    break;
            }
        }

        /// <summary>
        /// Same map, at most five tiles apart each way.
        /// </summary>
        static bool Near(Hero hero, Hero other)
        {
            return hero.MapId == other.MapId && Math.Abs(hero.X - other.X) <= 5 && Math.Abs(hero.Y - other.Y) <= 5;
        }

        /// <summary>
        /// Moves the items of the side's offer from its bag to the other's, each stack under the world id the
        /// other's client gets it with.
        /// </summary>
        void Give(Session from, Session to)
        {
            foreach (var offered in from.Offer)
            {
                var item = from.Hero.Items.FirstOrDefault(i => i.WorldId == offered.WorldId && i.Slot == 0);
                if (item == null)
                    continue;
                int amount = Math.Min(offered.Amount, item.Amount);
                item.Amount -= amount;
                if (item.Amount == 0)
                    from.Hero.Items.Remove(item);
                Stack(to.Hero, item, amount, item.WorldId);
            }
        }

        /// <summary>
        /// Ends the hero's trade or request, the offers unmoved; both sides of an open trade are told
        /// (SP_CANCEL_TRADE).
        /// </summary>
        void EndTrade(Session session)
        {
            if (session.Trader?.Trader == session)
                CloseTrade(session, Op.SP_CANCEL_TRADE);
            session.Trader = null;
        }

        /// <summary>
        /// The hero leaves its map: its trade ends, and the requests waiting on it are dropped, as the
        /// requesters' clients drop them when it leaves their sight.
        /// </summary>
        void LeaveTrade(Session session)
        {
            EndTrade(session);
            foreach (var other in _sessions.Where(s => s.Trader == session))
                other.Trader = null;
        }

        /// <summary>
        /// Tells both sides of the open trade how it ended and forgets it.
        /// </summary>
        void CloseTrade(Session session, short op)
        {
            foreach (var side in new[] { session, session.Trader })
            {
                Send(side, op);
                LowerEmote(side);
                side.Trader = null;
                side.Offer = null;
                side.Accepted = false;
            }
        }

        /// <summary>
        /// The heroes around see the hero's trade emote go down, as its client lowers it without a word
        /// when its trade ends or is refused.
        /// </summary>
        void LowerEmote(Session session)
        {
            ToOthers(session, Op.SP_EMOTE, r =>
            {
                r.PutInt(session.Hero.Handle);
                r.PutByte((byte)EmoteType.None);
                r.PutByte(true);
            });
        }
    }
}
