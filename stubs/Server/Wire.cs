// Stand-in for the game's servers (gateway, backend, battle): frames, payload writing and the opcodes the client uses.
using System;
using System.IO;
using System.Text;

namespace StandInServer
{
    /// <summary>An 8-byte header (u32 magic, u16 opcode, u16 payload length; little-endian), then the payload.</summary>
    public static class Wire
    {
        public const uint Magic = 0xDEADC0DE;

        public static byte[] Frame(ushort opcode, byte[] payload)
        {
            var frame = new byte[8 + payload.Length];
            BitConverter.TryWriteBytes(frame.AsSpan(0), Magic);
            BitConverter.TryWriteBytes(frame.AsSpan(4), opcode);
            BitConverter.TryWriteBytes(frame.AsSpan(6), (ushort)payload.Length);
            payload.CopyTo(frame, 8);
            return frame;
        }

        /// <summary>Reads one frame; false when the peer has closed. A wrong magic throws.</summary>
        public static bool TryRead(Stream stream, out ushort opcode, out byte[] payload)
        {
            opcode = 0;
            payload = null;
            var header = new byte[8];
            if (!ReadExactly(stream, header))
                return false;
            if (BitConverter.ToUInt32(header, 0) != Magic)
                throw new InvalidDataException("wrong magic " + BitConverter.ToUInt32(header, 0).ToString("X8"));
            opcode = BitConverter.ToUInt16(header, 4);
            payload = new byte[BitConverter.ToUInt16(header, 6)];
            return ReadExactly(stream, payload);
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>A string as the client's DataParser reads it: u16 byte length, then UTF-8.</summary>
        public static string ReadStr(this BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
        }

        public static BinaryReader Reader(byte[] payload)
        {
            return new BinaryReader(new MemoryStream(payload));
        }
    }

    /// <summary>Writes a payload in the client's layout: little-endian numbers, strings as u16 length + UTF-8.</summary>
    public sealed class Payload
    {
        readonly MemoryStream _stream = new MemoryStream();
        readonly BinaryWriter _w;

        public Payload() { _w = new BinaryWriter(_stream); }

        public Payload U8(int v) { _w.Write((byte)v); return this; }
        public Payload I8(int v) { _w.Write((sbyte)v); return this; }
        public Payload U16(int v) { _w.Write((ushort)v); return this; }
        public Payload U32(uint v) { _w.Write(v); return this; }
        public Payload I32(int v) { _w.Write(v); return this; }
        public Payload U64(ulong v) { _w.Write(v); return this; }
        public Payload I64(long v) { _w.Write(v); return this; }
        public Payload F32(float v) { _w.Write(v); return this; }
        public Payload Guid(Guid v) { _w.Write(v.ToByteArray()); return this; }

        public Payload Str(string v)
        {
            var bytes = Encoding.UTF8.GetBytes(v ?? "");
            _w.Write((ushort)bytes.Length);
            _w.Write(bytes);
            return this;
        }

        public byte[] ToArray() { _w.Flush(); return _stream.ToArray(); }
    }

    /// <summary>The opcodes of src/Assets/Scripts/Shared/OpcodeTypeEnum.cs, and the values given to the names it lacks.</summary>
    public static class Op
    {
        public const ushort
            GatewayHandshake = 0x0001, GatewayHandshakeReply = 0x0002, BackendAddress = 0x2712,
            BackendHandshake = 0x2774, BackendHandshakeReply = 0x2775,
            UserData = 0x2776, CombatStart = 0x2777, CombatCancel = 0x2778, CombatSearching = 0x2779, CombatFound = 0x277A,
            IslandData = 0x2788, CardData = 0x2789, UserCardData = 0x278A, DeckData = 0x278B, CharacterData = 0x278C,
            UpdateDeck = 0x278D, DeckUpdated = 0x278E, SetActiveDeck = 0x278F, UpdateUserName = 0x2792, TestCombatStart = 0x2793,
            UpgradeCard = 0x2794, CardUpgraded = 0x2795, ActiveExpeditions = 0x2796, PickExpeditionReward = 0x2797,
            ExpeditionRewardPicked = 0x2798, CardUpgradeData = 0x2799, LaunchExpedition = 0x279A, ExpeditionLaunched = 0x279B,
            ExpeditionLaunchFailed = 0x279C, LoyaltyTries = 0x279D, PickLoyaltyItem = 0x279E, PickLoyaltyItemFailed = 0x279F,
            PickLoyaltyItemSucceeded = 0x27A0, ExpeditionLines = 0x27A1, PurchaseStart = 0x27A2, PurchaseDone = 0x27A3, PurchaseValidated = 0x27A4, ActiveDeckSet = 0x27A8,
            RarityLimits = 0x27A9, UserNameUpdated = 0x27AA, GetLeaderBoard = 0x27B5, LeaderBoard = 0x27B6,
            ExternalProducts = 0x27B7, PurchaseStarted = 0x27B9, InternalProducts = 0x27BA, FetchInternalProduct = 0x27BB,
            InternalProductFetched = 0x27BC, GetUserProfile = 0x27C3, UserProfile = 0x27C4, UserIslands = 0x27C5,
            ProductsPresentation = 0x27C6, PushToken = 0x27C7, PushTokenUpdated = 0x27C8, FinalizePreparedAction = 0x27C9,
            PreparedActionFinalized = 0x27CA, PreparedAction = 0x27CB, AddPickLoyaltyItem = 0x27CC, GetLoyaltyItems = 0x27CD,
            LoyaltyTryCost = 0x27CE, NegativeReview = 0x27CF, LaunchesPerPeriod = 0x27D0,
            FinishExpedition = 0x27D7, ExpeditionFinished = 0x27D8,
            Counters = 0x27DA, CountersUpdate = 0x27DB, DailyTasks = 0x27DD, SwapTask = 0x27DE, TaskSwapFailed = 0x27DF,
            TaskSwapped = 0x27E0, CompleteTask = 0x27E1, TaskCompletionFailed = 0x27E2, TaskCompleted = 0x27E3, RefreshTasks = 0x27E5,
            BattleHandshake = 0x4E1F, BattleHandshakeReply = 0x4E20, CombatPrepare = 0x4E21, CombatReady = 0x4E23,
            BattleStart = 0x4E24, DropCard = 0x4E25, CardDropped = 0x4E26, EndCombat = 0x4E27, ShowSmile = 0x4E2B,
            SmileShown = 0x4E2C, ExchangeCards = 0x4E30, BothReady = 0x4E31,
            Maintenance = 0x2713, VersionUpdateRequired = 0x2714, Disconnect = 0x27D6, UserNotActive = 0x27D9,
            Ping = 0xEA60, Pong = 0xEA61;
    }
}
