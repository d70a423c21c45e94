/*
 * Record pairing a card id with an exchange action and a quantity; the readonly fields are set
 * once in the constructor, and the quantity defaults to 0.
 */
using System;
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Cards
{
    internal class CardExchangeData
    {
        public readonly CardIdEnum CardId;
        public readonly ExchangeAction Action;
        public readonly ushort Quantity;
    
        public CardExchangeData(CardIdEnum cardId, ExchangeAction action, ushort quantity = 0)
        {
            CardId = cardId;
            Action = action;
            Quantity = quantity;
        }
    }
}
