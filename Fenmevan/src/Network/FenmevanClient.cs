/*
 * Keeps three TCP connections, one per server role, as static instances that share one static
 * PacketManager. Connect opens the socket and blocks until ConnectCallback has started a receive
 * loop and a send loop on background tasks. SendPacket only queues: the send loop frames each
 * Packet, appends a two-character hex checksum and writes it, while SendBuffer writes a prepared
 * buffer at once. Received chunks go to OnDataReceived, which rebuilds whole frames across chunk
 * borders and hands those with a matching checksum to PacketManager. Update, called each game
 * frame, sends a ping when its interval passes, and the reply's round trip is reported through
 * OnPong.
 */
using Microsoft.Xna.Framework;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using Fenmevan.Utils;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;

namespace Fenmevan.Network
{
    public class FenmevanClient : IDisposable
    {

        /// <summary>
        /// Raised with the round trip in milliseconds when a two-byte ping frame completes in
        /// OnDataReceived.
        /// </summary>
        public EventHandler<int> OnPong;

        public enum ClientType {
            Login,
            Chat,
            Channel
        }

        /// <summary>
        /// All three connections share it; the first constructor to run creates it if nothing has
        /// set it yet.
        /// </summary>
        public static PacketManager PacketManager { get; set; }

        /// <summary>
        /// Checksum salting state: _seedLock exists only while _seedSet is true, from SetSeed until
        /// ResetSeet.
        /// </summary>
        private object _seedLock;
        private byte _seed;
        private bool _seedSet;
        private NetworkStream _stream;
        /// <summary>
        /// ConnectCallback sets this, or Connect does itself on failure, so Connect blocks until
        /// the loops are started or the attempt is given up.
        /// </summary>
        ManualResetEvent _connectDone = new ManualResetEvent(false);

        /// <summary>
        /// _sw times the ping round trip, and _timeSpan adds up game time since the last ping.
        /// </summary>
        Stopwatch _sw;
        TimeSpan _timeSpan;
        TcpClient _client;
        CancellationTokenSource _tokenSource;
        /// <summary>
        /// History of sent opcodes, filled only for Channel, holding the last 50.
        /// </summary>
        CircularList<PacketData> _sentPackets;
        ConcurrentQueue<Packet> _outgoingMessages;
        ConcurrentQueue<byte[]> _incomingMessages;
        /// <summary>
        /// _canProcess keeps both loops running; _newPacket is true when the next unread byte
        /// starts a frame header.
        /// </summary>
        bool _canProcess, _newPacket = true;

        /// <summary>
        /// _buffer collects the frame being rebuilt, sized to the frame's full length.
        /// </summary>
        byte[] _buffer, _receiveBuffer;
        /// <summary>
        /// Holds a leftover of fewer than two bytes from the previous chunk, too short to read an
        /// opcode from.
        /// </summary>
        byte[] _headerRemainder = new byte[0];
        /// <summary>
        /// _size is the current frame's full length, _index the read position in the current chunk,
        /// and _startIndex how many bytes of _buffer are already filled.
        /// </summary>
        int _size, _index, _startIndex, _pingLength;

        public CircularList<PacketData> SentPackets
        { get { return _sentPackets; } private set { _sentPackets = value; } }

        public bool IsConnected { get { return (_client != null && _client.Client != null && _client.Connected); } }

        public int Port { get; set; }

        public IPAddress LocalAddress
        {
            get
            {
                return ((IPEndPoint)_client.Client.LocalEndPoint).Address;
            }
        }

        public ClientType ConnectionType { get; }

        /// <summary>
        /// Private, so the three static instances at the bottom are the only clients. The ping
        /// interval in seconds is 10 for Channel and 60 for Chat; Login keeps 0, so in Update any
        /// accumulated time exceeds it.
        /// </summary>
        private FenmevanClient(ClientType type)
        {
            _buffer = new byte[0];
            _receiveBuffer = new byte[4096];
            _outgoingMessages = new ConcurrentQueue<Packet>();
            _incomingMessages = new ConcurrentQueue<byte[]>();
            _sentPackets = new CircularList<PacketData>(50);

            if (PacketManager == null)
                PacketManager = new PacketManager();

            if (type == ClientType.Channel)
                _pingLength = 10;
            else if (type == ClientType.Chat)
                _pingLength = 60;

            ConnectionType = type;
        }

