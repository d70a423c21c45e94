/*
 * Settings for one expedition line in a league: cost, timing, count limits and reward ranges.
 */
namespace Assets.Scripts.System.Data
{
    public class ExpeditionLineData
    {
        public uint LineId;
        public ushort League;
        public ushort Cost;
        public uint Duration;
        public ushort Priority;
        public int MaxCountPerPeriod;
        public uint MaxSimultaneousMultiplier;
        
        public ushort CardsMin;
        public ushort CardsMax;
        public ushort CoinsMin;
        public ushort CoinsMax;
        public ushort PremiumMin;
        public ushort PremiumMax;
        public float[] CardsProbability = new float[4];

        /// <summary>
        /// Only a MaxCountPerPeriod of -1 makes this false, so 0 still counts as a
        /// multi-expedition.
        /// </summary>
        public bool MultiExpedition => MaxCountPerPeriod != -1;
    }
}
