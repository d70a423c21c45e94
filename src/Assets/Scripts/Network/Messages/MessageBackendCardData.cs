/*
 * Holds card data, either taking the caller's list or starting with an empty one.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCardData : Message
    {
        public List<CardData> CardsData { get; private set; }

        public MessageBackendCardData(Header header, List<CardData> cardsData)
            : base(header)
        {
            // The caller's list is kept by reference, so later AddCardData calls also change that
            // list, and a null list makes AddCardData throw.
            CardsData = cardsData;
        }

        public MessageBackendCardData(Header header)
            : base(header)
        {
            CardsData = new List<CardData>();
        }

        public void AddCardData(CardData cardData)
        {
            CardsData.Add(cardData);
        }
    }
}
