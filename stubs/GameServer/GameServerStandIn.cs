// Stand-in for the game's servers (plain): takes the Photon peer's connection, records operations, answers what the run scripted, pushes events, serves the web API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;

namespace GameServer
{
    /// <summary>
    /// Not the real server: it answers each operation with what the run scripted (by operation
    /// code, or for OperationCode.OperationEvent by the OperationEventCode at key 255), records
    /// every operation and web request, and pushes events on demand. One client at a time (a new
    /// connection replaces the old one). Listens on loopback only.
    /// </summary>
    public partial class GameServerStandIn : IDisposable
    {
        /// <summary>How long Push waits for the client to confirm it queued the event.</summary>
        public static int PushWaitMilliseconds = 2000;

        private sealed class Session
        {
            public readonly object WriteLock = new object();
            public TcpClient Client;
            public NetworkStream Stream;
            public bool Connected;
            public bool Closed;

            public void Send(WireFrame kind, byte[] body)
            {
                lock (WriteLock)
                {
                    if (Closed)
                    {
                        throw new IOException("session closed");
                    }
                    PhotonWire.WriteFrame(Stream, kind, body);
                }
            }

            public void Close(bool sayBye)
            {
                lock (WriteLock)
                {
                    if (Closed)
                    {
                        return;
                    }
                    if (sayBye)
                    {
                        try
                        {
                            PhotonWire.WriteFrame(Stream, WireFrame.Disconnect, null);
                        }
                        catch (Exception)
                        {
                            // Closing anyway.
                        }
                    }
                    Closed = true;
                    Client.Dispose();
                }
            }
        }

        [ThreadStatic]
        private static bool onSessionThread;

        private readonly object sync = new object();
        private readonly Dictionary<byte, Func<SentOperation, Answer>> operationAnswers = new Dictionary<byte, Func<SentOperation, Answer>>();
        private readonly Dictionary<short, Func<SentOperation, Answer>> operationEventAnswers = new Dictionary<short, Func<SentOperation, Answer>>();
        private readonly List<SentOperation> sent = new List<SentOperation>();
        private readonly Dictionary<int, ManualResetEventSlim> pushWaits = new Dictionary<int, ManualResetEventSlim>();
        private readonly string requestedPhotonAddress;
        private TcpListener photonListener;
        private Session session;
        private int lastPushId;
        private bool running;

        /// <param name="photonAddress">"127.0.0.1:PORT" (port 0 picks a free one; see PhotonAddress after Start).</param>
        /// <param name="webUrl">"http://127.0.0.1:PORT" for the web API (port 0 picks a free one), or null for none.</param>
        public GameServerStandIn(string photonAddress = "127.0.0.1:5055", string webUrl = "http://127.0.0.1:8089")
        {
            requestedPhotonAddress = photonAddress ?? "127.0.0.1:5055";
            requestedWebUrl = webUrl;
            PhotonAddress = requestedPhotonAddress;
            WebUrl = webUrl?.TrimEnd('/');
        }

        /// <summary>The "host:port" the peer should connect to (the real port once started).</summary>
        public string PhotonAddress { get; private set; }

        /// <summary>The application name of the client's last connect.</summary>
        public string AppName { get; private set; }

        /// <summary>Where messages about script errors go (default: standard error).</summary>
        public Action<string> Log { get; set; } = message => Console.Error.WriteLine("[GameServer] " + message);

        /// <summary>True while a client is connected (its connect was acknowledged).</summary>
        public bool IsClientConnected
        {
            get
            {
                lock (sync)
                {
                    return session != null && session.Connected && !session.Closed;
                }
            }
        }

        /// <summary>The operations received so far, in order (a copy).</summary>
        public List<SentOperation> Sent
        {
            get
            {
                lock (sync)
                {
                    return new List<SentOperation>(sent);
                }
            }
        }

        public void ClearSent()
        {
            lock (sync)
            {
                sent.Clear();
            }
        }

        // ---- scripting ----

        /// <summary>Answers every operation with this code the same way (replacing an earlier script for it).</summary>
        public void OnOperation(byte code, Answer answer)
        {
            OnOperation(code, _ => answer);
        }

