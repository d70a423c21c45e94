using System;
using System.Collections.Generic;
using Assets.Scripts.BattleSystem.Map;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Factory;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Assets.Scripts.UI.Screens.Battle.Emotions;
using Mathfp;
using UnityEngine;

namespace Assets.Scripts.BattleSystem
{
    /// <summary>
    /// исходный набор данных для менеджера битвы
    /// </summary>
    [Serializable]
    public class BattleManagerInitData
    {
        /// <summary>
        /// текущий тип битвы
        /// </summary>
        public BattleModeTypeEnum BattleModeType;
        /// <summary>
        /// сгенерированный guid-а для определения когда возможно начинать битву
        /// </summary>
        public Guid CombatId;
        /// <summary>
        /// логическое имя противника
        /// </summary>
        public string EnemyName;
        /// <summary>
        /// текущий остров для отображения
        /// </summary>
        public IslandIdEnum EnemyIslandId;
        /// <summary>
        /// Cards available in this battle, set up before BattleManagerPrepareData arrives.
        /// </summary>
        public CardIdEnum[] ActiveCards;
    }

    /// <summary>
    /// данные, подготавливающие данные игрока и противника
    /// </summary>
    [Serializable]
    public class BattleManagerPrepareData
    {
        /// <summary>
        /// Not assigned by the constructor, so it stays 0 unless set separately.
        /// </summary>
        public int TimeToStart;
        /// <summary>
        /// тип игрока
        /// </summary>
        public LogicPlayerType Player;
        /// <summary>
        /// сид генератора случайных чисел, использующихся при создании колоды различными клиентами
        /// </summary>
        public uint DeckShuffleSeed;
        /// <summary>
        /// сценарии развития волн для текущего игрока
        /// </summary>
        public WavesScenarioData PlayerScenarioData;
        /// <summary>
        /// сценарии развития вожн для противника
        /// </summary>
        public WavesScenarioData EnemyScenarioData;
        /// <summary>
        /// ранг противника
        /// </summary>
        public ushort EnemyRank;
        /// <summary>
        /// лига противника
        /// </summary>
        public byte EnemyLeague;

        /// <summary>
        /// Copies each argument into its field; TimeToStart is left at its default.
        /// </summary>
        public BattleManagerPrepareData(LogicPlayerType player, uint deckShuffleSeed, WavesScenarioData playerScenarioData, WavesScenarioData enemyScenarioData, ushort enemyRank, byte enemyLeague)
        {
            Player = player;
            DeckShuffleSeed = deckShuffleSeed;
            PlayerScenarioData = playerScenarioData;
            EnemyScenarioData = enemyScenarioData;
            EnemyRank = enemyRank;
            EnemyLeague = enemyLeague;
        }
    }

    /// <summary>
    /// Links a spawn point to the player and wave scenario that use it; the empty constructor lets
    /// the fields be filled in later.
    /// </summary>
    internal class WaveSpawnData
    {
        public FixedPointVector2 SpawnCoordinates;

        public LogicPlayerType PlayerType;

        public WavesScenarioData ScenarioData;

        public WaveSpawnData()
        {
        }

        public WaveSpawnData(FixedPointVector2 spawnCoordinates, LogicPlayerType playerType, WavesScenarioData scenarioData)
        {
            SpawnCoordinates = spawnCoordinates;
            PlayerType = playerType;
            ScenarioData = scenarioData;
        }
    }


    /// <summary>
    /// данные о реплеях карт в онлайн битве
    /// </summary>
    public struct RestoreDropData
    {
        /// <summary>
        /// Несколько иной по заначению player type - только Ai или Human. В случае Ai - бросок симулируется ии-ником со всеми вытекающими последствиями
        /// </summary>
        public LogicPlayerType PlayerType;
        /// <summary>
        /// Card and level to recreate, plus the tick at which the drop is replayed.
        /// </summary>
        public CardIdEnum CardId;
        public ushort CardLevel;
        public ushort Tick;
        /// <summary>
        /// Drop cell coordinates as bytes, so each axis is limited to 0..255; the 18x32 map used by
        /// BattleMapHandler fits well inside that.
        /// </summary>
        public byte X;
        public byte Y;

        public RestoreDropData(LogicPlayerType playerType, CardIdEnum cardId, ushort cardLevel, ushort tick, byte x, byte y)
        {
            PlayerType = playerType;
            CardId = cardId;
            CardLevel = cardLevel;
            Tick = tick;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Drops and Tick are readonly after construction, while Transpositions can still be replaced.
    /// </summary>
    public sealed class BattleManagerRestoreData
    {
        /// <summary>
        /// Массив транспозиций - когда игрок одновременно бросает две карты, то бросок, пришедший второй раньше, применяется раньше.
        /// Массив содержит изменение порядка карт в применении. Т.е. например {4 -> 5} означает, что бросок номер 4 надо сэмулировать раньше чем бросок 5.
        /// map.first - тик, second - инкремент.
        /// </summary>
        public Dictionary<int, int> Transpositions;
        /// <summary>
        /// Drops, in the order they are replayed unless Transpositions reorders them.
        /// </summary>
        public readonly RestoreDropData[] Drops;
        /// <summary>
        /// Tick reached by the recorded battle, kept as a ushort, so at most 65535.
        /// </summary>
        public readonly ushort Tick;

        public BattleManagerRestoreData(Dictionary<int, int> transpositions, ushort tick, RestoreDropData[] drops)
        {
            Transpositions = transpositions;
            Tick = tick;
            Drops = drops;
        }
    }
}
