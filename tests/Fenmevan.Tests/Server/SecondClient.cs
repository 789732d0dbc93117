using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Network.Crypto;
using System.Net.Sockets;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// A second hero played by a script, for the jobs between two heroes: it signs up, makes a hero and
    /// enters the world through the stand-in in the order the game does, framing its packets with the
    /// library's Packet and Op. A test then sends what that hero would send and waits for what it
    /// should receive, on each of its three connections.
    /// </summary>
    public sealed class SecondClient : IDisposable
    {
        public const string Password = "secret2";

        public readonly string Email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@fenmevan.test";
        public readonly string Name = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public long AccountId { get; private set; }
        public long HeroId { get; private set; }
        public int Handle { get; private set; }
        /// <summary>
        /// The world id of the stack of each item in its bag as it entered the world (its kit has one
        /// stack of each).
        /// </summary>
        public readonly Dictionary<short, int> WorldIds = new Dictionary<short, int>();

        public Connection Login { get; private set; }
        public Connection Channel { get; private set; }
        public Connection Chat { get; private set; }

        /// <summary>
        /// Signs up and in on the login port, makes a female hero with the first looks, and enters the
        /// world with it: the channel connection ends with SP_GAME_READY and the chat connection with
        /// SP_CHAT_CONNECT_OK. The hero joins no chat room; a test does that as it needs.
        /// </summary>
        public SecondClient(int loginPort)
        {
            Login = new Connection(loginPort);
            Login.Send(Op.CP_CREATEACCOUNT, p =>
            {
                p.PutString("new//" + Email, 64);
                p.PutString(Password, 64);
            });
            Login.Expect(Op.SS_ACCOUNTCREATEOK);
            Login.Send(Op.CP_LOGIN, p =>
            {
                p.PutString(Email, 64);
                p.PutString(Password, 64);
            });
            var loginOk = Login.Expect(Op.SP_LOGINOK);
            AccountId = loginOk.GetLong();
            Login.Send(Op.CP_CREATE_HERO, p =>
            {
                p.PutString(Name, 12);
                p.PutShort(0);
                p.PutByte(1);
                p.PutEmptyBin(17);
                p.PutByte(1);
            });
            var hero = Login.Expect(Op.SP_NEW_HERO);
            hero.GetString(28);
            HeroId = hero.GetLong();
            Login.Send(Op.CP_GET_CHARACTER, p => p.PutByte(1));
            Login.Expect(Op.SP_RETURN_HERO);
            Login.Send(Op.CP_LOGIN_FINALIZED);
            var entry = Login.Expect(Op.SP_SERVER_ENTRY);
            entry.GetInt();
            entry.GetInt();
            int channelPort = (ushort)entry.GetShort(), chatPort = (ushort)entry.GetShort();
            Login.Dispose();

            Channel = new Connection(channelPort);
            Channel.Send(Op.CP_CHANNEL_CONNECT, p =>
            {
                p.PutLong(AccountId);
                p.PutString(Email, 64);
                p.PutLong(HeroId);
                p.PutString(Name, 12);
            });
            var connectOk = Channel.Expect(Op.SP_CHANNEL_CONNECT_OK);
            connectOk.GetFloat();
            Handle = connectOk.GetInt();
            // The map, the tile and fall, the stats block (47 bytes) and the weight limit come before the
            // bag, which the inventory block lists as SP_ITEM_ADD does each item.
            connectOk.GetBin(4 + 3 + 47 + 2);
            for (int count = connectOk.GetShort(); count > 0; count--)
            {
                int worldId = connectOk.GetInt();
                var data = DbManager.FindItem(connectOk.GetShort());
                connectOk.GetBin(4 + (data.IsUpgradable ? 1 : 0) + (data.IsSlotted ? 1 : 0) + 1);
                WorldIds[data.itemId] = worldId;
            }
            Channel.Send(Op.CP_GAME_READY);
            Channel.Expect(Op.SP_GAME_READY);

            Chat = new Connection(chatPort);
            Chat.Send(Op.CP_CHAT_CONNECT, p =>
            {
                p.PutLong(AccountId);
                // Authority 10: a player.
                p.PutByte(10);
                p.PutString(Name, 12);
                p.PutLong(HeroId);
            });
            Chat.Expect(Op.SP_CHAT_CONNECT_OK);
        }

        /// <summary>
        /// Joins a chat room as the chat screen does, and waits for the stand-in's answer.
        /// </summary>
        public void JoinRoom(int roomId)
        {
            Chat.Send(Op.CP_CHANGE_ROOM, p =>
            {
                p.PutInt(roomId);
                p.PutInt(0);
            });
            Chat.Expect(Op.SP_JOIN_ROOM_OK);
        }

        /// <summary>
        /// Says a line in a chat room, as the room's text box sends it.
        /// </summary>
        public void Say(int roomId, string text)
        {
            Chat.Send(Op.CP_CHAT, p =>
            {
                p.PutString(Name, 12);
                p.PutInt(roomId);
                // Type 10: a chat line.
                p.PutByte(10);
                p.PutByte((byte)text.Length);
                p.PutString(text);
            });
        }

        /// <summary>
        /// Reads a warp scroll to the map, as the scroll's requests go, and waits for the zone change to end.
        /// </summary>
        public void Warp(int mapId)
        {
            Channel.Send(Op.CP_PRIVATE_WARP, p =>
            {
                p.PutInt(mapId);
                p.PutShort(0);
            });
            Channel.Expect(Op.SP_MOVE_ZONE);
            Channel.Send(Op.CP_WARP_OK);
            Channel.Expect(Op.SP_MOVE_ZONE_OK);
        }

        public void Dispose()
        {
            Channel?.Dispose();
            Chat?.Dispose();
        }

        /// <summary>
        /// One TCP connection to the stand-in. A background reader keeps every packet that arrives, in
        /// order, until a test takes it with Expect.
        /// </summary>
        public sealed class Connection : IDisposable
        {
            readonly TcpClient _client;
            readonly NetworkStream _stream;
            readonly List<Packet> _received = new List<Packet>();

            public Connection(int port)
            {
                _client = new TcpClient("127.0.0.1", port) { NoDelay = true };
                _stream = _client.GetStream();
                new Thread(Receive) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Frames the packet as the game does: a fixed packet at its registered size, a variable one
            /// with its total size, two checksum bytes last; the two handshakes are encrypted between
            /// opcode and checksum. The stand-in does not check the checksum, so it is left zero.
            /// </summary>
            public void Send(short op, Action<Packet> body = null)
            {
                var packet = new Packet(op);
                body?.Invoke(packet);
                int size = Op.GetSize(op);
                var buffer = new byte[size == Op.MAX_VARIETY ? packet.Length + 4 : size];
                packet.Build(ref buffer, 0, size);
                if (op == Op.CP_CHANNEL_CONNECT || op == Op.CP_CHAT_CONNECT)
                    new Crypto(-1).Encrypt(buffer, 2, buffer.Length - 4);
                _stream.Write(buffer);
            }

            /// <summary>
            /// Takes the first packet with this opcode that has arrived, or waits for it; the packets before
            /// it stay for later calls.
            /// </summary>
            public Packet Expect(short op, int seconds = 10)
            {
                return GameFixture.WaitFor(() =>
                {
                    lock (_received)
                    {
                        var packet = _received.FirstOrDefault(p => p.OpCode == op);
                        _received.Remove(packet);
                        return packet;
                    }
                }, seconds);
            }

            /// <summary>
            /// Whether a packet with this opcode has arrived and not been taken.
            /// </summary>
            public bool Has(short op)
            {
                lock (_received)
                    return _received.Any(p => p.OpCode == op);
            }

            void Receive()
            {
                try
                {
                    while (true)
                    {
                        // Frames are read as the stand-in reads the game's.
                        var frame = Fenmevan.Server.FenmevanServer.Read(_stream);
                        lock (_received)
                            _received.Add(new Packet(frame));
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is EndOfStreamException)
                {
                }
            }

            public void Dispose()
            {
                _client.Dispose();
            }
        }
    }
}
