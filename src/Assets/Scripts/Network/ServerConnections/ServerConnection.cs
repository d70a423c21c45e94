/*
 * Base for the client's server connections: it owns one TcpClient, polls it for framed messages,
 * keeps a ping timeout and reports events through Changed. Connect opens the socket synchronously
 * and subscribes Listen to the fixedUpdate stream. Each Listen pass checks the ping timer and, if
 * not busy and data is waiting, reads an 8-byte header and then the payload it announces. A
 * complete payload goes first to GameCore's custom processing; otherwise it is parsed, passed to
 * the subclass's AfterReadResponse, dispatched to MessageManager and announced through Changed.
 * IsBusy marks a read in progress, and NetworkManager only sends while it is false.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Assets.Scripts.Boot;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using EventRaiser = Assets.Scripts.Shared.EventRaiser;
using UnityEngine;

namespace Assets.Scripts.Network.ServerConnections
{
    public abstract class ServerConnection
    {
        public event EventHandler<ServerConnetcionChangedEventArgs> Changed;

        /// <summary>
        /// Set by each subclass constructor to mark which server kind this is.
        /// </summary>
        public ConnectionAccessoryEnum Accessory { get; protected set; }

        #region Comunication status
        /// <summary>
        /// Same socket check as IsConnected.
        /// </summary>
        public bool IsNotDisconnected
        {
            get { return IsConnected; }
        }

        /// <summary>
        /// Connected means the socket reports Connected, polls writable with no error, and is not
        /// at end of stream. When bytes are available, a one-byte peek that returns 0 marks an
        /// orderly close by the peer. With nothing available the peek is skipped and the result is
        /// true.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                Socket socket = _tcpClient.Client;

                bool connected = false;
                if (socket != null && socket.Connected)
                {
                    if (socket.Poll(0, SelectMode.SelectWrite) && !socket.Poll(0, SelectMode.SelectError))
                    {
                        byte[] checkConn = new byte[1];
                        if (socket.Available != 0 &&
                            socket.Receive(checkConn, SocketFlags.Peek) == 0)
                        {
                            connected = false;
                        }
                        else
                        {
                            connected = true;
                        }
                    }
                    else
                    {
                        connected = false;
                    }
                }
                return connected;
            }
        }

        /// <summary>
        /// Reads only Unity's reachability flag and says nothing about any socket.
        /// </summary>
        public static bool IsInternetReachable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
        #endregion
        
        #region Clear last connection
        /// <summary>
        /// Drops the fixedUpdate read subscription and the application-quit subscription; the ping
        /// subscription is left alone.
        /// </summary>
        protected void ClearUpdateEventConnection()
        {
            ConnectionCollection.DisconnectSafe(updateEventStreamConnection);
            updateEventStreamConnection = null;

            ConnectionCollection.DisconnectSafe(closeEventStreamConnection);
            closeEventStreamConnection = null;
        }
        #endregion

        protected NetworkManager NetworkManager;
        protected string Address;
        protected int Port;

        #region Ping pong settings
        /// <summary>
        /// Seconds. One timeout of silence sends a ping, a second reports Ill, and more than twice
        /// the timeout closes the connection.
        /// </summary>
        private const float _requestTimeOut = 5f;

        #endregion

        #region Data transfer
        /// <summary>
        /// True while ReadHeader or ReadData is consuming bytes; Listen skips reading and
        /// NetworkManager holds back sends while it is set.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Outer passes ReadHeader makes before leaving a partial header in _pendingHeader.
        /// </summary>
        private const byte DataCheckAttemptsLimit = 100;
        /// <summary>
        /// Signature (4 bytes), opcode (2) and length (2).
        /// </summary>
        private const int HeaderLength = 8;

        /// <summary>
        /// Takes effect at the next Connect; an open socket is not touched.
        /// </summary>
        public void SetConnectionParams(string address, int port)
        {
            Address = address;
            Port = port;
        }
        #endregion

        protected ServerConnection(NetworkManager networkManager)
        {
            NetworkManager = networkManager;
        }

        /// <summary>
        /// Creates a new TcpClient each time and clears the partial header left from the previous
        /// socket, so it cannot join bytes from the new one. TcpClient.Connect blocks the calling
        /// frame until it succeeds or fails. On failure the exception is only logged and the
        /// subscriptions below are never made.
        /// </summary>
        public void Connect()
        {
            Debug.LogFormat("Connecting to {0}", Accessory);
            try
            {
                _tcpClient = new TcpClient();
                _pendingHeader.Clear();
                _tcpClient.Connect(Address, Port);
                _tcpClient.NoDelay = true;
                _tcpClient.LingerState = new LingerOption(true, 3);

                ClearUpdateEventConnection();
                updateEventStreamConnection = EventRaiser.ApplicationEvents.fixedUpdate.Listen(Listen);
                closeEventStreamConnection = EventRaiser.ApplicationEvents.applicationQuit.Listen(TryDisconnect);
                // Each event from MessageManager.PingPongEventStream restarts the timer and clears
                // the ping and Ill flags, reporting Connected again if Ill had been reported.
                _pingPongEventStreamConnection = MessageManager.Instance.PingPongEventStream.Listen(() =>
                {
                    if (_isIllDirt)
                        MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Connected);

                    _isPingDirt = false;
                    _isIllDirt = false;
                    _pingTime = Time.time;
                });
                // Starting the timer here makes the first ping due one timeout after connecting.
                _pingTime = Time.time;
            }
            catch (Exception e)
            {
                Debug.LogError(String.Format("SocketException: {0}", e));
            }
        }

        /// <summary>
        /// Subscriptions are dropped before the socket closes, so no later Listen pass touches the
        /// closed client.
        /// </summary>
        public void CloseConnection()
        {
            ConnectionCollection.DisconnectSafe(_pingPongEventStreamConnection);
            _pingPongEventStreamConnection = null;
            ClearUpdateEventConnection();
            TryDisconnect();
        }

        private void TryDisconnect()
        {
            if (_tcpClient != null)
                _tcpClient.Close();
        }

        /// <summary>
        /// Blocking write of the whole frame. When an answer is expected the read subscription is
        /// renewed, which restarts polling after ClearUpdateEventConnection stopped it. On failure
        /// Disconnected is reported, and ConnectionWasLost is raised only if the socket check also
        /// fails.
        /// </summary>
        public void SendMsg(SendingData data)
        {
            try
            {
                var stream = _tcpClient.GetStream();
                stream.Write(data.Message, 0, data.Message.Length);

                if (data.WaitForAnswer)
                {
                    ConnectionCollection.DisconnectSafe(updateEventStreamConnection);
                    updateEventStreamConnection = EventRaiser.ApplicationEvents.fixedUpdate.Listen(Listen);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(String.Format("ServerConnection exception: {0}", e));
                MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Disconnected);
                if (!IsNotDisconnected)
                    OnChanged(new ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum.ConnectionWasLost));
            }
        }

        #region Ping and pong
        private bool _isPingDirt;
        private bool _isIllDirt;
        /// <summary>
        /// _isPingDirt marks an unanswered ping and _isIllDirt that Ill was already reported, so
        /// each goes out once per silence.
        /// </summary>
        private bool _isCanPing;
        private float _pingTime;

        /// <summary>
        /// Restarting the timer keeps a paused period from counting as missed pongs once pinging
        /// resumes.
        /// </summary>
        public void SetCanPing(bool isCanPing)
        {
            _pingTime = Time.time;
            _isCanPing = isCanPing;
        }
        #endregion

        #region Response processing
        public void Listen()
        {
            if (_isCanPing)
            {
                // A zero timer is treated as unset and started now.
                if (_pingTime == 0)
                {
                    _pingTime = Time.time;
                }
                var diffTime = Time.time - _pingTime;

                var curentIsConnected = IsConnected;

                // Either a dead socket or 2×timeout with no pong closes the connection. Example: a
                // ping sent at t=5 with no pong closes at t>10. A dead socket is also reported as
                // ConnectionWasLost.
                if (!curentIsConnected || diffTime > _requestTimeOut*2)
                {
                    MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Disconnected);
                    CloseConnection();
                    if (!curentIsConnected)
                        OnChanged(new ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum.ConnectionWasLost));
                    return;
                }

                // Example: with _pingTime at t=0, a ping is sent at t=5 and the timer moves to 5.
                // Without a pong, Ill is reported at t=10, and the check above closes the
                // connection once t passes 15.
                if (curentIsConnected && diffTime >= _requestTimeOut)
                {
                    if (!_isPingDirt)
                    {
                        MessageManager.Instance.SendMessage(MessageTypeEnum.SharedPingFe2Any, null);
                        _isPingDirt = true;
                        _pingTime = Time.time;
                    }
                    else
                    {
                        if (!_isIllDirt)
                        {
                            MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Ill);
                            _isIllDirt = true;
                        }
                    }
                }
            }

            // Ping checks still run while a read is in progress; only reading is skipped.
            if (IsBusy)
                return;

            // A read starts on the same pass that finds data, so a blocking ReadData stalls the
            // frame until the payload is complete.
            var stream = _tcpClient.GetStream();
            if (stream.DataAvailable)
            {
                ReadHeader(stream);
            }
        }

        /// <summary>
        /// Subclass hook called before MessageManager processes the message, so a connection switch
        /// made here happens first.
        /// </summary>
        protected virtual void AfterReadResponse(Message message){}

        protected void OnChanged(ServerConnetcionChangedEventArgs args)
        {
            if (Changed != null)
                Changed(this, args);
        }

        /// <summary>
        /// Bytes collect in _pendingHeader across calls, and each outer pass drains what the stream
        /// holds right now. A full header is parsed with DataParser into signature, opcode and
        /// length and handed to ReadData. Example: if 5 header bytes are available, they are stored
        /// and the remaining passes find nothing unless more arrive; the next Listen call then adds
        /// the other 3.
        /// </summary>
        private void ReadHeader(NetworkStream stream)
        {
            IsBusy = true;

            byte attempts = 0;
            List<byte> headerBuffer;

            // The loop gives up after 100 passes without a full header. Bytes already read are
            // then kept for the next poll.
            for (headerBuffer = _pendingHeader; headerBuffer.Count < HeaderLength && attempts < DataCheckAttemptsLimit; attempts++)
            {
                while (stream.DataAvailable)
                {
                    if (headerBuffer.Count == HeaderLength)
                        break;

                    int nextByte;
                    nextByte = stream.ReadByte();

                    if (nextByte > -1)
                    {
                        headerBuffer.Add((byte)nextByte);
                    }
                }

                if (headerBuffer.Count == HeaderLength)
                {
                    Queue<byte> queue = new Queue<byte>(headerBuffer);
                    var signature = DataParser.ParseUInt32(ref queue);
                    var opcode = DataParser.ParseUInt16(ref queue);
                    var length = DataParser.ParseUInt16(ref queue);

                    var header = new Header(signature, (OpcodeTypeEnum)opcode, length);
                    // Cleared before ReadData so the next message starts a fresh header.
                    headerBuffer.Clear();
                    // Once ReadData returns, the loop ends.
                    ReadData(stream, header);
                    return;
                }
                else
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// A payload that ends early, because ReadByte returned -1, is dropped with IsBusy cleared
        /// and no event raised.
        /// </summary>
        private void ReadData(NetworkStream stream, Header header)
        {
            IsBusy = true;
            var buffer = new List<byte>();
            // This blocks until the whole payload has arrived or the stream ends, and ReadByte
            // waits for data. A length of 0 skips the loop.
            while (buffer.Count < header.Length)
            {
                if (buffer.Count == header.Length)
                    break;

                int nextByte;
                nextByte = stream.ReadByte();

                if (nextByte > -1)
                {
                    buffer.Add((byte)nextByte);
                }
                else
                {
                    break;
                }
            }

            if (buffer.Count == header.Length)
            {
                // Cleared before dispatch so that handlers, which may switch connections or send,
                // see this connection as idle.
                IsBusy = false;

                // When GameCore handles the raw bytes itself, only MessageManager is told the
                // opcode; no parsing, AfterReadResponse or Changed event follows.
                if (GameCore.Instance.CustomMessageProcessing(header, buffer.ToArray()))
                {
                    MessageManager.Instance.MessageWasProcessedSeparately(header.Opcode);
                    return;
                }

                var message = DataParser.ParseData(header, buffer.ToArray());

                if (message != null)
                {
                    AfterReadResponse(message);
                    MessageManager.Instance.ProcessMessage(message);
                    OnChanged(new ServerConnetcionChangedEventArgs(true, message));
                }
                else
                {
                    // A null parse is reported as an unsuccessful MessageReceived, which
                    // NetworkManager logs.
                    OnChanged(new ServerConnetcionChangedEventArgs(false));
                }
            }
            else
            {
                IsBusy = false;
            }
        }
        #endregion

        private IDisposable updateEventStreamConnection;
        private IDisposable closeEventStreamConnection;
        private IDisposable _pingPongEventStreamConnection;
        private TcpClient _tcpClient;
        /// <summary>
        /// Keeps a partial header between Listen calls; ReadHeader works on this same list
        /// instance.
        /// </summary>
        private readonly List<byte> _pendingHeader = new List<byte>();

        /// <summary>
        /// Each subclass builds and sends its own handshake frame.
        /// </summary>
        public abstract void Handshake(Message message);
    }

    /// <summary>
    /// Three shapes: an event type with a success flag, a MessageReceived result with an optional
    /// message, and an event type alone, where Successful stays false and ReceivedMessage null.
    /// </summary>
    public class ServerConnetcionChangedEventArgs : EventArgs
    {
        public ServerConnectionEventTypeEnum EventType;
        public bool Successful;
        public Message ReceivedMessage;
        
        public ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum eventType, bool successfull)
        {
            EventType = eventType;
            Successful = successfull;
        }

        public ServerConnetcionChangedEventArgs(bool successful, Message receivedMessage = null)
        {
            EventType = ServerConnectionEventTypeEnum.MessageReceived;
            Successful = successful;
            ReceivedMessage = receivedMessage;
        }

        public ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum eventType)
        {
            EventType = eventType;
        }
    }
}
