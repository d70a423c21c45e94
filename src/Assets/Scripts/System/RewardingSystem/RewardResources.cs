/*
 * Resource amounts granted by a reward: oil, coins and premium.
 */
namespace Assets.Scripts.System.RewardingSystem
{
	public class RewardResources
	{
		public int Oil;
		public int Coins;
		public int Premium;
	}
}
