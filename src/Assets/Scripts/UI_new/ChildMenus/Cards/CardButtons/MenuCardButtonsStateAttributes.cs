/*
 * Card button state bits that combine with each other. For example, CanUpgade | DeckIsFilled is 5,
 * and Empty is 0.
 */
using System;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.CardButtons
{
    [Flags]
    public enum MenuCardButtonsStateAttributes
    {
        Empty = 0 << 0,
        CanUpgade = 1 << 0,
        CardInBattleDeck = 1 << 1,
        DeckIsFilled = 1 << 2
    }
}