        /// <summary>Answers operations with this code by calling the handler (on a server thread); null means no answer.</summary>
        public void OnOperation(byte code, Func<SentOperation, Answer> handler)
        {
            lock (sync)
            {
                operationAnswers[code] = handler;
            }
        }

        /// <summary>Answers OperationCode.OperationEvent operations whose key 255 holds this sub code.</summary>
        public void OnOperationEvent(short subCode, Answer answer)
        {
            OnOperationEvent(subCode, _ => answer);
        }

        public void OnOperationEvent(short subCode, Func<SentOperation, Answer> handler)
        {
            lock (sync)
            {
                operationEventAnswers[subCode] = handler;
            }
        }

        /// <summary>
        /// Sends an event to the connected client and waits until the client has queued it (it is
        /// dispatched at the client's next Service). False when no client is connected or it did not
        /// confirm in time.
        /// </summary>
        public bool Push(ServerEvent serverEvent)
        {
            Session current;
            lock (sync)
            {
                current = session != null && session.Connected ? session : null;
            }
            if (current == null)
            {
                return false;
            }

            var pushId = Interlocked.Increment(ref lastPushId);
            var wait = new ManualResetEventSlim(false);
            lock (sync)
            {
                pushWaits[pushId] = wait;
            }

            try
            {
                current.Send(WireFrame.Event, EventBody(pushId, serverEvent));
                // On the session's own thread the ack could never be read; don't wait there.
                return onSessionThread || wait.Wait(PushWaitMilliseconds);
            }
            catch (Exception e)
            {
                Log?.Invoke("push " + serverEvent + " failed: " + e.Message);
                return false;
            }
            finally
            {
                lock (sync)
                {
                    pushWaits.Remove(pushId);
                }
                wait.Dispose();
            }
        }

        public bool Push(byte eventCode, Dictionary<byte, object> parameters)
        {
            return Push(new ServerEvent(eventCode, parameters));
        }

        // ---- life cycle ----

        /// <summary>Starts listening for the peer (and the web API when a web URL was given).</summary>
        public void Start()
        {
            lock (sync)
            {
                if (running)
                {
                    return;
                }
                running = true;
            }

            var endPoint = ParseLoopback(requestedPhotonAddress);
            photonListener = new TcpListener(endPoint);
            photonListener.Start();
            var port = ((IPEndPoint)photonListener.LocalEndpoint).Port;
            PhotonAddress = endPoint.Address + ":" + port.ToString(CultureInfo.InvariantCulture);
            new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept " + PhotonAddress }.Start();

            StartWeb();
        }

        /// <summary>Tells the client the server is closing (it sees DisconnectByServerLogic) and stops listening.</summary>
        public void Stop()
        {
            Session current;
            lock (sync)
            {
                if (!running)
                {
                    return;
                }
                running = false;
                current = session;
                session = null;
            }

            current?.Close(true);
            try
            {
                photonListener?.Stop();
            }
            catch (Exception)
            {
                // Already stopped.
            }
            StopWeb();
        }

        public void Dispose()
        {
            Stop();
        }

        // ---- photon side ----

        private void AcceptLoop()
        {
            var listener = photonListener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                client.NoDelay = true;
                var next = new Session { Client = client, Stream = client.GetStream() };
                Session previous;
                lock (sync)
                {
                    if (!running)
                    {
                        client.Dispose();
                        return;
                    }
                    previous = session;
                    session = next;
                }
                previous?.Close(false);
                new Thread(() => SessionLoop(next)) { IsBackground = true, Name = "GameServer session" }.Start();
            }
        }

