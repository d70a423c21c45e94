/*
 * Describes a product bought with in-game currency. It keeps the given cost and currency, fixes
 * the purchase type to Internal and exposes the numeric id.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Purchases.Products.Internal
{
    public class InternalProduct : Product
    {
        public InternalProduct(
            InternalProductId id,
            uint cost,
            long timeLeft,
            uint kitType,
            ProductTypeEnum groupType,
            ProductTypeEnum type,
            ProductCurrencyTypeEnum currency)
            : base(
                id,
                cost,
                timeLeft,
                PurchaseTypeEnum.Internal,
                kitType,
                groupType,
                type,
                currency)
        {
        }

        public uint GetId()
        {
            // The cast holds because the constructor only takes an InternalProductId.
            return (Id as InternalProductId).Id;
        }
    }
}
