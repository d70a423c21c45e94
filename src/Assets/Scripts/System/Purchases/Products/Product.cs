/*
 * Base for purchasable products. It holds the id, base cost, kit and group types, currency and the
 * parts a purchase grants, and counts down an availability time in seconds. Subclasses change
 * pricing through GetProductCost, react to a purchase through ProductWasBought and hook the
 * countdown through OnSecondPassed.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products.ProductParts;

namespace Assets.Scripts.System.Purchases.Products
{
    public abstract class Product : IProduct
    {
        /// <summary>
        /// Callers read the actual price through GetProductCost, which subclasses may raise above
        /// this value.
        /// </summary>
        protected uint BaseCost;

        public ProductId Id { get; private set; }
        public uint KitType { get; private set; }
        public ProductCurrencyTypeEnum Currency { get; private set; }

        public PurchaseTypeEnum PurchaseType { get; private set; }
        public ProductTypeEnum GroupType { get; private set; }
        public ProductTypeEnum ProductType { get; private set; }

        public List<ProductPart> ProductParts { get; protected set; }

        public bool IsAvailable
        {
            get { return AvailabilityTimeLeft > 0; }
        }

        /// <summary>
        /// Seconds left
        /// </summary>
        public long AvailabilityTimeLeft { get; private set; }

        protected Product(ProductId id, uint cost, long timeLeft, PurchaseTypeEnum purchaseType, uint kitType, ProductTypeEnum groupType, ProductTypeEnum type, ProductCurrencyTypeEnum currency)
        {
            Id = id;
            BaseCost = cost;
            AvailabilityTimeLeft = timeLeft;

            PurchaseType = purchaseType;
            KitType = kitType;
            ProductType = type;
            GroupType = groupType;
            Currency = currency;

            ProductParts = new List<ProductPart>(3);
        }

        public void SecondPassed()
        {
            // Counting down only while the time is positive stops a positive time at 0.
            // OnSecondPassed fires once for each counted second and never after the time runs out.
            if (IsAvailable)
            {
                AvailabilityTimeLeft--;

                OnSecondPassed();
            }
        }

        public virtual void ProductWasBought()
        {
        }

        public virtual uint GetProductCost()
        {
            return BaseCost;
        }

        public void AddProductPart(ProductPart productPart)
        {
            ProductParts.Add(productPart);
        }

        protected virtual void OnSecondPassed()
        {
        }
    }
}
