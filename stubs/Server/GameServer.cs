// Stand-in for the game's servers (gateway, backend, battle): the loopback listener, the three handshakes and the battle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandInServer
{
    /// <summary>
    /// Gateway, backend and battle server on one loopback port. The client speaks only after the server's
    /// challenge, so a connection's role is where the server last sent the client: the backend right after the
    /// gateway named it, the battle right after a found combat, else the gateway.
    /// </summary>
    public sealed class GameServer : IDisposable
    {
        enum Role { Gateway, Backend, Battle }

        const string Host = "127.0.0.1";
        readonly TcpListener _listener;
        readonly PlayerState _state;
        readonly List<TcpClient> _clients = new List<TcpClient>();
        readonly Random _rng = new Random();
        Role _next = Role.Gateway;
        DateTime _nextUntil;
        Guid _nextCombat;
        bool _nextTraining;

        public int Port { get; private set; }

        /// <summary>
        /// An opcode (empty body) that answers each login in place of its next step: Op.Maintenance or
        /// Op.VersionUpdateRequired at the gateway, Op.UserNotActive or Op.Disconnect at the backend. 0 lets logins through.
        /// </summary>
        public ushort RefuseLogin;

        /// <summary>How long the battle server takes to echo a card drop, as over a slow network.</summary>
        public TimeSpan DropLag;

        /// <summary>The reviews the player sent so far (rating, text).</summary>
        public (byte Rating, string Text)[] Reviews { get { lock (_state) return _state.Reviews.ToArray(); } }

        /// <param name="port">0 takes a free port; Port tells which once started.</param>
        /// <param name="seedPath">The seed file; seed.json beside the program by default.</param>
        public GameServer(int port = 0, string seedPath = null)
        {
            _state = PlayerState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public GameServer Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "server accept" }.Start();
            Log("listening on " + Host + ":" + Port);
            return this;
        }

        public void Stop()
        {
            _listener.Stop();
            DropConnections();
        }

        /// <summary>Closes every open connection, as a server that went down does; new connections are still accepted.</summary>
        public void DropConnections()
        {
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
        }

        public void Dispose() => Stop();

        static void Log(string line) => Console.WriteLine("[server] " + line);

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                client.NoDelay = true;
                lock (_clients)
                    _clients.Add(client);
                Role role;
                Guid combat;
                bool training;
                lock (_state)
                {
                    role = DateTime.UtcNow <= _nextUntil ? _next : Role.Gateway;
                    combat = _nextCombat;
                    training = _nextTraining;
                    _next = Role.Gateway;
                }
                new Thread(() => Serve(client, role, combat, training)) { IsBackground = true, Name = "server " + role }.Start();
            }
        }

        void Point(Role role, Guid combat, bool training = false)
        {
            _next = role;
            _nextCombat = combat;
            _nextTraining = training;
            _nextUntil = DateTime.UtcNow.AddSeconds(5);
        }

        void Serve(TcpClient client, Role role, Guid combat, bool training)
        {
            var s = new Session { Stream = client.GetStream(), Role = role, Challenge = Guid.NewGuid().ToString("N"), Combat = combat, Training = training };
            Log(role + " connected");
            try
            {
                s.Send(role == Role.Gateway ? Op.GatewayHandshake : role == Role.Backend ? Op.BackendHandshake : Op.BattleHandshake,
                    new Payload().Str(s.Challenge).ToArray());
                while (Wire.TryRead(s.Stream, out ushort op, out byte[] data))
                {
                    Log(role + " <- 0x" + op.ToString("X4") + " (" + data.Length + " B)");
                    try { Dispatch(s, op, data); }
                    catch (Exception e) when (e is EndOfStreamException || !(e is IOException))
                    {
                        Log(role + ": 0x" + op.ToString("X4") + " not answered, " + e.GetType().Name + ": " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Log(role + ": " + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                client.Close();
                lock (_clients)
                    _clients.Remove(client);
                Log(role + " closed");
            }
        }

        void Dispatch(Session s, ushort op, byte[] data)
        {
            bool backend = s.Role == Role.Backend, battle = s.Role == Role.Battle;
            switch (op)
            {
                case Op.Ping:
                    s.Send(Op.Pong, Array.Empty<byte>());
                    return;
                case Op.GatewayHandshakeReply when s.Role == Role.Gateway:
                    Check(s, data, "client version " + BitConverter.ToInt64(data, 16));
                    if (RefuseLogin == Op.Maintenance || RefuseLogin == Op.VersionUpdateRequired)
                    {
                        s.Send(RefuseLogin, Array.Empty<byte>());
                        return;
                    }
                    lock (_state)
                        Point(Role.Backend, Guid.Empty);
                    s.Send(Op.BackendAddress, new Payload().Str(Host).U16(Port).ToArray());
                    return;
                case Op.BackendHandshakeReply when backend:
                    Check(s, data, "user " + new Guid(data.AsSpan(16, 16)));
                    if (RefuseLogin == Op.UserNotActive || RefuseLogin == Op.Disconnect)
                    {
                        s.Send(RefuseLogin, Array.Empty<byte>());
                        return;
                    }
                    List<Msg> init;
                    lock (_state)
                        init = _state.Login();
                    init.ForEach(m => s.Send(m.Op, m.Data));
                    return;
                case Op.CombatStart when backend:
                case Op.TestCombatStart when backend:
                    var id = Guid.NewGuid();
                    byte[] searching, found;
                    lock (_state)
                    {
                        searching = _state.CombatSearching();
                        found = _state.CombatFound(id, Host, Port);
                    }
                    s.Send(Op.CombatSearching, searching);
                    // The opponent turns up after the announced wait, unless the client cancels first.
                    var search = s.Search = new CancellationTokenSource();
                    bool training = op == Op.TestCombatStart;
                    Task.Delay(TimeSpan.FromSeconds(BitConverter.ToUInt32(searching)), search.Token).ContinueWith(_ =>
                    {
                        lock (_state)
                            Point(Role.Battle, id, training);
                        s.Send(Op.CombatFound, found);
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    return;
                case Op.CombatCancel when backend:
                    s.Search?.Cancel();
                    return;
                case Op.BattleHandshakeReply when battle:
                    var combat = new Guid(data.AsSpan(32, 16));
                    Check(s, data, "combat " + combat + (combat == s.Combat ? "" : ", expected " + s.Combat));
                    byte[] prepare;
                    lock (_state)
                        prepare = _state.CombatPrepare((uint)_rng.Next());
                    s.Send(Op.CombatPrepare, prepare);
                    return;
                case Op.CombatReady when battle:
                    s.Send(Op.BothReady, Array.Empty<byte>());
                    // The start waits for the player's card exchange (SwapMenu sends it at OK or at its timer's end), or
                    // for the end of the swap time.
                    Task.Delay(_state.SwapTime).ContinueWith(_ => StartCombat(s, 0));
                    return;
                case Op.ExchangeCards when battle:
                    StartCombat(s, BitConverter.ToUInt32(data));
                    return;
                case Op.DropCard when battle:
                    byte[] drop;
                    lock (_state)
                        drop = _state.DropCard(data);
                    Thread.Sleep(DropLag);
                    s.Send(Op.CardDropped, drop);
                    return;
                case Op.ShowSmile when battle:
                    s.Send(Op.SmileShown, new Payload().U8(data[0]).ToArray());
                    return;
                case Op.EndCombat when battle:
                    lock (_state)
                        if (!s.Training)
                            _state.EndCombat(data[0] != 0, data[1]);
                    return;
            }
            if (backend)
            {
                List<Msg> replies;
                lock (_state)
                    replies = _state.Handle(op, data);
                if (replies != null)
                {
                    replies.ForEach(m => s.Send(m.Op, m.Data));
                    return;
                }
            }
            Log(s.Role + ": 0x" + op.ToString("X4") + " ignored");
        }

        /// <summary>Sends the start once, carrying the swaps that the exchange mask asks for.</summary>
        void StartCombat(Session s, uint mask)
        {
            byte[] start;
            lock (_state)
            {
                if (s.Started)
                    return;
                s.Started = true;
                start = _state.CombatStart(mask);
            }
            s.Send(Op.BattleStart, start);
        }

        /// <summary>The client answers each challenge with its MD5 (UTF-8); a mismatch is only logged.</summary>
        static void Check(Session s, byte[] data, string about)
        {
            bool ok = data.Take(16).SequenceEqual(MD5.HashData(Encoding.UTF8.GetBytes(s.Challenge)));
            Log(s.Role + " handshake " + (ok ? "ok" : "with a wrong hash") + ", " + about);
        }

        sealed class Session
        {
            public Stream Stream;
            public Role Role;
            public string Challenge;
            public Guid Combat;
            /// <summary>A training combat (TestCombatStart): its end changes nothing in the player's state.</summary>
            public bool Training;
            /// <summary>The pending search, answered with a found combat unless cancelled.</summary>
            public CancellationTokenSource Search;
            /// <summary>The start is sent, by the exchange or by the end of the swap time.</summary>
            public bool Started;

            public void Send(ushort op, byte[] payload)
            {
                lock (this)
                    Stream.Write(Wire.Frame(op, payload));
                Log(Role + " -> 0x" + op.ToString("X4") + " (" + payload.Length + " B)");
            }
        }
    }
}
