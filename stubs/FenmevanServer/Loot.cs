// Stand-in for the game's channel server (not the real server): loot piles. A slain monster leaves its items
// in a pile that every hero on the map sees; the items a hero takes go into its inventory, and an emptied
// pile is gone, as is one left for a minute.
using Fenmevan.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        /// <summary>
        /// A pile on a map tile: its items (an id of items-en.txt and an amount) in the order the client lists
        /// them.
        /// </summary>
        class Pile
        {
            public int Handle;
            public short MapId;
            public byte X, Y;
            public List<(short Item, int Amount)> Items;
        }

        readonly List<Pile> _piles = new List<Pile>();

        // A pile left untaken is gone after this while.
        static readonly TimeSpan PileTime = TimeSpan.FromMinutes(1);

        void OnLoot(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_LOOT_ITEMS:
                    {
                        // The pile's handle, then each item taken: its id and amount (the whole of it).
                        int handle = packet.GetInt();
                        var pile = _piles.FirstOrDefault(p => p.Handle == handle && p.MapId == session.Hero.MapId);
                        byte count = packet.GetByte();
                        var taken = new List<(short, int)>();
                        for (int i = 0; i < count; i++)
                        {
                            short itemId = (short)packet.GetInt();
                            packet.GetInt();
                            if (pile != null && pile.Items.Any(item => item.Item == itemId))
                                taken.Add(pile.Items.First(item => item.Item == itemId));
                        }
                        // A pile gone meanwhile (taken, or its time over) is told gone again.
                        if (pile == null)
                            Send(session, Op.SP_REMOVE_LOOT, r => r.PutInt(handle));
                        if (pile == null || taken.Count == 0)
                            break;
                        foreach (var item in taken)
                        {
                            pile.Items.Remove(item);
                            AddItem(session, item.Item1, item.Item2);
                        }
                        // The client keeps its pile as it came, so what is left comes as a new one.
                        Remove(pile);
                        if (pile.Items.Count > 0)
                            Drop(pile.MapId, pile.X, pile.Y, pile.Items);
                        break;
                    }
            }
        }

        /// <summary>
        /// Lays a pile of these items on the tile, seen by the heroes on the map, until it is taken or its
        /// time is over.
        /// </summary>
        void Drop(short mapId, byte x, byte y, IEnumerable<(short Item, int Amount)> items)
        {
            var pile = new Pile { Handle = _nextHandle++, MapId = mapId, X = x, Y = y, Items = items.ToList() };
            _piles.Add(pile);
            foreach (var session in Heroes(mapId))
                ShowPile(session, pile);
            Task.Delay(PileTime).ContinueWith(t =>
            {
                lock (_lock)
                {
                    if (_piles.Contains(pile))
                        Remove(pile);
                }
            });
        }

        void Remove(Pile pile)
        {
            _piles.Remove(pile);
            foreach (var session in Heroes(pile.MapId))
                Send(session, Op.SP_REMOVE_LOOT, r => r.PutInt(pile.Handle));
        }

        /// <summary>
        /// The piles of the hero's map, as it enters.
        /// </summary>
        void ShowPiles(Session session)
        {
            foreach (var pile in _piles.Where(p => p.MapId == session.Hero.MapId))
                ShowPile(session, pile);
        }

        /// <summary>
        /// SP_ADD_LOOT: handle, tile, each item's id and amount (the loot carries no item with an upgrade).
        /// </summary>
        static void ShowPile(Session session, Pile pile)
        {
            Send(session, Op.SP_ADD_LOOT, r =>
            {
                r.PutInt(pile.Handle);
                r.PutByte(pile.X);
                r.PutByte(pile.Y);
                r.PutByte((byte)pile.Items.Count);
                foreach (var item in pile.Items)
                {
                    r.PutShort(item.Item);
                    r.PutInt(item.Amount);
                }
            });
        }
    }
}
