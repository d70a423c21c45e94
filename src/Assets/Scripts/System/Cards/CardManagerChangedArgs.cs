/*
 * Carries the outcome of a card manager operation to event listeners. The constructor is private,
 * so every instance comes from one of the static factories. Each factory sets EventType plus only
 * the fields that event uses, and the rest stay at their defaults of 0 or null. A listener should
 * read EventType first to learn which of Card1, Card2, ProblemCard and DeckIndex hold data. Events
 * that take no deck index still carry a DeckIndex of 0, the same value as the first deck.
 */
using System;
using Assets.Scripts.Cards;

namespace Assets.Scripts.System.Cards
{
    /// <summary>
    /// Аргументы события о том, что поменялись карты в текущей колоде.
    /// </summary>
    public class CardManagerChangedArgs : EventArgs
    {
        public CardManagerEventTypeEnum EventType; // тип события
        public byte Result;                        // 0 - успешно; остальные - ошибки
        public CardData Card1;                     // первая карта
        public CardData Card2;                     // вторая карта
        public CardData ProblemCard;               // карта, вызвавшая проблему
        public byte DeckIndex;                     // индекс колоды (по списку колод)

        private CardManagerChangedArgs() {}

        /// <summary>
        /// Result and DeckIndex come from the caller, and ProblemCard stays null unless a card is
        /// passed.
        /// </summary>
        public static CardManagerChangedArgs CreateArgsDeckUpdated(byte result, byte deckIndex, CardData problemCard = null)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CurrentDeckUpdated;
            eventArgs.Result = result;
            eventArgs.DeckIndex = deckIndex;
            eventArgs.ProblemCard = problemCard;
            return eventArgs;
        }
        
        /// <summary>
        /// DeckIndex is left at 0 for this event, and no card is set except an optional
        /// ProblemCard.
        /// </summary>
        public static CardManagerChangedArgs CreateArgsDeckCleared(byte result, CardData problemCard = null)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CurrentDeckCleared;
            eventArgs.Result = result;
            eventArgs.ProblemCard = problemCard;
            return eventArgs;
        }

        /// <summary>
        /// The add, insert and remove factories below differ only in EventType, and each stores the
        /// affected card in Card1.
        /// </summary>
        public static CardManagerChangedArgs CreateArgsCardAddedInCurrentDeck(byte result, CardData card1, CardData problemCard = null)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CardAddedInCurrentDeck;
            eventArgs.Result = result;
            eventArgs.Card1 = card1;
            eventArgs.ProblemCard = problemCard;
            return eventArgs;
        }

        public static CardManagerChangedArgs CreateArgsCardInsertedInCurrentDeck(byte result, CardData card1, CardData problemCard = null)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CardInsertedInCurrentDeck;
            eventArgs.Result = result;
            eventArgs.Card1 = card1;
            eventArgs.ProblemCard = problemCard;
            return eventArgs;
        }

        public static CardManagerChangedArgs CreateArgsCardRemovedFromCurrentDeck(byte result, CardData card1, CardData problemCard = null)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CardRemovedFromCurrentDeck;
            eventArgs.Result = result;
            eventArgs.Card1 = card1;
            eventArgs.ProblemCard = problemCard;
            return eventArgs;
        }

        /// <summary>
        /// This is the only factory that fills Card2. Card1 and Card2 keep the order the caller
        /// passes.
        /// </summary>
        public static CardManagerChangedArgs CreateArgsCardsSwappedInCurrentDeck(byte result, CardData card1, CardData card2, CardData problemCard = null)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CardsSwappedInCurrentDeck;
            eventArgs.Result = result;
            eventArgs.Card1 = card1;
            eventArgs.Card2 = card2;
            eventArgs.ProblemCard = problemCard;
            return eventArgs;
        }

        /// <summary>
        /// This event cannot carry a problem card, so ProblemCard is always null for it.
        /// </summary>
        public static CardManagerChangedArgs CreateArgsDeckChanged(byte result, byte deckIndex)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CurrentDeckChanged;
            eventArgs.Result = result;
            eventArgs.DeckIndex = deckIndex;
            return eventArgs;
        }
        
        /// <summary>
        /// The upgraded card goes into ProblemCard, not Card1, and Result stays 0. Listeners of
        /// CardUpgraded must therefore read ProblemCard to get the card.
        /// </summary>
        public static CardManagerChangedArgs CreateArgsCardUpgraded(CardData upgradedCard)
        {
            var eventArgs = new CardManagerChangedArgs();
            eventArgs.EventType = CardManagerEventTypeEnum.CardUpgraded;
            eventArgs.ProblemCard = upgradedCard;
            return eventArgs;
        }
    }
}
