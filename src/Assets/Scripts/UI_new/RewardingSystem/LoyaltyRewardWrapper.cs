/*
 * Wraps a LoyaltyReward for the UI. Most properties and actions pass straight through to it, while
 * pick state and card exchange or upgrade details are kept only on the wrapper.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.RewardingSystem;

namespace Assets.Scripts.UI_new.RewardingSystem {
    public class LoyaltyRewardWrapper {
        public LoyaltyReward LoyaltyReward;
        
        public uint Id => LoyaltyReward.Id;
        public Reward Reward => LoyaltyReward.Reward;
        public RewardType Type => LoyaltyReward.Type;
        public bool IsAvailable => LoyaltyReward.IsAvailable;
        /// <summary>
        /// Local to the wrapper: Pick sets it and nothing here clears it, and it does not change
        /// the wrapped reward.
        /// </summary>
        public bool IsPicked { get; private set; }
        public bool IsFinalized => LoyaltyReward.IsFinalized;
        public bool IsPrepared {
            get => LoyaltyReward.IsPrepared;
            set => LoyaltyReward.IsPrepared = value;
        }
        public int ResourcesCount => LoyaltyReward.ResourcesCount;
        
        public CardExchangeData CardExchangeData;
        public bool FullyUpgraded;
        public uint UpgradeLevel;
        
        public LoyaltyRewardWrapper(LoyaltyReward loyaltyReward) {
            LoyaltyReward = loyaltyReward;
            // Every wrapper starts with its own empty exchange data, which the card controller
            // hands to its exchange component during Init.
            CardExchangeData = new CardExchangeData();
        }

        public void Disable() {
            LoyaltyReward.Disable();
        }

        public void Pick() {
            IsPicked = true;
        }

        public void FinalizePick() {
            LoyaltyReward.FinalizePick();
        }
    }
}
