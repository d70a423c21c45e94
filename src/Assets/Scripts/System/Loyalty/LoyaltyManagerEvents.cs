/*
 * Wraps three ZergRush event streams that LoyaltyManager uses to report a confirmed pick, a failed
 * pick with the backend's reason byte, and the end of finalization.
 */
using ZergRush;

namespace Assets.Scripts.System.Loyalty
{
    public class LoyaltyManagerEvents
    {
        public EventStream<LoyaltyReward> loyaltyPicked = new EventStream<LoyaltyReward>();
        public EventStream<byte> pickFailed = new EventStream<byte>();
        /// <summary>
        /// Sent after both a committed and a reverted finalization.
        /// </summary>
        public EventStream rewardFinalized = new EventStream();

        public void DispatchEventLoyaltyPicked(LoyaltyReward reward)
        {
            loyaltyPicked.Send(reward);
        }

        public void DispatchEventLoyaltyPickFailed(byte result)
        {
            pickFailed.Send(result);
        }

        public void DispatchEventLoyaltyPickingFinalized()
        {
            rewardFinalized.Send();
        }
    }
}