        private void SessionLoop(Session current)
        {
            onSessionThread = true;
            try
            {
                while (PhotonWire.ReadFrame(current.Stream, out var kind, out var body))
                {
                    using (var reader = new BinaryReader(new MemoryStream(body), Encoding.UTF8))
                    {
                        switch (kind)
                        {
                            case WireFrame.Connect:
                                AppName = reader.ReadString();
                                lock (sync)
                                {
                                    current.Connected = true;
                                }
                                current.Send(WireFrame.ConnectAck, null);
                                break;

                            case WireFrame.Operation:
                                HandleOperation(current, reader);
                                break;

                            case WireFrame.EventAck:
                                var pushId = reader.ReadInt32();
                                lock (sync)
                                {
                                    if (pushWaits.TryGetValue(pushId, out var wait))
                                    {
                                        wait.Set();
                                    }
                                }
                                break;

                            case WireFrame.Disconnect:
                                current.Close(false);
                                return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lock (sync)
                {
                    if (session != current || !running)
                    {
                        return;
                    }
                }
                if (!current.Closed)
                {
                    Log?.Invoke("connection error: " + e.Message);
                }
            }
            finally
            {
                lock (sync)
                {
                    if (session == current)
                    {
                        session = null;
                    }
                }
                current.Close(false);
            }
        }

        private void HandleOperation(Session current, BinaryReader reader)
        {
            var requestId = reader.ReadInt32();
            var operation = new SentOperation
            {
                Code = reader.ReadByte(),
                Reliable = reader.ReadBoolean(),
                ChannelId = reader.ReadByte()
            };
            operation.Parameters = PhotonWire.ReadParameters(reader);

            Func<SentOperation, Answer> handler = null;
            var operationEvent = OperationEventCode();
            if (operationEvent.HasValue && operation.Code == operationEvent.Value
                && operation.Parameters.TryGetValue(255, out var sub) && sub != null && IsIntegral(sub))
            {
                operation.SubCode = Convert.ToInt16(sub, CultureInfo.InvariantCulture);
            }

            lock (sync)
            {
                sent.Add(operation);
                if (operation.SubCode.HasValue)
                {
                    operationEventAnswers.TryGetValue(operation.SubCode.Value, out handler);
                }
                if (handler == null)
                {
                    operationAnswers.TryGetValue(operation.Code, out handler);
                }
            }

            Answer answer = null;
            try
            {
                answer = handler?.Invoke(operation);
            }
            catch (Exception e)
            {
                Log?.Invoke("answer for " + operation.Name + " failed: " + e.Message);
            }

            if (answer != null)
            {
                try
                {
                    var response = PhotonWire.Body(writer =>
                    {
                        writer.Write(operation.Code);
                        writer.Write(answer.ReturnCode);
                        PhotonWire.WriteValue(writer, answer.DebugMessage);
                        PhotonWire.WriteParameters(writer, answer.Parameters);
                    });
                    var events = new List<byte[]>();
                    foreach (var serverEvent in answer.Events)
                    {
                        events.Add(EventBody(0, serverEvent));
                    }

                    if (answer.Respond)
                    {
                        current.Send(WireFrame.OperationResponse, response);
                    }
                    foreach (var body in events)
                    {
                        current.Send(WireFrame.Event, body);
                    }
                }
                catch (ArgumentException e)
                {
                    Log?.Invoke("answer for " + operation.Name + " cannot be sent: " + e.Message);
                }
            }

            current.Send(WireFrame.OperationDone, PhotonWire.Body(writer => writer.Write(requestId)));
        }

        private static byte[] EventBody(int pushId, ServerEvent serverEvent)
        {
            return PhotonWire.Body(writer =>
            {
                writer.Write(pushId);
                writer.Write(serverEvent.Code);
                PhotonWire.WriteParameters(writer, serverEvent.Parameters);
            });
        }

        private static bool IsIntegral(object value)
        {
            return value is byte || value is short || value is int || value is long || value is Enum;
        }

        private static byte? OperationEventCode()
        {
            return GameCodes.TryValue("OperationCode", "OperationEvent", out var value)
                ? Convert.ToByte(value, CultureInfo.InvariantCulture)
                : (byte?)null;
        }

        private static IPEndPoint ParseLoopback(string address)
        {
            var text = address.Trim();
            var colon = text.LastIndexOf(':');
            var host = colon >= 0 ? text.Substring(0, colon) : text;
            var port = 0;
            if (colon >= 0 && !int.TryParse(text.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                throw new ArgumentException("bad port in " + address);
            }

            var ip = string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ? IPAddress.Loopback : IPAddress.Parse(host.Trim('[', ']'));
            if (!IPAddress.IsLoopback(ip))
            {
                throw new ArgumentException(address + " is not a loopback address; the stand-in listens on this machine only");
            }
            return new IPEndPoint(ip, port);
        }
    }
}
