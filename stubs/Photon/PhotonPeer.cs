// Stand-in for the Photon client library's ExitGames.Client.Photon.PhotonPeer (talks TCP to the game-server stand-in).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// A client connection to the game-server stand-in. Connect opens a TCP connection in the
    /// background; OpCustom writes an operation at once; a reader thread queues what the server
    /// sends, and Service hands it to the listener on the caller's thread. While the connect or an
    /// operation is still unanswered, Service first waits (up to AnswerWaitMilliseconds) for the
    /// server, so what is sent in one frame is answered at the next Service.
    /// Only loopback addresses are accepted.
    /// </summary>
    public class PhotonPeer
    {
        /// <summary>How long Service waits for unanswered operations or a pending connect.</summary>
        public static int AnswerWaitMilliseconds = 2000;

        private enum State
        {
            Disconnected,
            Connecting,
            Connected
        }

        private sealed class Connection
        {
            public readonly object WriteLock = new object();
            public string Address;
            public string AppName;
            public TcpClient Client;
            public NetworkStream Stream;
            public bool Closed;
            public long ConnectStartTicks;

            public void Send(WireFrame kind, byte[] body)
            {
                lock (WriteLock)
                {
                    if (Closed || Stream == null)
                    {
                        throw new IOException("connection closed");
                    }
                    PhotonWire.WriteFrame(Stream, kind, body);
                }
            }

            public void Close()
            {
                lock (WriteLock)
                {
                    Closed = true;
                    Client?.Dispose();
                }
            }
        }

        private readonly IPhotonPeerListener listener;
        private readonly ConnectionProtocol protocol;
        private readonly object sync = new object();
        private readonly List<Action> incoming = new List<Action>();
        private readonly Dictionary<int, long> unanswered = new Dictionary<int, long>();
        private Connection connection;
        private State state = State.Disconnected;
        private bool connectPending;
        private int lastRequestId;
        private int roundTripTime;
        private bool trafficStatsEnabled;

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            this.listener = listener ?? throw new ArgumentNullException(nameof(listener));
            protocol = protocolType;
        }

        /// <summary>Registers a custom type for both directions (shared, process wide). False if the type or code is taken.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod deserializeMethod)
        {
            return PhotonWire.RegisterType(customType, code, serializeMethod, deserializeMethod);
        }

        /// <summary>Operations must use a channel id below this.</summary>
        public byte ChannelCount { get; set; } = 2;

        public bool TrafficStatsEnabled
        {
            get => trafficStatsEnabled;
            set
            {
                if (value && !trafficStatsEnabled)
                {
                    TrafficStatsIncoming.Reset();
                    TrafficStatsOutgoing.Reset();
                }
                trafficStatsEnabled = value;
            }
        }

        public TrafficStats TrafficStatsIncoming { get; } = new TrafficStats();

        public TrafficStats TrafficStatsOutgoing { get; } = new TrafficStats();

        /// <summary>
        /// Stored only: nothing in this stub reads it, while Photon raises the QueueOutgoing and
        /// QueueIncoming warning status codes when a queue holds more commands than this.
        /// </summary>
        public int WarningSize { get; set; } = 100;

        public int CommandBufferSize { get; set; } = 100;

        public int CommandLogSize { get; set; }

        /// <summary>
        /// Stored only: this stub never pings, while Photon pings the server when nothing was sent
        /// for this many milliseconds, which keeps the connection alive and updates the round trip
        /// time.
        /// </summary>
        public int TimePingInterval { get; set; } = 1000;

        /// <summary>Milliseconds; also the limit for opening the TCP connection.</summary>
        public int DisconnectTimeout { get; set; } = 10000;

        /// <summary>Operations are written to the connection at once, so none wait in an outgoing queue.</summary>
        public int QueuedOutgoingCommands => 0;

        /// <summary>Responses, events and status changes waiting for the next Service.</summary>
        public int QueuedIncomingCommands
        {
            get
            {
                lock (sync)
                {
                    return incoming.Count;
                }
            }
        }

        /// <summary>Smoothed milliseconds between sending an operation (or the connect) and the server's acknowledgement.</summary>
        public int RoundTripTime
        {
            get
            {
                lock (sync)
                {
                    return roundTripTime;
                }
            }
        }

        /// <summary>The address given to the last Connect.</summary>
        public string ServerAddress { get; private set; }

        public ConnectionProtocol UsedProtocol => protocol;

        /// <summary>
        /// Starts connecting to "host:port" (a scheme and a path are ignored; the host must be
        /// loopback). False when already connected or connecting. The outcome arrives through
        /// OnStatusChanged: Connect, or ExceptionOnConnect followed by Disconnect.
        /// </summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            var conn = new Connection { Address = serverAddress, AppName = applicationName ?? string.Empty };
            lock (sync)
            {
                if (state != State.Disconnected)
                {
                    return false;
                }

                state = State.Connecting;
                connectPending = true;
                connection = conn;
                ServerAddress = serverAddress;
            }

            var thread = new Thread(() => Run(conn)) { IsBackground = true, Name = "PhotonPeer " + serverAddress };
            thread.Start();
            return true;
        }

        /// <summary>Closes the connection; OnStatusChanged(Disconnect) follows at the next Service.</summary>
        public void Disconnect()
        {
            Connection conn;
            lock (sync)
            {
                if (state == State.Disconnected)
                {
                    return;
                }

                conn = connection;
                connection = null;
                state = State.Disconnected;
                connectPending = false;
                unanswered.Clear();
                Enqueue(() => listener.OnStatusChanged(StatusCode.Disconnect));
                Monitor.PulseAll(sync);
            }

            if (conn != null)
            {
                try
                {
                    conn.Send(WireFrame.Disconnect, null);
                    CountControl(TrafficStatsOutgoing, 0);
                }
                catch (Exception)
                {
                    // Closing anyway.
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Waits (bounded) for the server to answer what is still outstanding, then dispatches all
        /// queued responses, events and status changes to the listener, in arrival order.
        /// </summary>
        public void Service()
        {
            List<Action> items;
            lock (sync)
            {
                var deadline = Environment.TickCount64 + AnswerWaitMilliseconds;
                while (connectPending || unanswered.Count > 0)
                {
                    var left = deadline - Environment.TickCount64;
                    if (left <= 0)
                    {
                        // Give up waiting for these; whatever arrives later is dispatched then.
                        connectPending = false;
                        unanswered.Clear();
                        break;
                    }
                    Monitor.Wait(sync, (int)left);
                }

                items = new List<Action>(incoming);
                incoming.Clear();
            }

            for (int i = 0; i < items.Count; i++)
            {
                try
                {
                    items[i]();
                }
                catch (Exception)
                {
                    // Keep what was not dispatched yet for the next Service.
                    lock (sync)
                    {
                        incoming.InsertRange(0, items.GetRange(i + 1, items.Count - i - 1));
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends an operation. False (with a DebugReturn) when not connected or the channel id is not
        /// below ChannelCount. Throws ArgumentException for a parameter value the wire cannot carry.
        /// </summary>
        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId)
        {
            Connection conn;
            lock (sync)
            {
                conn = state == State.Connected ? connection : null;
            }

            if (conn == null)
            {
                listener.DebugReturn(DebugLevel.ERROR, "Cannot send operation " + customOpCode + ": not connected.");
                return false;
            }

            if (channelId >= ChannelCount)
            {
                listener.DebugReturn(DebugLevel.ERROR, "Cannot send operation " + customOpCode + ": channel " + channelId + " is not below ChannelCount " + ChannelCount + ".");
                return false;
            }

            var requestId = Interlocked.Increment(ref lastRequestId);
            var body = PhotonWire.Body(writer =>
            {
                writer.Write(requestId);
                writer.Write(customOpCode);
                writer.Write(sendReliable);
                writer.Write(channelId);
                PhotonWire.WriteParameters(writer, customOpParameters);
            });

            lock (sync)
            {
                unanswered[requestId] = Stopwatch.GetTimestamp();
            }

            try
            {
                conn.Send(WireFrame.Operation, body);
            }
            catch (Exception e)
            {
                lock (sync)
                {
                    unanswered.Remove(requestId);
                }
                listener.DebugReturn(DebugLevel.ERROR, "Cannot send operation " + customOpCode + ": " + e.Message);
                conn.Close();
                return false;
            }

            // Here sendReliable only picks the counter. Every operation goes over the one TCP
            // stream and arrives, whereas Photon over UDP may drop an operation sent unreliably.
            if (trafficStatsEnabled)
            {
                if (sendReliable)
                {
                    TrafficStatsOutgoing.CountReliable(body.Length);
                }
                else
                {
                    TrafficStatsOutgoing.CountUnreliable(body.Length);
                }
            }
            return true;
        }

        public string VitalStatsToString(bool all)
        {
            int waiting;
            lock (sync)
            {
                waiting = unanswered.Count;
            }

            var text = string.Format("State: {0}. Rtt: {1} ms. Queued incoming: {2}, outgoing: {3}. Unanswered operations: {4}.",
                state, RoundTripTime, QueuedIncomingCommands, QueuedOutgoingCommands, waiting);
            if (all)
            {
                text += trafficStatsEnabled
                    ? string.Format(" Incoming: {0}. Outgoing: {1}.", TrafficStatsIncoming, TrafficStatsOutgoing)
                    : " Traffic stats off.";
            }
            return text;
        }

        // ---- background ----

        private void Enqueue(Action action)
        {
            incoming.Add(action);
        }

        private void CountControl(TrafficStats stats, int bytes)
        {
            if (trafficStatsEnabled)
            {
                stats.CountControl(bytes);
            }
        }

        private void Run(Connection conn)
        {
            try
            {
                var endPoint = ParseLoopbackAddress(conn.Address);
                var client = new TcpClient(endPoint.AddressFamily) { NoDelay = true };
                conn.ConnectStartTicks = Stopwatch.GetTimestamp();
                using (var timeout = new CancellationTokenSource(DisconnectTimeout))
                {
                    client.ConnectAsync(endPoint, timeout.Token).AsTask().GetAwaiter().GetResult();
                }

                lock (conn.WriteLock)
                {
                    if (conn.Closed)
                    {
                        client.Dispose();
                        return;
                    }
                    conn.Client = client;
                    conn.Stream = client.GetStream();
                }

                var hello = PhotonWire.Body(writer => writer.Write(conn.AppName));
                conn.Send(WireFrame.Connect, hello);
                CountControl(TrafficStatsOutgoing, hello.Length);
            }
            catch (Exception e)
            {
                lock (sync)
                {
                    if (connection == conn)
                    {
                        connection = null;
                        state = State.Disconnected;
                        connectPending = false;
                        var message = "Connect to " + conn.Address + " failed: " + e.Message;
                        Enqueue(() => listener.DebugReturn(DebugLevel.ERROR, message));
                        Enqueue(() => listener.OnStatusChanged(StatusCode.ExceptionOnConnect));
                        Enqueue(() => listener.OnStatusChanged(StatusCode.Disconnect));
                        Monitor.PulseAll(sync);
                    }
                }
                conn.Close();
                return;
            }

            ReadLoop(conn);
        }

        private void ReadLoop(Connection conn)
        {
            bool closedByServer = false;
            string error = null;
            try
            {
                while (PhotonWire.ReadFrame(conn.Stream, out var kind, out var body))
                {
                    if (kind == WireFrame.Disconnect)
                    {
                        CountControl(TrafficStatsIncoming, body.Length);
                        closedByServer = true;
                        break;
                    }
                    Handle(conn, kind, body);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            lock (sync)
            {
                if (connection == conn)
                {
                    var wasConnecting = state == State.Connecting;
                    connection = null;
                    state = State.Disconnected;
                    connectPending = false;
                    unanswered.Clear();
                    if (error != null)
                    {
                        var message = "Connection to " + conn.Address + " lost: " + error;
                        Enqueue(() => listener.DebugReturn(DebugLevel.ERROR, message));
                    }
                    if (wasConnecting)
                    {
                        Enqueue(() => listener.OnStatusChanged(StatusCode.ExceptionOnConnect));
                        Enqueue(() => listener.OnStatusChanged(StatusCode.Disconnect));
                    }
                    else
                    {
                        var status = closedByServer ? StatusCode.DisconnectByServerLogic : StatusCode.Disconnect;
                        Enqueue(() => listener.OnStatusChanged(status));
                    }
                    Monitor.PulseAll(sync);
                }
            }
            conn.Close();
        }

        private void Handle(Connection conn, WireFrame kind, byte[] body)
        {
            using (var reader = new BinaryReader(new MemoryStream(body), System.Text.Encoding.UTF8))
            {
                switch (kind)
                {
                    case WireFrame.ConnectAck:
                        CountControl(TrafficStatsIncoming, body.Length);
                        lock (sync)
                        {
                            if (connection == conn && state == State.Connecting)
                            {
                                state = State.Connected;
                                connectPending = false;
                                Measure(conn.ConnectStartTicks);
                                Enqueue(() => listener.OnStatusChanged(StatusCode.Connect));
                                Monitor.PulseAll(sync);
                            }
                        }
                        break;

                    case WireFrame.OperationResponse:
                    {
                        if (trafficStatsEnabled)
                        {
                            TrafficStatsIncoming.CountReliable(body.Length);
                        }
                        Action dispatch;
                        try
                        {
                            var response = new OperationResponse
                            {
                                OperationCode = reader.ReadByte(),
                                ReturnCode = reader.ReadInt16(),
                                DebugMessage = (string)PhotonWire.ReadValue(reader),
                                Parameters = PhotonWire.ReadParameters(reader)
                            };
                            dispatch = () => listener.OnOperationResponse(response);
                        }
                        catch (Exception e)
                        {
                            var message = "Cannot read an operation response: " + e.Message;
                            dispatch = () => listener.DebugReturn(DebugLevel.ERROR, message);
                        }
                        lock (sync)
                        {
                            if (connection == conn)
                            {
                                Enqueue(dispatch);
                            }
                        }
                        break;
                    }

                    case WireFrame.Event:
                    {
                        if (trafficStatsEnabled)
                        {
                            TrafficStatsIncoming.CountReliable(body.Length);
                        }
                        var pushId = reader.ReadInt32();
                        Action dispatch;
                        try
                        {
                            var eventData = new EventData
                            {
                                Code = reader.ReadByte(),
                                Parameters = PhotonWire.ReadParameters(reader)
                            };
                            dispatch = () => listener.OnEvent(eventData);
                        }
                        catch (Exception e)
                        {
                            var message = "Cannot read an event: " + e.Message;
                            dispatch = () => listener.DebugReturn(DebugLevel.ERROR, message);
                        }
                        lock (sync)
                        {
                            if (connection != conn)
                            {
                                break;
                            }
                            Enqueue(dispatch);
                        }
                        if (pushId != 0)
                        {
                            var ack = PhotonWire.Body(writer => writer.Write(pushId));
                            conn.Send(WireFrame.EventAck, ack);
                            CountControl(TrafficStatsOutgoing, ack.Length);
                        }
                        break;
                    }

                    case WireFrame.OperationDone:
                    {
                        CountControl(TrafficStatsIncoming, body.Length);
                        var requestId = reader.ReadInt32();
                        lock (sync)
                        {
                            if (unanswered.TryGetValue(requestId, out var sentAt))
                            {
                                unanswered.Remove(requestId);
                                Measure(sentAt);
                                Monitor.PulseAll(sync);
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>Updates the smoothed round trip time; call inside lock (sync).</summary>
        private void Measure(long startTicks)
        {
            var sample = (int)((Stopwatch.GetTimestamp() - startTicks) * 1000 / Stopwatch.Frequency);
            roundTripTime = roundTripTime == 0 ? sample : (roundTripTime * 3 + sample) / 4;
        }

        private static IPEndPoint ParseLoopbackAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentException("no server address");
            }

            var text = address.Trim();
            var scheme = text.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                text = text.Substring(scheme + 3);
            }
            var slash = text.IndexOf('/');
            if (slash >= 0)
            {
                text = text.Substring(0, slash);
            }

            var host = text;
            var port = 5055;
            var colon = text.LastIndexOf(':');
            if (colon >= 0 && text.IndexOf(']') < colon)
            {
                host = text.Substring(0, colon);
                if (!int.TryParse(text.Substring(colon + 1), out port) || port <= 0 || port > 65535)
                {
                    throw new ArgumentException("bad port in server address " + address);
                }
            }
            host = host.Trim('[', ']');

            IPAddress ip;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                ip = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(host, out ip))
            {
                throw new ArgumentException("server address " + address + " is not a loopback address (the stand-in connects to this machine only)");
            }

            if (!IPAddress.IsLoopback(ip))
            {
                throw new ArgumentException("server address " + address + " is not a loopback address (the stand-in connects to this machine only)");
            }

            return new IPEndPoint(ip, port);
        }
    }
}
