using System.Collections.Generic;
using Assets.Scripts.Shared;

namespace Assets.Scripts.BattleSystem
{
    /// <summary>
    /// Trainer won't have such data as Wizard's waves don't exist for him. So while creating WavesScenarioData feed it with data.
    /// </summary>
    public class WavesScenarioData
    {
        public WavesScenarioData(ushort tickStart, ushort tickPeriod, ushort resourcesInitialValue,
                ushort resourcesPeriod, ushort resourcesValue, ushort resourcesMaxValue)
        {
            TickStart = tickStart;
            TickPeriod = tickPeriod;
            ResourcesInitialValue = resourcesInitialValue;
            ResourcesIncreasePeriod = resourcesPeriod;
            ResourcesIncreaseValue = resourcesValue;
            ResourcesMaxValue = resourcesMaxValue;
            WaveUnitsData = new List<WaveUnitsData>();
        }

        /// <summary>
        /// Duration of initial battle phase
        /// </summary>
        public ushort TickStart { get; private set; }

        /// <summary>
        /// Duration of every wave. Duration of battle is calculated as TickStart + TickPeriod * WaveUnitsData.Count
        /// </summary>
        public ushort TickPeriod { get; private set; }

        /// <summary>
        /// Starting resources to spawn units
        /// </summary>
        public ushort ResourcesInitialValue { get; private set; }
        /// <summary>
        /// How often increase resources amount
        /// </summary>
        public ushort ResourcesIncreasePeriod { get; private set; }
        /// <summary>
        /// How much to add to resources after every ResourcesIncreasePeriod
        /// </summary>
        public ushort ResourcesIncreaseValue { get; private set; }
        /// <summary>
        /// Resources can't be more than this limit
        /// </summary>
        public ushort ResourcesMaxValue { get; private set; }

        /// <summary>
        /// Waves keep the order in which they are added; each entry is one wave.
        /// </summary>
        public List<WaveUnitsData> WaveUnitsData { get; private set; }

        public void AddWaveUnitData(CardIdEnum cardId, byte count)
        {
            WaveUnitsData.Add(new WaveUnitsData(cardId, count));
        }
    }

    public class WaveUnitsData
    {
        public WaveUnitsData(CardIdEnum cardId, byte count)
        {
            CardId = cardId;
            Count = count;
        }

        /// <summary>
        /// Which unit to spawn during wave
        /// </summary>
        public CardIdEnum CardId { get; private set; }
        /// <summary>
        /// How many units of CardId to spawn in the wave, from 0 to 255.
        /// </summary>
        public byte Count { get; private set; }
    }
}
