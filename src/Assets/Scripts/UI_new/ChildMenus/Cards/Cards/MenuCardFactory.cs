/*
 * Creates flat menu cards from a prefab loaded from Resources. Each card is parented under the
 * given root, keeping its local layout, and then initialised. The reactivation path reuses an
 * existing card instead of creating a new one.
 */
using Assets.Scripts.Cards;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    public class MenuCardFactory
    {
        public MenuCardControllerFlat CreateMenuCardControllerFlat(RectTransform cardsRoot, CardData cardData, bool inBattleDeck, byte cardsCount) {
            // The prefab is loaded on each call; passing false keeps the prefab's local transform
            // under cardsRoot.
            GameObject cardGo = Object.Instantiate(Resources.Load("Prefabs/UI_new/MenuCards/MenuCardFlat"), cardsRoot, false) as GameObject;
            MenuCardControllerFlat menuCard = cardGo.GetComponent<MenuCardControllerFlat>();
            menuCard.Init(cardData, inBattleDeck, cardsCount);
            return menuCard;
        }

        /// <summary>
        /// The card must have been through Init before, since Reactivate reuses its CardData.
        /// </summary>
        public void ReactivateMenuCardControllerFlat(MenuCardControllerFlat menuCard, bool inBattleDeck, byte cardsCount) {
            menuCard.Reactivate(inBattleDeck, cardsCount);
        }
    }
}