        /// <summary>
        /// Parses a literal IP address, so a host name throws and, like every other failure here,
        /// is swallowed. It waits up to five seconds for the connect; if the socket is still not
        /// connected, it sets _connectDone itself, closes the client and reports the server down
        /// before the final wait.
        /// </summary>
        public void Connect(string address, int port)
        {
            try
            {
                var ipAddress = IPAddress.Parse(address);
                var endpoint = new IPEndPoint(ipAddress, port);
                _client = new TcpClient();
                _client.NoDelay = true;
                _client.ExclusiveAddressUse = true;
                _tokenSource = new CancellationTokenSource();
                _sw = new Stopwatch();
                _connectDone.Reset();
                // A new connection starts with a new packet, whatever the last one left half read.
                _index = _startIndex = 0;
                _headerRemainder = new byte[0];
                _newPacket = true;

                var asyncResult = _client.BeginConnect(ipAddress, port, ConnectCallback, null);
                var success = asyncResult.AsyncWaitHandle.WaitOne(5000, true);

                if (!_client.Connected)
                {
                    _connectDone.Set();
                    _client.Close();
                    PacketManager.ServerDown(this);
                }

                // Returns only after ConnectCallback has run or the failure branch above has set
                // the event.
                _connectDone.WaitOne();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when the connect attempt completes. On success it opens the stream, reports the
        /// connection, and starts one long-running receive loop and one long-running send loop;
        /// only then does Connect return.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try {
                if (_client != null && _client.Client != null && _client.Connected) 
                {
                    _stream = _client.GetStream();
                    PacketManager.ConnectionStateChanged(this, true);
                    _canProcess = true;
                    var task = new Task(() => ProcessReceivePackets(_client), _tokenSource.Token, TaskCreationOptions.LongRunning);
                    task.Start();
                    var task2 = new Task(() => ProcessSendPackets(_client), _tokenSource.Token, TaskCreationOptions.LongRunning);
                    task2.Start();
                }
            }
            catch (Exception ex) {
                PacketManager.Exception(this, ex, false);
            }
            // Set after success and after a caught failure alike, so Connect's wait ends either
            // way.
            _connectDone.Set();
        }

        /// <summary>
        /// The lock is created only on the first call after a reset; later calls just replace the
        /// seed. GetNext then returns seed+1, seed+2 and so on.
        /// </summary>
        internal void SetSeed(byte v)
        {
            if (!_seedSet)
                _seedLock = new object();

            _seedSet = true;
            _seed = v;
        }

