/*
 * Declares Init and Move, each of which takes the current top CardData.
 */
using Assets.Scripts.Cards;

namespace Assets.Scripts.UI_new.InBattle.CardsLeft
{
    public interface ICardLeftController
    {
        void Init(CardData topCard);
        void Move(CardData topCard);
    }
}
