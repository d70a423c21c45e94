/*
 * Describes a product sold through the app store. It passes cost 0, the External purchase type and
 * External currency to the base, and adds the store consumability type that InAppPurchaser reads
 * when it registers products.
 */
using Assets.Scripts.Shared;
using UnityEngine.Purchasing;

namespace Assets.Scripts.System.Purchases.Products.External
{
    public class ExternalProduct : Product
    {
        public ProductType ConsumabilityType { get; private set; }

        public ExternalProduct(ExternalProductId id, long timeLeft, uint kitType, ProductTypeEnum groupType, ProductTypeEnum type)
            : base(
                id,
                0,
                timeLeft,
                PurchaseTypeEnum.External,
                kitType,
                groupType,
                type,
                ProductCurrencyTypeEnum.External)
        {
        }

        public string GetId()
        {
            // The cast holds because the constructor only accepts an ExternalProductId.
            return (Id as ExternalProductId).Id;
        }

        public void SetConsumabilityType(ProductType consumabilityType)
        {
            ConsumabilityType = consumabilityType;
        }
    }
}