        /// <summary>
        /// Reads up to 1024 bytes at a time and hands OnDataReceived a copy trimmed to the bytes
        /// actually read. A read of zero bytes means the peer closed the connection and ends the
        /// loop.
        /// </summary>
        public async void ProcessReceivePackets(TcpClient client)
        {
            try {
                var incommingData = new byte[1024];
                while (client.Connected && _canProcess && _stream.CanRead)
                {
                    var readTask = _stream.ReadAsync(incommingData, 0, incommingData.Length);
                    if (_stream.CanRead)
                    {
                        int length = await readTask;
                        if (length == 0) break;
                        var buffer = new byte[length];
                        Array.Copy(incommingData, 0, buffer, 0, length);
                        OnDataReceived(buffer, buffer.Length);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Socket errors, cancellation and aborted reads on a closed socket end the loop
                // quietly; anything else is reported to PacketManager.
                if (ex is SocketException || ex is OperationCanceledException)
                    return;
                if (ex.InnerException != null)
                {
                    var socketEx = ex.InnerException as SocketException;
                    if (socketEx != null && socketEx.SocketErrorCode == SocketError.OperationAborted)
                        return;
                }
                PacketManager.Exception(this, ex, false);
            }
        }

        /// <summary>
        /// Only queues; ProcessSendPackets writes the packet on its next pass. Channel also records
        /// the opcode in SentPackets.
        /// </summary>
        public void SendPacket(Packet packet)
        {
            _outgoingMessages.Enqueue(packet);
            if (ConnectionType == ClientType.Channel)
                _sentPackets.Push(new PacketData(packet.OpCode));
        }

        /// <summary>
        /// Writes synchronously on the caller's thread and skips the queue, so it goes out ahead of
        /// packets still queued. A failed write disconnects all three connections, not just this
        /// one.
        /// </summary>
        public void SendBuffer(byte[] buffer, bool checksum)
        {
            if (checksum)
                AddChecksum(buffer);
            try {
                if (_stream != null && _client.Connected)
                    _stream.Write(buffer, 0, buffer.Length);
            }
            catch
            {
                Login.Disconnect();
                Channel.Disconnect();
                Chat.Disconnect();
            }
        }

        /// <summary>
        /// Polls the queue and waits 50 ms when it is empty. A variable packet (size
        /// Op.MAX_VARIETY) needs Length+4 bytes: Length already counts the 2-byte opcode, plus 2
        /// for the size field and 2 for the checksum, so a 10-byte body gives Length 12 and a
        /// 16-byte frame. A fixed packet uses the size from Op, checksum slot included.
        /// </summary>
        async void ProcessSendPackets(TcpClient client)
        {
            try {
                while (client.Connected && _canProcess)
                {
                    if (_outgoingMessages.TryDequeue(out Packet packet))
                    {
                        int size = Op.GetSize(packet.OpCode);
                        var buffer = new byte[(size == Op.MAX_VARIETY) ? packet.Length + 4 : size];
                        packet.Build(ref buffer, 0, size);
                        // Runs once per frame, so GetNext advances once for each packet sent.
                        AddChecksum(buffer);

                        _stream.Write(buffer, 0, buffer.Length);
                        packet = null;
                    }
                    else
                        await Task.Delay(TimeSpan.FromMilliseconds(50));
                }
            }
            catch (Exception ex)
            {
                PacketManager.Exception(this, ex, false);
            }
        }

        /// <summary>
        /// XORs the bytes up to and including index Length-2, adds the next seed value with byte
        /// wraparound, and writes the result as two uppercase hex ASCII characters into the last
        /// two bytes. For {01, 02, 00, 00} with no seed, the XOR is 03 and the tail becomes '0','3'
        /// (0x30, 0x33).
        /// </summary>
        private void AddChecksum(byte[] buffer)
        {
            byte checksum = 0;
            for (int i = 0; i <= buffer.Length - 2; i++)
                checksum ^= buffer[i];
            checksum += GetNext();

            string checksumString = checksum.ToString("X2", CultureInfo.InvariantCulture);
            byte[] checksumBytes = Encoding.UTF8.GetBytes(checksumString);
            Buffer.BlockCopy(checksumBytes, 0, buffer, buffer.Length - 2, checksumBytes.Length);
        }

        /// <summary>
        /// Returns 0 until SetSeed; after that each call increments under the lock, so a seed of
        /// 255 yields 0 next.
        /// </summary>
        private byte GetNext()
        {
            if (_seedSet)
            {
                lock (_seedLock)
                {
                    unchecked
                    {
                        _seed = (byte)(_seed + 1);
                        return _seed;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// After this, checksums add 0 until SetSeed is called again.
        /// </summary>
        internal void ResetSeet()
        {
            _seedLock = null;
            _seed = 0;
            _seedSet = false;
        }

        /// <summary>
        /// Rebuilds frames from chunks that may split or join them, keeps its position in fields
        /// across calls, and recurses while bytes remain in the chunk. Example: a 10-byte chunk
        /// holding a whole 6-byte frame and the first 4 bytes of an 8-byte frame dispatches the
        /// first frame, then on the recursive call copies 4 bytes, sets _startIndex to 4 and clears
        /// _newPacket, so the next chunk's first 4 bytes complete it.
        /// </summary>
        private void OnDataReceived(byte[] payload, int payloadSize)
        {
            try
            {
                // A leftover opcode fragment goes in front of the new chunk before anything is
                // read; _index is 0 only at the start of a chunk.
                if (_headerRemainder.Length > 0 && _index == 0)
                {
                    var joined = new byte[_headerRemainder.Length + payloadSize];
                    Buffer.BlockCopy(_headerRemainder, 0, joined, 0, _headerRemainder.Length);
                    Buffer.BlockCopy(payload, 0, joined, _headerRemainder.Length, payloadSize);
                    payload = joined;
                    payloadSize = joined.Length;
                    _headerRemainder = new byte[0];
                }
                if (_newPacket)
                {
                    // Fewer than two bytes are left for an opcode, so the rest of the chunk is
                    // kept and joined to the front of the next chunk.
                    if (_index + 2 > payload.Length)
                    {
                        _headerRemainder = new byte[payload.Length - _index];
                        Buffer.BlockCopy(payload, _index, _headerRemainder, 0, _headerRemainder.Length);
                        _index = 0;
                        return;
                    }

                    short opcode = BitConverter.ToInt16(payload, _index);
                    _size = Op.GetSize(opcode);
                    // For a variable opcode, the real frame length is the short that follows the
                    // opcode.
                    if (_size > 0 && _size == Op.MAX_VARIETY)
                        _size = BitConverter.ToInt16(payload, _index + 2);
                    // A size under 2 cannot hold a frame, so the rest of this chunk is dropped and
                    // the next chunk is read as a new frame.
                    if (_size < 2)
                    {
                        _index = 0;
                        _startIndex = 0;
                        return;
                    }
                    _buffer = new byte[_size];
                }

                int remainingBufferLength = _size - _startIndex;
                // The chunk ends before the frame does: copy what is here and wait for the next
                // chunk, with _newPacket false so no header is read from it.
                if (payloadSize - _index < remainingBufferLength)
                {
                    remainingBufferLength = payloadSize - _index;

                    Buffer.BlockCopy(payload, _index, _buffer, _startIndex, remainingBufferLength);
                    _startIndex += remainingBufferLength;

                    _index = 0;
                    _newPacket = false;
                    Thread.Sleep(10);
                    return;
                }

                Buffer.BlockCopy(payload, _index, _buffer, _startIndex, remainingBufferLength);
                _index += remainingBufferLength;
                _startIndex += remainingBufferLength;

                if (_startIndex == _size)
                {
                    // A bare two-byte ping reply is timed and skips the checksum check; every
                    // other frame must carry a matching checksum before it is handled.
                    if (_buffer.Length == 2 && BitConverter.ToInt16(_buffer, 0) == Op.SP_PING)
                    {
                        _sw.Stop();
                        OnPong(this, (int)_sw.ElapsedMilliseconds);
                    }
                    else if (ChecksumMatches(_buffer, _buffer.Length))
                        HandlePacket(_buffer);
                    else
                        Console.WriteLine("Invalid Packet");
                    _startIndex = 0;
                    _newPacket = true;
                }
                else
                    Console.WriteLine("How did we get here?");
                // When the chunk is used up, the next one starts at 0; otherwise the remaining
                // bytes begin another frame.
                if (_index == payloadSize) _index = 0;
                else OnDataReceived(payload, payloadSize);
            }
            catch (Exception) { _startIndex = 0; _index = 0; _newPacket = true; }
        }

        /// <summary>
        /// Drops a fixed-size frame whose length differs from the size Op gives; a variable frame
        /// always passes, because its size is taken from the data itself.
        /// </summary>
        private void HandlePacket(byte[] data)
        {
            if (data == null || data.Length == 0)
                return;
            Packet packet = new Packet(data);
            int size = Op.GetSize(packet.OpCode);
            if (size == Op.MAX_VARIETY)
                size = data.Length;
            if (size != packet.Length)
                return;
            
            PacketManager.Handle(this, packet);
        }

        /// <summary>
        /// Compares the two trailing ASCII hex characters with the XOR of all earlier bytes; unlike
        /// AddChecksum, no seed value is added. Any exception counts as a mismatch.
        /// </summary>
        private bool ChecksumMatches(byte[] buffer, int size)
        {
            try {
                if (buffer.Length == 0) return false;
                byte checksum = 0;
                for (int i = 0; i < size - 2; i++)
                    checksum ^= buffer[i];

                string calculatedChecksum = checksum.ToString("X2", CultureInfo.InvariantCulture);
                string receivedChecksum = Encoding.UTF8.GetString(buffer, size - 2, 2);
                if (receivedChecksum == calculatedChecksum)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Time adds up only while the loops run. Once it passes _pingLength seconds, the stopwatch
        /// restarts, a two-byte CP_PING goes out directly with no checksum, and the count starts
        /// over; the reply stops the stopwatch in OnDataReceived.
        /// </summary>
        internal void Update(GameTime gameTime)
        {
            if (_canProcess)
                _timeSpan += gameTime.ElapsedGameTime;
            if (_timeSpan.TotalSeconds > _pingLength)
            {
                _sw.Reset();
                var packet = BitConverter.GetBytes((short)Op.CP_PING);
                SendBuffer(packet, false);
                _sw.Start();
                _timeSpan = new TimeSpan();
            }
        }

        public void Dispose()
        {
            // Cancel our Task
            _tokenSource.Cancel();

            _tokenSource.Dispose();
            _client.Dispose();
            _stream.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Clears _canProcess and cancels the token so both loops stop, then shuts down and closes
        /// the socket and clears the sent history. PacketManager is told the connection is down in
        /// both branches.
        /// </summary>
        public void Disconnect()
        {
            try {
                if (_client != null && _client.Connected)
                {
                    _canProcess = false;
                    _tokenSource.Cancel();
                    _client.Client.Shutdown(SocketShutdown.Both);
                    _stream.Flush();
                    _stream.Close();
                    _client.Close();
                    PacketManager.ConnectionStateChanged(this, false);
                    _sentPackets.Clear();
                }
                else
                    PacketManager.ConnectionStateChanged(this, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The only three instances; Send picks one of them for each request.
        /// </summary>
        public readonly static FenmevanClient Login = new FenmevanClient(ClientType.Login);
        public readonly static FenmevanClient Channel = new FenmevanClient(ClientType.Channel);
        public readonly static FenmevanClient Chat = new FenmevanClient(ClientType.Chat);
    }
}
