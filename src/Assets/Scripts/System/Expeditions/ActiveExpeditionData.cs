/*
 * State of one running expedition with its reward list, plus helpers that total the coins and
 * cards across that list.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using Mathfp;

namespace Assets.Scripts.System.Expeditions
{
    public struct ActiveExpeditionData
    {
        public ushort InternalId;
        public uint LineId;
        public long ReceivedTimeStamp;
        public uint FinishesIn;
        public int Multiplier;
        public List<ExpeditionReward> Rewards;
        public FixedPoint PremiumCost;
        public ushort League;
        public bool Launched;
        public bool Finished;

        public ushort GetTotalCoins()
        {
            return GetTotalCountOfReward(ExpeditionRewardTypeEnum.Coins);
        }

        public ushort GetTotalCards()
        {
            return GetTotalCountOfReward(ExpeditionRewardTypeEnum.Card);
        }

        /// <summary>
        /// Adds the Count of every reward of the given type into a ushort, so totals above 65535 do
        /// not fit. A default struct has null Rewards and throws NullReferenceException when this
        /// method is called.
        /// </summary>
        private ushort GetTotalCountOfReward(ExpeditionRewardTypeEnum rewardType)
        {
            ushort result = 0;
            for (int i = 0; i < Rewards.Count; i++)
            {
                if (Rewards[i].RewardType == rewardType)
                {
                    result += Rewards[i].Count;
                }
            }
            return result;
        }
    }
}
