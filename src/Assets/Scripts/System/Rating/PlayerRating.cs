
/*
 * Plain data for one rating entry: id, name, region, and rating and rank with their deltas.
 */
namespace Assets.Scripts.System.Rating
{
    public class PlayerRating 
	{
        public ulong Id;
		public string Name; 
        public ulong Rating;
        public long RatingDelta;
        public uint Region;
		public ushort Rank;
		public int RankDelta;
	}
}
