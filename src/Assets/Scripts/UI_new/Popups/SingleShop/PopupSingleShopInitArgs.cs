/*
 * Holds the parameters for opening the single-shop popup. Each constructor fills one of the three
 * selectors (product, currency or resource type), along with the title flag and the required
 * amount.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.Popups.SingleShop
{
    public class PopupSingleShopInitArgs : PopupInitArgs
    {
        public readonly ProductTypeEnum ProductType;
        public readonly ProductCurrencyTypeEnum CurrencyType;
        public readonly ResourceTypeEnum ResourceType;

        public bool NeedToShowTitle;
        /// <summary>
        /// Zero means no auto-close; otherwise the popup closes once the storage balance for the
        /// chosen entry's product type reaches this value.
        /// </summary>
        public uint RequiredNumber;
        
        public PopupSingleShopInitArgs(ProductTypeEnum productType, bool needToShowTitle, uint requiredNumber)
        {
            ProductType = productType;
            NeedToShowTitle = needToShowTitle;
            RequiredNumber = requiredNumber;
        }
        
        public PopupSingleShopInitArgs(ProductCurrencyTypeEnum currencyType, bool needToShowTitle, uint requiredNumber)
        {
            CurrencyType = currencyType;
            NeedToShowTitle = needToShowTitle;
            RequiredNumber = requiredNumber;
        }
        
        public PopupSingleShopInitArgs(ResourceTypeEnum resourceType, bool needToShowTitle, uint requiredNumber)
        {
            ResourceType = resourceType;
            NeedToShowTitle = needToShowTitle;
            RequiredNumber = requiredNumber;
        }
    }
}
