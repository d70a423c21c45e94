/*
 * Carries a time value and a list of loyalty rewards.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.RewardingSystem;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendAvailableLoyaltyTriesData : Message
    {
        public uint TimeLeft;
        public List<LoyaltyReward> Rewards;

        public MessageBackendAvailableLoyaltyTriesData(Header header, uint timeLeft) : base(header)
        {
            TimeLeft = timeLeft;
            // The capacity of nine is a starting size, not a limit.
            Rewards = new List<LoyaltyReward>(9);
        }

        public void AddLoyaltyReward(uint revenueId, Reward reward, bool isAvailable)
        {
            // Each call wraps its three arguments in a new LoyaltyReward and appends it, so
            // repeated rewards are kept.
            Rewards.Add(new LoyaltyReward(revenueId, reward, isAvailable));
        }
    }
}
