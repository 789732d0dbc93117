/*
 * Runs the client's real channel against a loopback TcpListener that plays the server. The
 * constructor opens the listener on a free port, connects the channel to it and keeps the accepted
 * server-side stream; Dispose closes all three. Tests trigger client senders or write frames built
 * by Frame, then read what the client sent with ReadFrame, which skips pings, sizes each frame and
 * checks its two-character checksum. A second class checks that saved credentials survive a save
 * and load without the password appearing in the file.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Fenmevan.Tests.Network
{
    /// <summary>
    /// The real FenmevanClient.Channel against a loopback listener that plays the server: it reads
    /// and writes frames with the library's own Packet and Op, as a server would.
    /// </summary>
    [Collection(GameFixture.Name)]
    public class ProtocolTests : IDisposable
    {
        TcpListener _listener;
        TcpClient _server;
        NetworkStream _stream;

        public ProtocolTests()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            // A channel that opens while an account name is set wants the game's screens.
            Account.Instance.Reset();
            FenmevanClient.Channel.Connect("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);
            _server = _listener.AcceptTcpClient();
            _stream = _server.GetStream();
            // A frame that never comes makes the read fail after 5 s instead of hanging the test.
            _stream.ReadTimeout = 5000;
        }

        public void Dispose()
        {
            FenmevanClient.Channel.Disconnect();
            _server.Dispose();
            _listener.Stop();
        }

        [Fact]
        public void SendersFrameTheFieldsTheServerReads()
        {
            CharacterSend.CP_MOVE_PC(new Position(65, 41), new Vector2(1, 0));
            Send.CP_BAN("Villain", Punishment.Mute, Infraction.Spamming, 90, "spam in town");

            // Frames arrive in the order sent, so the move is read before the ban.
            var move = new Packet(ReadFrame());
            Assert.Equal(Op.CP_MOVE_PC, move.OpCode);
            Assert.Equal(new byte[] { 3, 2, (byte)Direction.East }, new[] { move.GetByte(), move.GetByte(), move.GetByte() });

            var ban = new Packet(ReadFrame());
            Assert.Equal(Op.CP_BAN, ban.OpCode);
            Assert.Equal("Villain", ban.GetString(12));
            Assert.Equal((byte)Punishment.Mute, ban.GetByte());
            Assert.Equal((byte)Infraction.Spamming, ban.GetByte());
            Assert.Equal(90, ban.GetInt());
            Assert.Equal("spam in town", ban.GetString());
        }

        [Fact]
        public void HandlerAnswersAWellFormedFrameAndATamperedOneIsDropped()
        {
            // The move is sent and consumed first so the client has exactly one sent packet to
            // report in its reply.
            CharacterSend.CP_MOVE_PC(new Position(20, 20), new Vector2(0, -1));
            ReadFrame();

            var request = new Packet(Op.SP_GET_PACKETS);
            request.PutLong(42);
            var frame = Frame(request);
            var tampered = (byte[])frame.Clone();
            // Flipping a bit in the body leaves the stored checksum wrong, so only the untouched
            // copy gets an answer and a single reply is expected.
            tampered[2] ^= 1;
            _stream.Write(tampered);
            _stream.Write(frame);

            var reply = new Packet(ReadFrame());
            Assert.Equal(Op.CP_RETURN_PACKETS, reply.OpCode);
            Assert.Equal(42, reply.GetLong());
            // The reply lists one packet: its opcode and a Unix time within the last minute.
            Assert.Equal(1, reply.GetByte());
            Assert.Equal(Op.CP_MOVE_PC, reply.GetShort());
            Assert.InRange(reply.GetInt(), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        [Fact]
        public void AFrameWhoseOpcodeIsSplitAcrossTwoReadsIsHandled()
        {
            var request = new Packet(Op.SP_GET_PACKETS);
            request.PutLong(42);
            var frame = Frame(request);
            // The first read ends one byte into the second frame.
            _stream.Write(frame.Append(frame[0]).ToArray());
            // The pause makes the two writes likely to arrive as separate reads, leaving the
            // second frame's opcode cut after its first byte.
            Thread.Sleep(200);
            _stream.Write(frame.Skip(1).ToArray());

            Assert.Equal(Op.CP_RETURN_PACKETS, new Packet(ReadFrame()).OpCode);
            Assert.Equal(Op.CP_RETURN_PACKETS, new Packet(ReadFrame()).OpCode);
        }

        /// <summary>
        /// Reads one client frame by its opcode's size (or its size field) and checks its checksum. The
        /// pings that the game's update sends every 10 s of connection (a bare opcode) are passed over.
        /// </summary>
        byte[] ReadFrame()
        {
            var frame = Read(2);
            while (BitConverter.ToInt16(frame, 0) == Op.CP_PING)
                frame = Read(2);
            int size = Op.GetSize(BitConverter.ToInt16(frame, 0));
            // A size of MAX_VARIETY marks a variable-length frame whose total length, opcode
            // included, is the short at bytes 2 to 3.
            if (size == Op.MAX_VARIETY)
            {
                frame = frame.Concat(Read(2)).ToArray();
                size = BitConverter.ToInt16(frame, 2);
            }
            // Reads the rest of the frame; for a fixed size of 12, two bytes are already read and
            // ten follow.
            frame = frame.Concat(Read(size - frame.Length)).ToArray();
            Assert.Equal(Checksum(frame), Encoding.ASCII.GetString(frame, size - 2, 2));
            return frame;
        }

        byte[] Read(int count)
        {
            var data = new byte[count];
            // ReadExactly blocks until all bytes are in, so a short read cannot yield a partial
            // frame.
            _stream.ReadExactly(data);
            return data;
        }

        static byte[] Frame(Packet packet)
        {
            var frame = new byte[Op.GetSize(packet.OpCode)];
            packet.Build(ref frame, 0, frame.Length);
            // The checksum overwrites the last two bytes, which are excluded from its own XOR.
            Encoding.ASCII.GetBytes(Checksum(frame)).CopyTo(frame, frame.Length - 2);
            return frame;
        }

        /// <summary>
        /// XOR of all but the last two bytes as two uppercase hex digits (no channel seed is set).
        /// </summary>
        static string Checksum(byte[] frame)
        {
            // For the bytes 0x01 and 0x03 followed by two checksum bytes, the XOR is 0x02, written
            // as "02".
            return frame.Take(frame.Length - 2).Aggregate((byte)0, (c, b) => (byte)(c ^ b)).ToString("X2");
        }
    }

    [Collection(GameFixture.Name)]
    public class ProtocolSettingsTests
    {
        [Fact]
        public void SavedPasswordRoundTripsAndIsNotStoredInPlainText()
        {
            var account = new UserSettings { Email = "saver@test", Password = "pässwörd-123", SaveCredentials = true };
            Utility.SaveSettings(account);

            var loaded = Utility.LoadSettings(null);
            Assert.Equal("saver@test", loaded.Email);
            Assert.Equal("pässwörd-123", loaded.Password);
            var json = File.ReadAllText(account.FileName);
            // The password must appear neither as typed nor as Base64 of its UTF-8 bytes.
            Assert.DoesNotContain("pässwörd-123", json);
            Assert.DoesNotContain(Convert.ToBase64String(Encoding.UTF8.GetBytes("pässwörd-123")), json);
        }
    }
}
