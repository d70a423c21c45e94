/*
 * Holds the card counts that RewardCardExchange splits between level-ups and resource exchange.
 */
namespace Assets.Scripts.UI_new.RewardingSystem
{
    public class CardExchangeData
    {
        public uint AddedCards;
        public uint CardsForAdd;
        public uint CardsForAdd_ui;
        public uint CardsForExchange;
    }
}
