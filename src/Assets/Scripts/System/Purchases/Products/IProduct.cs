/*
 * Declares a product with an id, a kit type, currency, purchase, group and product types, a list
 * of parts, availability state and a cost getter.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products.ProductParts;

namespace Assets.Scripts.System.Purchases.Products
{
    public interface IProduct
    {
        ProductId Id { get; }
        uint KitType { get; }

        ProductCurrencyTypeEnum Currency { get; }
        PurchaseTypeEnum PurchaseType { get; }
        ProductTypeEnum GroupType { get; }
        ProductTypeEnum ProductType { get; }
        
        List<ProductPart> ProductParts { get; }

        bool IsAvailable { get; }
        long AvailabilityTimeLeft { get; }

        void SecondPassed();

        void ProductWasBought();

        uint GetProductCost();

        /// <summary>
        /// Adds parts one at a time. ProductParts is typed as a mutable List, so callers can also
        /// change the parts through it.
        /// </summary>
        void AddProductPart(ProductPart productPart);
    }
}
