/*
 * Connects the battle card manager's Changed event to the cards-left UI. On deck init it sets the
 * remaining-count text. On each player card drop it updates the count and moves every slot
 * controller, passing the new top card. The subscription is made in the constructor, and
 * InitCardLeftControllers must be called separately to give the front slot its first icon.
 */
using Assets.Scripts.BattleSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.CardsLeft
{
    public class CardsLeftManager : ICardsLeftManager
    {
        private BattleCardManager _battleCardManager;
        private ICardLeftController[] _cardLeftControllers;
        private Text _textPlayerCardsLeft;

        public CardsLeftManager(BattleCardManager battleCardManager,
            ICardLeftController[] cardLeftControllers, Text textPlayerCardsLeft)
        {
            _battleCardManager = battleCardManager;
            _cardLeftControllers = cardLeftControllers;
            _textPlayerCardsLeft = textPlayerCardsLeft;
            _battleCardManager.Changed += OnBattleCardManagerChanged;
        }

        public void InitCardLeftControllers(Assets.Scripts.Cards.CardData topCard)
        {
            foreach (var controller in _cardLeftControllers) controller.Init(topCard);
        }

        private void ChangeCardsCount(int cardsleftCount)
        {
            _textPlayerCardsLeft.text = cardsleftCount.ToString();
        }

        private void MoveCardLeftControllers(Assets.Scripts.Cards.CardData topCard)
        {
            foreach (var controller in _cardLeftControllers) controller.Move(topCard);
        }

        /// <summary>
        /// Other event types are ignored. Only a drop advances the slots, so each drop moves the
        /// whole stack exactly one step.
        /// </summary>
        private void OnBattleCardManagerChanged(object sender, BattleCardManagerEventArgs e)
        {
            switch (e.EventType)
            {
                case BattleCardManagerEventTypeEnum.DeckInited:
                    ChangeCardsCount(e.CardsLeft);
                    break;
                case BattleCardManagerEventTypeEnum.PlayerCardDroped:
                    ChangeCardsCount(e.CardsLeft);
                    MoveCardLeftControllers(e.CardData);
                    break;
            }
        }
    }
}
