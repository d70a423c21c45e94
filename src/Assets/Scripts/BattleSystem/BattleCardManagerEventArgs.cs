/*
 * Carries a Changed event from BattleCardManager: the event type, the count of cards left and the
 * card now on top.
 */
using System;
using Assets.Scripts.Cards;

namespace Assets.Scripts.BattleSystem
{
    public class BattleCardManagerEventArgs : EventArgs
    {
        public BattleCardManagerEventTypeEnum EventType { get; private set; }
        public int CardsLeft { get; private set; }
        public CardData CardData { get; private set; }

        /// <summary>
        /// Fields that are not passed keep their defaults, 0 for CardsLeft and null for CardData.
        /// </summary>
        public BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum eventType)
        {
            EventType = eventType;
        }

        public BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum eventType, int cardsLeft)
        {
            EventType = eventType;
            CardsLeft = cardsLeft;
        }

        public BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum eventType, int cardsLeft, CardData topCard)
        {
            EventType = eventType;
            CardsLeft = cardsLeft;
            CardData = topCard;
        }
    }
}
