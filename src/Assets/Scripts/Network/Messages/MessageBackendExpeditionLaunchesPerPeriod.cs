/*
 * Holds an unsigned time value and a dictionary from line id to launch count, which
 * AddFactoryLaunchesData fills.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendExpeditionLaunchesPerPeriod : Message
    {
        public uint TimeLeft; 
        public Dictionary<uint, uint> ExpeditionLaunchesPerPeriod;

        public MessageBackendExpeditionLaunchesPerPeriod(Header header)
            : base(header)
        {
            ExpeditionLaunchesPerPeriod = new Dictionary<uint, uint>();
        }

        public void AddFactoryLaunchesData(uint lineId, uint count)
        {
            // Add throws ArgumentException when the same lineId comes twice, so each line can
            // appear once.
            ExpeditionLaunchesPerPeriod.Add(lineId, count);
        }
    }
}
