/*
 * Declares one method that sets up the card-left controllers from a top card.
 */
using Assets.Scripts.Cards;

namespace Assets.Scripts.UI_new.InBattle.CardsLeft
{
    public interface ICardsLeftManager
    {
        void InitCardLeftControllers(CardData topCard);
    }
}
