/*
 * Wraps one backend loyalty reward with its id and its availability, prepared and finalized flags.
 * Its type is worked out once, at construction, from the reward's contents.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.System.RewardingSystem;

namespace Assets.Scripts.System.Loyalty
{
    public class LoyaltyReward
    {
        public readonly uint Id;
        public readonly Reward Reward;

        public RewardType Type { get; private set; }
        public bool IsAvailable { get; private set; }
        public bool IsFinalized { get; private set; }
        /// <summary>
        /// Set by LoyaltyManager when pending picks are restored from a prepared action.
        /// </summary>
        public bool IsPrepared { get; set; }
        public uint CardsForAdd
        {
            // Only the first entry of CardsQuantityData counts. Non-card rewards give 0.
            get { return Type == RewardType.Card ? Reward.CardsQuantityData.Values[0] : 0; }
        }

        public int ResourcesCount
        {
            get
            {
                // Returns the delta for the resource the type points to; card rewards and untyped
                // rewards give 0.
                switch (Type)
                {
                    case RewardType.Coins:
                        return Reward.ResourcesDelta.Coins;
                    case RewardType.Oil:
                        return Reward.ResourcesDelta.Oil;
                    case RewardType.Premium:
                        return Reward.ResourcesDelta.Premium;
                }
                return 0;
            }
        }

        public LoyaltyReward(uint id, Reward reward, bool isAvailable)
        {
            Id = id;
            Reward = reward;
            IsAvailable = isAvailable;

            SetType();
        }
        
        public void Disable()
        {
            IsAvailable = false;
        }

        public void Enable()
        {
            IsAvailable = true;
        }
        
        public void FinalizePick()
        {
            IsFinalized = true;
        }

        /// <summary>
        /// The checks run in priority order card, coins, oil, premium. For example, a reward with
        /// 10 coins and 5 premium becomes Coins. If nothing is positive, Type keeps its default
        /// value.
        /// </summary>
        private void SetType()
        {
            if (Reward.CardsQuantityData.Count > 0)
            {
                Type = RewardType.Card;
                return;
            }

            if (Reward.ResourcesDelta.Coins > 0)
            {
                Type = RewardType.Coins;
                return;
            }

            if (Reward.ResourcesDelta.Oil > 0)
            {
                Type = RewardType.Oil;
                return;
            }

            if (Reward.ResourcesDelta.Premium > 0)
            {
                Type = RewardType.Premium;
            }
        }
    }
}
