/*
 * Stores the achievement flags received from the server as a list of booleans indexed by
 * achievement id.
 */
using Fenmevan.Network;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.WorldContent
{
    public class Achievements
    {
        public List<bool> Data { get; protected set; }
        public Achievements()
        {
            Data = new List<bool>();
        }

        /// <summary>
        /// Reads two ints and appends 32 bits from each, lowest bit first, giving 64 flags: bit 0
        /// of the first int is id 0 and bit 0 of the second is id 32. A second call appends more
        /// entries instead of replacing them.
        /// </summary>
        public void Set(Packet packet)
        {
            int bits1 = packet.GetInt();
            int bits2 = packet.GetInt();
            var flags1 = new BitArray(new int[] { bits1 });
            var flags2 = new BitArray(new int[] { bits2 });
            Data.AddRange(flags1.Cast<bool>().ToList());
            Data.AddRange(flags2.Cast<bool>().ToList());
        }

        /// <summary>
        /// id must be below Data.Count, so Set has to run first.
        /// </summary>
        internal void Achieve(short id)
        {
            Data[id] = true;
        }
    }
}
