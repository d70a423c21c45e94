/*
 * Describes a single change to the current deck for listeners. Instances come only from the static
 * factories, and every factory sets EventType, the cards involved and a Result of 0. None of the
 * factories sets ProblemCard, so it is always null in this class.
 */
using System;
using Assets.Scripts.Cards;

namespace Assets.Scripts.System.Cards
{
    /// <summary>
    /// Аргументы события о том, что поменялись карты в текущей колоде.
    /// </summary>
    public class CurrentDeckChangedEventArgs : EventArgs
    {
        public CurrentDeckChangedEventTypeEnum EventType; // тип изменения
        public byte Result;                               // 0 - успешно; другие - ошибки
        public CardData Card1;                            // первая карта
        public CardData Card2;                            // вторая карта
        public CardData ProblemCard;                      // карта, вызвавшая проблему
        
        private CurrentDeckChangedEventArgs() {}
        
        /// <summary>
        /// A cleared event carries no cards, so Card1 and Card2 stay null.
        /// </summary>
        public static CurrentDeckChangedEventArgs CreateArgsCleared()
        {
            var eventArgs = new CurrentDeckChangedEventArgs();
            eventArgs.EventType = CurrentDeckChangedEventTypeEnum.Cleared;
            eventArgs.Result = 0;
            return eventArgs;
        }

        /// <summary>
        /// The add, insert and remove factories each put the single card in Card1 and differ only
        /// in EventType.
        /// </summary>
        public static CurrentDeckChangedEventArgs CreateArgsCardAdded(CardData card)
        {
            var eventArgs = new CurrentDeckChangedEventArgs();
            eventArgs.EventType = CurrentDeckChangedEventTypeEnum.CardAdded;
            eventArgs.Card1 = card;
            eventArgs.Result = 0;
            return eventArgs;
        }

        public static CurrentDeckChangedEventArgs CreateArgsCardInserted(CardData card)
        {
            var eventArgs = new CurrentDeckChangedEventArgs();
            eventArgs.EventType = CurrentDeckChangedEventTypeEnum.CardInserted;
            eventArgs.Card1 = card;
            eventArgs.Result = 0;
            return eventArgs;
        }

        public static CurrentDeckChangedEventArgs CreateArgsCardRemoved(CardData card)
        {
            var eventArgs = new CurrentDeckChangedEventArgs();
            eventArgs.EventType = CurrentDeckChangedEventTypeEnum.CardRemoved;
            eventArgs.Card1 = card;
            eventArgs.Result = 0;
            return eventArgs;
        }

        /// <summary>
        /// Only the swap event fills Card2. The two cards keep the order in which the caller passes
        /// them.
        /// </summary>
        public static CurrentDeckChangedEventArgs CreateArgsCardsSwapped(CardData card1, CardData card2)
        {
            var eventArgs = new CurrentDeckChangedEventArgs();
            eventArgs.EventType = CurrentDeckChangedEventTypeEnum.CardSwapped;
            eventArgs.Card1 = card1;
            eventArgs.Card2 = card2;
            eventArgs.Result = 0;
            return eventArgs;
        }
    }
}
