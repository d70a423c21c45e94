
/*
 * Player rating entry that also carries a clan name.
 */
namespace Assets.Scripts.System.Rating
{
	public class ClanRating : PlayerRating
	{
		public string ClanName;
	}
}
