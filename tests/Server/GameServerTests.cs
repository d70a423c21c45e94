/*
 * Drives the game server through real TCP connections on loopback in the order the client uses
 * them. A gateway connection answers an MD5 challenge and learns the backend address. A backend
 * connection then answers its own challenge and pings, and every message that arrives before the
 * pong is kept as the login set. xUnit builds a new test class instance per test and disposes it
 * afterwards, so each test has its own server, and a deck change persists only between logins
 * inside one test. Deck reads and DeckUpdate writes the same 125-byte deck record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using StandInServer;
using Xunit;

namespace Tests.Server
{
    /// <summary>The stand-in game server over a real loopback socket, spoken to as the client's connections do.</summary>
    public sealed class GameServerTests : IDisposable
    {
        // The InitMessagesTypeEnum bit of each init message, as NetworkManager maps the message types to bits.
        static readonly Dictionary<ushort, uint> InitBits = new Dictionary<ushort, uint>
        {
            { 0x2776, 0x01 }, { 0x2788, 0x02 }, { 0x2789, 0x04 }, { 0x278C, 0x08 }, { 0x278A, 0x10 }, { 0x278B, 0x20 },
            { 0x2799, 0x40 }, { 0x2796, 0x80 }, { 0x279D, 0x100 }, { 0x27A1, 0x200 }, { 0x27C5, 0x400 }, { 0x27BA, 0x800 },
            { 0x27B7, 0x1000 }, { 0x27C6, 0x2000 }, { 0x27CB, 0x4000 }, { 0x27CE, 0x8000 }, { 0x27D0, 0x10000 },
        };

        /// <summary>
        /// Start returns the server itself, so the field holds a listening server whose Port every
        /// connection in the test targets.
        /// </summary>
        readonly GameServer _server = new GameServer().Start();

        public void Dispose() => _server.Dispose();

        sealed class Connection : IDisposable
        {
            readonly TcpClient _tcp;
            readonly NetworkStream _stream;

            public Connection(int port)
            {
                // The five-second receive timeout makes a reply that never comes end the read,
                // instead of blocking the test forever.
                _tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
                _stream = _tcp.GetStream();
            }

            public void Send(ushort op, byte[] payload) => _stream.Write(Wire.Frame(op, payload));

            public (ushort Op, byte[] Data) Read()
            {
                // A false result from TryRead fails the test with "connection closed" rather than
                // returning an empty message.
                Assert.True(Wire.TryRead(_stream, out ushort op, out byte[] data), "connection closed");
                return (op, data);
            }

            /// <summary>Reads the challenge and answers with its MD5, then the given bytes, as the client does.</summary>
            public void Answer(ushort expected, ushort reply, byte[] tail)
            {
                var (op, data) = Read();
                Assert.Equal(expected, op);
                // The challenge is the first string of the payload. The answer is its 16-byte MD5
                // over UTF-8, followed by the caller's tail bytes.
                var challenge = Wire.Reader(data).ReadStr();
                Send(reply, MD5.HashData(Encoding.UTF8.GetBytes(challenge)).Concat(tail).ToArray());
            }

            public void Dispose() => _tcp.Dispose();
        }

        (string Host, ushort Port) Gateway()
        {
            using var gateway = new Connection(_server.Port);
            // The tail here is the eight bytes BitConverter gives for that long.
            gateway.Answer(0x0001, 0x0002, BitConverter.GetBytes((1L << 48) + (5L << 32) + 171));
            var (op, data) = gateway.Read();
            Assert.Equal(0x2712, op);
            var r = Wire.Reader(data);
            // The reply carries a host string and then a port; the handshake test checks these
            // point back at this same listener.
            return (r.ReadStr(), r.ReadUInt16());
        }

        /// <summary>The gateway, then the backend handshake and a ping: what arrives before the pong is the init set.</summary>
        (Connection Backend, List<(ushort Op, byte[] Data)> Init) Login()
        {
            var backend = new Connection(Gateway().Port);
            // The backend answer appends a fresh Guid's 16 bytes after the MD5 of its challenge.
            backend.Answer(0x2774, 0x2775, Guid.NewGuid().ToByteArray());
            backend.Send(0xEA60, Array.Empty<byte>());
            var init = new List<(ushort, byte[])>();
            // The ping is sent right after the handshake, and replies arrive in order on one
            // stream, so everything read before the pong belongs to the init set. If the pong
            // never arrives, the read fails.
            for (var m = backend.Read(); m.Op != 0xEA61; m = backend.Read())
                init.Add(m);
            return (backend, init);
        }

        static uint[] Deck(List<(ushort Op, byte[] Data)> init, byte id)
        {
            // Each of the three records is 1 id byte + 4 bytes + 30 four-byte cards = 125 bytes.
            // The id byte picks the deck, and null is returned if no record has the given id.
            var r = Wire.Reader(init.Single(m => m.Op == 0x278B).Data);
            for (int i = 0; i < 3; i++)
            {
                byte deck = r.ReadByte();
                r.ReadUInt32();
                var cards = Enumerable.Range(0, 30).Select(_ => r.ReadUInt32()).ToArray();
                if (deck == id)
                    return cards;
            }
            return null;
        }

        static byte[] DeckUpdate(byte deck, uint island, uint[] cards)
        {
            // Builds a 125-byte record in the same layout Deck reads.
            return new[] { deck }.Concat(BitConverter.GetBytes(island)).Concat(cards.SelectMany(BitConverter.GetBytes)).ToArray();
        }

        [Fact]
        public void GatewayHandshakeNamesItselfAsTheBackend()
        {
            var (host, port) = Gateway();

            Assert.Equal("127.0.0.1", host);
            Assert.Equal(_server.Port, port);
        }

        [Fact]
        public void BackendLoginSendsTheWholeInitSetInAnOrderTheClientAcceptsAndPongsAPing()
        {
            var (backend, init) = Login();
            using (backend)
            {
                var ops = init.Select(m => m.Op).ToList();
                // OR-ing the bit of each init op that arrived gives 0x1FFFF, all 17 bits, only if
                // every one of the 17 was sent.
                uint mask = ops.Where(InitBits.ContainsKey).Aggregate(0u, (all, op) => all | InitBits[op]);
                Assert.Equal(0x1FFFFu, mask);
                // PopupLoading counts arrivals: each of its 19 messages (the 17 and counters, daily tasks) once.
                foreach (var op in InitBits.Keys.Concat(new ushort[] { 0x27DA, 0x27DD }))
                    Assert.Single(ops, op);
                Assert.True(ops.IndexOf(0x278B) > ops.IndexOf(0x2789) && ops.IndexOf(0x278B) > ops.IndexOf(0x2788), "decks after cards and islands");
                Assert.True(ops.IndexOf(0x278C) > ops.IndexOf(0x2789), "character data after cards");
                Assert.True(ops.IndexOf(0x2776) > ops.IndexOf(0x278B), "user data after decks");
                Assert.True(ops.IndexOf(0x2796) > ops.IndexOf(0x27A1), "active expeditions after lines");
                Assert.Equal(3 * 125, init.Single(m => m.Op == 0x278B).Data.Length);

                backend.Send(0xEA60, Array.Empty<byte>());
                Assert.Equal(0xEA61, backend.Read().Op);
            }
        }

        [Fact]
        public void DeckUpdateIsConfirmedAndKeptForTheNextLogin()
        {
            var (backend, init) = Login();
            var cards = Deck(init, 0);
            // Deck 0 with its last card zeroed is saved as deck 1, so the later check fails unless
            // the server stored the new cards.
            cards[29] = 0;
            using (backend)
            {
                backend.Send(0x278D, DeckUpdate(1, 3, cards));
                var (op, data) = backend.Read();
                Assert.Equal(0x278E, op);
                // The confirmation payload is five zero bytes.
                Assert.Equal(new byte[5], data);
            }

            // A second login on the same server must report the saved cards under deck 1.
            var (again, next) = Login();
            using (again)
                Assert.Equal(cards, Deck(next, 1));
        }

        [Fact]
        public void DeckUpdateOverTheRarityLimitIsRefusedAndTheDeckKept()
        {
            var (backend, init) = Login();
            var before = Deck(init, 1);
            using (backend)
            {
                // Thirty copies of card 1; the refusal reply starts with byte 20 followed by the
                // value 1, and its op is not checked.
                backend.Send(0x278D, DeckUpdate(1, 3, Enumerable.Repeat(1u, 30).ToArray()));
                var r = Wire.Reader(backend.Read().Data);
                Assert.Equal(20, r.ReadByte());
                Assert.Equal(1u, r.ReadUInt32());
            }

            var (again, next) = Login();
            using (again)
                Assert.Equal(before, Deck(next, 1));
        }
    }
}
