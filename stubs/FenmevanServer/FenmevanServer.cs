// Stand-in for the game's login, channel and chat servers (not the real servers). It listens on 127.0.0.1
// (login on 1334, channel on 1335, chat on 1336), keeps accounts, heroes, positions and chat rooms in memory,
// and answers each request of the client's main flow with the packet the client's handler reads, framed with
// the library's own Packet and Op. Start it with: dotnet run --project stubs/FenmevanServer
// This file holds the connections, the main flow and the state every area shares; each other file of the
// class answers one area of the game's requests.
using Fenmevan.Network;
using Fenmevan.Network.Crypto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Account
        {
            public long Id;
            public string Email, Password;
            public List<Hero> Heroes = new List<Hero>();
        }

        partial class Hero
        {
            public long Id, LastPlayed;
            // The hero's handle in the world, new at each enter-world.
            public int Handle;
            public string Name;
            public byte Gender, X = 10, Y = 10, Dir = 1;
            public short MapId = 13;
            public short[] Parts = new short[6];
            public byte[] Colors = new byte[5];
        }

        /// <summary>
        /// One client connection: the account signed in on it (login), the hero playing (channel) or the hero
        /// name chatting (chat).
        /// </summary>
        partial class Session
        {
            public NetworkStream Stream;
            public Account Account;
            public Hero Hero;
            public string Name;
            public byte Authority;
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<int, List<Session>> _rooms = new Dictionary<int, List<Session>>();
        // Every open connection, whatever it serves.
        readonly List<Session> _sessions = new List<Session>();
        readonly int _loginPort;
        long _nextId = 1;
        int _nextHandle = 1000;

        public FenmevanServer(int loginPort)
        {
            _loginPort = loginPort;
            SpawnAll();
        }

        /// <summary>
        /// Channel and chat listen on the two ports after the login port; SP_SERVER_ENTRY announces them.
        /// </summary>
        public void Start()
        {
            Listen(_loginPort, OnLogin);
            Listen(_loginPort + 1, OnChannel);
            Listen(_loginPort + 2, OnChat);
        }

        void Listen(int port, Action<Session, Packet> handle)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(() => Serve(client, handle)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client, Action<Session, Packet> handle)
        {
            var session = new Session { Stream = client.GetStream() };
            lock (_lock)
                _sessions.Add(session);
            try
            {
                while (true)
                {
                    var packet = new Packet(Read(session.Stream));
                    lock (_lock)
                        handle(session, packet);
                }
            }
            catch (Exception ex)
            {
                // End of stream is a client closing the connection (logout, switch hero, login done).
                if (!(ex is IOException))
                    Console.WriteLine(ex);
            }
            finally
            {
                lock (_lock)
                {
                    Leave(session);
                    LeaveChat(session);
                    TellFriends(session, Op.SP_FRIEND_DISCONNECTED);
                    TellConnection(session, false);
                    _sessions.Remove(session);
                    foreach (var room in _rooms.Values)
                        room.Remove(session);
                }
                client.Close();
            }
        }

        /// <summary>
        /// Reads one whole frame as the client writes it: the opcode, the size field of a variable packet, the
        /// body and the checksum (a ping is the bare opcode). The checksum is not checked. The two handshakes are
        /// decrypted between opcode and checksum.
        /// </summary>
        internal static byte[] Read(NetworkStream stream)
        {
            var header = new byte[4];
            stream.ReadExactly(header, 0, 2);
            short op = BitConverter.ToInt16(header, 0);
            int size = Op.GetSize(op), read = 2;
            if (size == Op.MAX_VARIETY)
            {
                stream.ReadExactly(header, 2, 2);
                size = BitConverter.ToInt16(header, 2);
                read = 4;
            }
            if (size < read)
                throw new InvalidDataException("Unknown opcode " + op);
            var frame = new byte[size];
            Buffer.BlockCopy(header, 0, frame, 0, read);
            stream.ReadExactly(frame, read, size - read);
            // The handshake cipher is an XOR stream: encrypting again decrypts.
            if (op == Op.CP_CHANNEL_CONNECT || op == Op.CP_CHAT_CONNECT)
                new Crypto(-1).Encrypt(frame, 2, size - 4);
            return frame;
        }

        /// <summary>
        /// A message of the data that the client shows (SP_MESSAGE).
        /// </summary>
        static void Message(Session session, MsgType message)
        {
            Send(session, Op.SP_MESSAGE, r => r.PutByte((byte)message));
        }

        /// <summary>
        /// Frames a reply as the client reads it: fixed packets at their registered size, variable ones with
        /// their total size, then the plain XOR of all earlier bytes as two uppercase hex digits.
        /// </summary>
        static void Send(Session session, short op, Action<Packet> body = null)
        {
            var packet = new Packet(op);
            body?.Invoke(packet);
            int size = Op.GetSize(op);
            var buffer = new byte[(size == Op.MAX_VARIETY) ? packet.Length + 4 : size];
            packet.Build(ref buffer, 0, size);
            byte checksum = 0;
            for (int i = 0; i < buffer.Length - 2; i++)
                checksum ^= buffer[i];
            Encoding.ASCII.GetBytes(checksum.ToString("X2"), 0, 2, buffer, buffer.Length - 2);
            Write(session, buffer);
        }

        /// <summary>
        /// Each packet goes out in a write of its own, a few ms after the previous one, because the client's
        /// reassembly loses a header split between two reads.
        /// </summary>
        static void Write(Session session, byte[] buffer)
        {
            lock (session)
            {
                try
                {
                    session.Stream.Write(buffer, 0, buffer.Length);
                    Thread.Sleep(10);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// The rows of one of the game's data files (Fenmevan/Data/name-en.txt, copied beside the program):
        /// the JSON array after the version line.
        /// </summary>
        static JsonArray Table(string name)
        {
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name + "-en.txt"));
            return JsonNode.Parse(text.Substring(text.IndexOf('\n') + 1)).AsArray();
        }

        void OnLogin(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_VERSION:
                    Send(session, Op.SP_VERSION_RESPONSE, r => r.PutByte(true));
                    break;
                case Op.CP_CHECK_UPDATED_FILES:
                    // Type 0: the client's data files are kept as they are.
                    Send(session, Op.SP_UPDATE_FILES, r => r.PutByte(0));
                    break;
                case Op.CP_CREATEACCOUNT:
                    {
                        // The client marks the e-mail of a new account with "new//".
                        string email = packet.GetString(64), password = packet.GetString(64);
                        if (email.StartsWith("new//"))
                            email = email.Substring(5);
                        if (_accounts.ContainsKey(email))
                            Message(session, MsgType.AccountAlreadyExists);
                        else
                        {
                            _accounts[email] = new Account { Id = _nextId++, Email = email, Password = password };
                            Send(session, Op.SS_ACCOUNTCREATEOK);
                        }
                        break;
                    }
                case Op.CP_LOGIN:
                    {
                        string email = packet.GetString(64), password = packet.GetString(64);
                        if (!_accounts.TryGetValue(email, out var account) || account.Password != password)
                        {
                            Message(session, MsgType.UsernameOrPasswordIncorrect1);
                            break;
                        }
                        if (!Admit(session, account))
                            break;
                        session.Account = account;
                        var publicKey = new byte[16];
                        Random.Shared.NextBytes(publicKey);
                        Send(session, Op.SP_LOGINOK, r =>
                        {
                            r.PutLong(account.Id);
                            r.PutString(account.Email, 64);
                            r.PutByte(true);
                            r.PutByte(account.Authority);
                            r.PutInt(_nextHandle++);
                            r.PutBin(publicKey);
                            r.PutLong(Random.Shared.NextInt64());
                            r.PutInt((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                            PutRapSheet(r, account);
                        });
                        break;
                    }
                case Op.CP_GET_CHARACTER_LIST:
                    SendCharacterList(session);
                    AskRename(session);
                    break;
                case Op.CP_CREATE_HERO:
                    {
                        var hero = new Hero { Name = packet.GetString(12) };
                        // The job id is always the same.
                        packet.GetShort();
                        hero.Gender = packet.GetByte();
                        for (int i = 0; i < 5; i++)
                        {
                            hero.Parts[i] = packet.GetShort();
                            hero.Colors[i] = packet.GetByte();
                        }
                        hero.Parts[5] = packet.GetShort();
                        if (_accounts.Values.SelectMany(a => a.Heroes).Any(h => string.Equals(h.Name, hero.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            Message(session, MsgType.NameAlreadyExists);
                            break;
                        }
                        hero.Id = _nextId++;
                        GiveKit(hero);
                        session.Account.Heroes.Add(hero);
                        Send(session, Op.SP_NEW_HERO, r => PutHero(r, hero, session.Account.Heroes.Count));
                        break;
                    }
                case Op.CP_DELETE_HERO:
                    {
                        string name = packet.GetString(12);
                        long id = packet.GetLong();
                        string password = packet.GetString(64);
                        var hero = session.Account.Heroes.FirstOrDefault(h => h.Id == id && h.Name == name);
                        if (hero == null || password != session.Account.Password)
                            Message(session, MsgType.CannotDeleteCharacter1);
                        else
                        {
                            session.Account.Heroes.Remove(hero);
                            SendCharacterList(session);
                        }
                        break;
                    }
                case Op.CP_GET_CHARACTER:
                    {
                        // The index is the hero's 1-based place in the list.
                        byte index = packet.GetByte();
                        var hero = session.Account.Heroes[index - 1];
                        hero.LastPlayed = DateTime.Now.Ticks;
                        Send(session, Op.SP_RETURN_HERO, r =>
                        {
                            r.PutLong(hero.Id);
                            r.PutByte(index);
                            r.PutByte(181);
                            r.PutShort(hero.MapId);
                            // Channel 1.
                            r.PutShort(1);
                            r.PutByte(hero.X);
                            r.PutByte(hero.Y);
                            // Height 0.
                            r.PutByte(0);
                            r.PutByte(hero.Dir);
                            r.PutEmptyBin(4);
                        });
                        break;
                    }
                case Op.CP_LOGIN_FINALIZED:
                    {
                        int address = BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0);
                        Send(session, Op.SP_SERVER_ENTRY, r =>
                        {
                            r.PutInt(address);
                            r.PutInt(address);
                            r.PutShort(_loginPort + 1);
                            r.PutShort(_loginPort + 2);
                        });
                        break;
                    }
                default:
                    OnAccount(session, packet);
                    OnRename(session, packet);
                    break;
            }
        }

        void SendCharacterList(Session session)
        {
            var heroes = session.Account.Heroes;
            Send(session, Op.SP_CHARACTER_LIST, r =>
            {
                r.PutLong(session.Account.Id);
                r.PutByte(0);
                r.PutByte((byte)heroes.Count);
                r.PutEmptyBin(15);
                for (int i = 0; i < heroes.Count; i++)
                    PutHero(r, heroes[i], i + 1);
            });
        }

        /// <summary>
        /// The 68-byte hero record of the character list and SP_NEW_HERO: no team, the hero's level, quest
        /// line and looks.
        /// </summary>
        static void PutHero(Packet r, Hero hero, int index)
        {
            r.PutString(hero.Name, 12);
            r.PutString("", 16);
            r.PutLong(hero.Id);
            r.PutByte((byte)index);
            r.PutLong(hero.LastPlayed);
            r.PutShort(hero.Level);
            r.PutByte(hero.QuestLine);
            r.PutByte(hero.Gender);
            PutLooks(r, hero);
        }

        /// <summary>
        /// The hero's looks as HeroAppearance.SetFromPacket reads them: five parts with their colour, a
        /// sixth part, no mount.
        /// </summary>
        static void PutLooks(Packet r, Hero hero)
        {
            for (int i = 0; i < 5; i++)
            {
                r.PutShort(hero.Parts[i]);
                r.PutByte(hero.Colors[i]);
            }
            r.PutShort(hero.Parts[5]);
            r.PutShort(0);
        }

        void OnChannel(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_CHANNEL_CONNECT:
                    {
                        long accountId = packet.GetLong();
                        packet.GetString(64);
                        long heroId = packet.GetLong();
                        var account = _accounts.Values.First(a => a.Id == accountId);
                        var hero = session.Hero = account.Heroes.First(h => h.Id == heroId);
                        TellFriends(session, Op.SP_FRIEND_CONNECTED);
                        Send(session, Op.SP_CHANNEL_CONNECT_OK, r =>
                        {
                            // Time of day in hours, from this machine's clock.
                            r.PutFloat((float)DateTime.Now.TimeOfDay.TotalHours);
                            r.PutInt(hero.Handle = _nextHandle++);
                            r.PutInt(hero.MapId);
                            r.PutByte(hero.X);
                            r.PutByte(hero.Y);
                            r.PutByte(0);
                            // The hero's stats, inventory and spells as it left them.
                            PutStats(r, hero);
                            PutInventory(r, hero);
                            PutSpells(r, hero);
                            PutFriends(r, hero);
                            PutQuests(r, hero);
                            PutSettings(r, hero);
                            // Session: the PK points, no PvP state, no reset times.
                            r.PutShort(hero.PkPoints);
                            r.PutByte(0);
                            r.PutInt(0);
                            r.PutLong(0);
                            r.PutLong(0);
                            // No refunds or purchases; the account's Nummus and achievements.
                            r.PutByte(0);
                            r.PutShort(0);
                            r.PutShort(account.Nummus);
                            r.PutInt((int)account.Achieved);
                            r.PutInt((int)(account.Achieved >> 32));
                        });
                        break;
                    }
                case Op.CP_GAME_READY:
                    Send(session, Op.SP_GAME_READY);
                    Join(session);
                    break;
                case Op.CP_MOVE_PC:
                    {
                        // The tile stepped from and the direction of the step (1 south, 2 east, 3 north, 4 west).
                        byte x = packet.GetByte(), y = packet.GetByte(), dir = packet.GetByte();
                        session.Hero.X = (byte)(x + (dir == 2 ? 1 : dir == 4 ? -1 : 0));
                        session.Hero.Y = (byte)(y + (dir == 1 ? 1 : dir == 3 ? -1 : 0));
                        session.Hero.Dir = dir;
                        Stepped(session);
                        break;
                    }
                case Op.CP_ROTATE:
                    {
                        byte dir = packet.GetByte();
                        if (dir != 0)
                        {
                            session.Hero.Dir = dir;
                            Turned(session);
                        }
                        break;
                    }
                case Op.CP_PING:
                    Write(session, BitConverter.GetBytes((short)Op.SP_PING));
                    break;
                default:
                    OnHero(session, packet);
                    OnItems(session, packet);
                    OnLists(session, packet);
                    OnAccount(session, packet);
                    OnPlayers(session, packet);
                    OnParty(session, packet);
                    OnTrade(session, packet);
                    OnStaff(session, packet);
                    OnCommands(session, packet);
                    OnWorld(session, packet);
                    OnCombat(session, packet);
                    OnLoot(session, packet);
                    OnNpc(session, packet);
                    OnShop(session, packet);
                    OnStore(session, packet);
                    break;
            }
        }

        List<Session> Room(int roomId)
        {
            if (!_rooms.TryGetValue(roomId, out var room))
                _rooms[roomId] = room = new List<Session>();
            return room;
        }

        /// <summary>
        /// The chat ping gets no answer: the client's chat connection has no pong listener.
        /// </summary>
        void OnChat(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_CHAT_CONNECT:
                    packet.GetLong();
                    session.Authority = packet.GetByte();
                    session.Name = packet.GetString(12);
                    Send(session, Op.SP_CHAT_CONNECT_OK);
                    break;
                case Op.CP_CHANGE_ROOM:
                    {
                        // Room 0 is none: (room, 0) joins, (0, room) leaves, (new, old) moves.
                        int enter = packet.GetInt(), exit = packet.GetInt();
                        if (enter != 0 && !MayJoin(session, enter))
                            break;
                        if (exit != 0 && Room(exit).Remove(session))
                            TellRoom(session, exit, Op.SP_PLAYER_LEFT_CHAT);
                        if (enter != 0)
                        {
                            if (!Room(enter).Contains(session))
                            {
                                Room(enter).Add(session);
                                TellRoom(session, enter, Op.SP_PLAYER_JOINED_CHAT);
                            }
                            Send(session, Op.SP_JOIN_ROOM_OK, r => r.PutInt(enter));
                        }
                        else
                            Send(session, Op.SP_LEAVE_ROOM_OK, r => r.PutInt(exit));
                        break;
                    }
                case Op.CP_GET_CHAT_LIST:
                    {
                        int roomId = packet.GetInt();
                        var members = Room(roomId);
                        Send(session, Op.SP_ROOM_LIST, r =>
                        {
                            r.PutInt(roomId);
                            r.PutInt(members.Count);
                            foreach (var member in members)
                            {
                                r.PutString(member.Name, 12);
                                // The member's authority: the client lists 0 as DEV and 1 as GM.
                                r.PutByte(member.Authority);
                            }
                        });
                        break;
                    }
                case Op.CP_CHAT:
                    {
                        // The line goes to everyone in the room, the sender too: the client shows its own
                        // line only from this echo.
                        packet.GetString(12);
                        int roomId = packet.GetInt();
                        byte type = packet.GetByte(), length = packet.GetByte();
                        string text = packet.GetString();
                        if (Muted(session))
                            break;
                        foreach (var member in Room(roomId))
                            Send(member, Op.SP_CHAT, r =>
                            {
                                r.PutString(session.Name, 12);
                                r.PutInt(roomId);
                                r.PutByte(type);
                                r.PutByte(length);
                                r.PutString(text);
                            });
                        break;
                    }
                default:
                    OnChatRooms(session, packet);
                    OnParty(session, packet);
                    OnChatCommands(session, packet);
                    break;
            }
        }
    }
}
