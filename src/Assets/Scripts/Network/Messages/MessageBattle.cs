/*
 * Defines the battle-phase messages, most of them simple carriers whose values the constructor
 * sets.
 */
using System.Collections.Generic;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Network.Messages
{
    /// <summary>
    /// Carries only a header, so its type alone carries its meaning.
    /// </summary>
    public class MessageBattleBothPlayersReadyForFight : Message
    {
        public MessageBattleBothPlayersReadyForFight(Header header)
            : base(header)
        {
        }
    }
    /// <summary>
    /// Carries the result of a finished combat: the winner, the coins and oil, and a rank change,
    /// all readonly.
    /// </summary>
    public class MessageBattleCombatEnded : Message
    {
        public readonly LogicPlayerType WinnerAccessory;
        public readonly ushort Coins;
        public readonly byte Oil;
        /// <summary>
        /// Rank is a signed byte, so it can be negative, within -128 to 127.
        /// </summary>
        public readonly sbyte Rank;

        public MessageBattleCombatEnded(Header header, LogicPlayerType winnerAccessory, ushort coins, byte oil,
            sbyte rank)
            : base(header)
        {
            WinnerAccessory = winnerAccessory;
            Coins = coins;
            Oil = oil;
            Rank = rank;
        }
    }

    /// <summary>
    /// Carries only a header, so its type alone carries its meaning.
    /// </summary>
    public class MessageBattleCombatNotFound : Message
    {
        public MessageBattleCombatNotFound(Header header)
            : base(header)
        {
        }
    }
    /// <summary>
    /// Carries the BattleManagerPrepareData, held in a readonly field.
    /// </summary>
    public class MessageBattleCombatPrepare : Message
    {
        public readonly BattleManagerPrepareData PrepareData;

        public MessageBattleCombatPrepare(Header header, BattleManagerPrepareData prepareData)
            : base(header)
        {
            PrepareData = prepareData;
        }
    }
    /// <summary>
    /// Carries the BattleManagerRestoreData, held in a readonly field.
    /// </summary>
    public class MessageBattleCombatRestore : Message
    {
        public readonly BattleManagerRestoreData RestoreData;

        public MessageBattleCombatRestore(Header header, BattleManagerRestoreData restoreData)
            : base(header)
        {
            RestoreData = restoreData;
        }
    }

    /// <summary>
    /// Holds a map of int card pairs, filled through AddTransposition and empty until then.
    /// </summary>
    public class MessageBattleCombatStart : Message
    {
        public Dictionary<int, int> Transpositions;

        public MessageBattleCombatStart(Header header)
            : base(header)
        {
            Transpositions = new Dictionary<int, int>();
        }

        public void AddTransposition(int card1, int card2)
        {
            // Dictionary.Add throws when card1 is already a key, so each source card maps to one
            // target.
            Transpositions.Add(card1, card2);
        }
    }

    /// <summary>
    /// Describes one card drop: which player dropped it, which card at what level, the spawn tick,
    /// the grid cell, a drop id and the cost.
    /// </summary>
    public class MessageBattleDropCardEvent : Message
    {
        public LogicPlayerType PlayerType;

        public CardIdEnum CardId;
        public byte CardLevel;

        /// <summary>
        /// SpawnTick is a ushort, so it holds values from 0 to 65535.
        /// </summary>
        public ushort SpawnTick;
        public int CellX;
        public int CellY;
        public byte DropId;

        public ushort Cost;

        public MessageBattleDropCardEvent(Header header, LogicPlayerType playerType, CardIdEnum cardId, byte cardLevel, ushort spawnTick, int cellX, int cellY, byte dropId, ushort cost)
            : base(header)
        {
            PlayerType = playerType;
            CardId = cardId;
            CardLevel = cardLevel;
            SpawnTick = spawnTick;
            CellX = cellX;
            CellY = cellY;
            DropId = dropId;
            Cost = cost;
        }
    }

    /// <summary>
    /// Carries a battle handshake string that is set only through the constructor.
    /// </summary>
    public class MessageBattleHandshake : Message
    {
        public MessageBattleHandshake(Header header, string message)
            : base(header)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Carries only a header, so its type alone carries its meaning.
    /// </summary>
    public class MessageBattleOpponentDisconnected : Message
    {
        public MessageBattleOpponentDisconnected(Header header)
            : base(header)
        {
        }
    }

    /// <summary>
    /// Carries only a header, so its type alone carries its meaning.
    /// </summary>
    public class MessageBattleOpponentReconnected : Message
    {
        public MessageBattleOpponentReconnected(Header header)
            : base(header)
        {
        }
    }

    /// <summary>
    /// Carries a single readonly byte smile id.
    /// </summary>
    public class MessageBattleShowSmile : Message
    {
        public readonly byte SmileId;
        public MessageBattleShowSmile(Header header, byte smileId)
            : base(header)
        {
            SmileId = smileId;
        }
    }
}
