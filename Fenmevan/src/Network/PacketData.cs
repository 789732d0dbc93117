using System;

namespace Fenmevan.Network
{
    /// <summary>
    /// One queued opcode and the time it was queued, in Unix seconds.
    /// </summary>
    public class PacketData
    {
        public short OpCode { get; }
        public int Time { get; }
        public string PacketName { get { return Op.GetName(OpCode); } }

        public PacketData(short opCode) : this(opCode, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds())
        {
        }

        public PacketData(short opCode, int time)
        {
            OpCode = opCode;
            Time = time;
        }
    }
}
