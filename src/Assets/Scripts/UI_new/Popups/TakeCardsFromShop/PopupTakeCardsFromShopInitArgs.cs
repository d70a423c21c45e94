/*
 * Carries the purchased product whose cards and currency delta the card-reveal popup uses,
 * together with the start pivot data keyed by card rarity.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.PurchasedProducts;

namespace Assets.Scripts.UI_new.Popups.TakeCardsFromShop
{
    public class PopupTakeCardsFromShopInitArgs : PopupInitArgs
    {
        public readonly PurchasedProduct Product;
        /// <summary>
        /// Must contain a key for every rarity among the product's cards.
        /// </summary>
        public readonly Dictionary<CardRarityTypeEnum, StartPivotData> StartPivots;
        
        public PopupTakeCardsFromShopInitArgs(PurchasedProduct product,
            Dictionary<CardRarityTypeEnum, StartPivotData> startPivots)
        {
            StartPivots = startPivots;
            Product = product;
        }
    }
}
