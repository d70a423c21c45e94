/*
 * Holds a leaderboard limit, which callers set directly, and a list of player ratings that starts
 * empty.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Rating;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCurrentLeaderBoard : Message
    {
        public ushort LeaderBoardLimit;
        public List<PlayerRating> LeaderBoard;

        public MessageBackendCurrentLeaderBoard(Header header)
            : base(header)
        {
            LeaderBoard = new List<PlayerRating>();
        }

        public void AddRatingData(PlayerRating ratingData)
        {
            // Skips a rating the list already contains, judged by PlayerRating's equality, so a
            // repeated entry leaves the list unchanged.
            if (!LeaderBoard.Contains(ratingData))
            {
                LeaderBoard.Add(ratingData);
            }
        }
    }
}
