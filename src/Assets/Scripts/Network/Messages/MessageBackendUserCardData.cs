/*
 * Holds user card entries, either taking the caller's list or starting with an empty one.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUserCardData : Message
    {
        public List<UserCard> UserCardsData { get; private set; }

        public MessageBackendUserCardData(Header header, List<UserCard> userCardsData)
            : base(header)
        {
            // The list is kept by reference, so AddCardData also changes the caller's list, and a
            // null list makes it throw.
            UserCardsData = userCardsData;
        }

        public MessageBackendUserCardData(Header header)
            : base(header)
        {
            UserCardsData = new List<UserCard>();
        }

        public void AddCardData(UserCard userCardsData)
        {
            UserCardsData.Add(userCardsData);
        }
    }
}
