using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Fenmevan.Network
{
    /// <summary>
    /// One packet of the wire protocol, little-endian with UTF-8 strings. A packet being written
    /// starts with its 2-byte opcode and grows with each Put; Build lays it out as a frame. A
    /// received packet wraps one whole frame and reads from the first byte after the opcode, or
    /// after the size field of a variable packet.
    /// </summary>
    public class Packet
    {
        byte[] _data;
        int _length, _position;

        public short OpCode { get; }

        /// <summary>
        /// The bytes written so far, opcode included, or the whole frame of a received packet.
        /// </summary>
        public int Length { get { return _length; } }

        public Packet(short op)
        {
            OpCode = op;
            _data = new byte[64];
            Put(BitConverter.GetBytes(op));
        }

        public Packet(byte[] frame) : this(frame, Op.GetSize(BitConverter.ToInt16(frame, 0)) == Op.MAX_VARIETY ? 4 : 2)
        {
            OpCode = BitConverter.ToInt16(frame, 0);
        }

        Packet(byte[] data, int position)
        {
            _data = data;
            _length = data.Length;
            _position = position;
        }

        /// <summary>
        /// Writes the frame into buffer from offset: the opcode, then for a variable packet (size
        /// is Op.MAX_VARIETY) the total frame size, then the body. A fixed packet takes at most size
        /// bytes and the rest of the buffer stays zero. The frame's last two bytes are left for the
        /// checksum.
        /// </summary>
        public void Build(ref byte[] buffer, int offset, int size)
        {
            if (size == Op.MAX_VARIETY)
            {
                Buffer.BlockCopy(_data, 0, buffer, offset, 2);
                BitConverter.GetBytes((short)(_length + 4)).CopyTo(buffer, offset + 2);
                Buffer.BlockCopy(_data, 2, buffer, offset + 4, _length - 2);
            }
            else
                Buffer.BlockCopy(_data, 0, buffer, offset, Math.Min(_length, size));
        }

        public byte GetByte()
        {
            return _data[_position++];
        }

        public bool GetBool()
        {
            return GetByte() != 0;
        }

        public short GetShort()
        {
            var value = BitConverter.ToInt16(_data, _position);
            _position += 2;
            return value;
        }

        public int GetInt()
        {
            var value = BitConverter.ToInt32(_data, _position);
            _position += 4;
            return value;
        }

        public long GetLong()
        {
            var value = BitConverter.ToInt64(_data, _position);
            _position += 8;
            return value;
        }

        public float GetFloat()
        {
            var value = BitConverter.ToSingle(_data, _position);
            _position += 4;
            return value;
        }

        /// <summary>
        /// Reads a field of exactly length bytes; the text ends at the first zero byte.
        /// </summary>
        public string GetString(int length)
        {
            int end = Array.IndexOf(_data, (byte)0, _position, length);
            var value = Encoding.UTF8.GetString(_data, _position, (end < 0 ? _position + length : end) - _position);
            _position += length;
            return value;
        }

        /// <summary>
        /// Reads up to and past the zero byte that ends the text.
        /// </summary>
        public string GetString()
        {
            int end = Array.IndexOf(_data, (byte)0, _position, _length - _position);
            if (end < 0)
                end = _length;
            var value = Encoding.UTF8.GetString(_data, _position, end - _position);
            _position = end + 1;
            return value;
        }

        public byte[] GetBin(int length)
        {
            var value = new byte[length];
            Buffer.BlockCopy(_data, _position, value, 0, length);
            _position += length;
            return value;
        }

        /// <summary>
        /// Reads an int length and that many bytes of zlib data, and returns a packet over the
        /// inflated bytes that reads from their start.
        /// </summary>
        public Packet GetZlib()
        {
            var compressed = GetBin(GetInt());
            using (var input = new ZLibStream(new MemoryStream(compressed), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return new Packet(output.ToArray(), 0);
            }
        }

        public void PutByte(byte value)
        {
            Put(new[] { value });
        }

        public void PutByte(bool value)
        {
            PutByte((byte)(value ? 1 : 0));
        }

        /// <summary>
        /// Writes the low 16 bits of value.
        /// </summary>
        public void PutShort(int value)
        {
            Put(BitConverter.GetBytes((short)value));
        }

        public void PutInt(int value)
        {
            Put(BitConverter.GetBytes(value));
        }

        public void PutLong(long value)
        {
            Put(BitConverter.GetBytes(value));
        }

        public void PutFloat(float value)
        {
            Put(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes a field of exactly length bytes: the text, cut to fit, then zeros.
        /// </summary>
        public void PutString(string value, int length)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            var count = Math.Min(bytes.Length, length);
            Put(bytes, count);
            PutEmptyBin(length - count);
        }

        /// <summary>
        /// Writes the text and a zero byte after it.
        /// </summary>
        public void PutString(string value)
        {
            Put(Encoding.UTF8.GetBytes(value ?? ""));
            PutByte(0);
        }

        public void PutBin(byte[] value)
        {
            Put(value);
        }

        public void PutEmptyBin(int length)
        {
            if (length > 0)
                Put(new byte[length]);
        }

        void Put(byte[] bytes)
        {
            Put(bytes, bytes.Length);
        }

        void Put(byte[] bytes, int count)
        {
            if (_length + count > _data.Length)
                Array.Resize(ref _data, Math.Max(_data.Length * 2, _length + count));
            Buffer.BlockCopy(bytes, 0, _data, _length, count);
            _length += count;
        }
    }
}
