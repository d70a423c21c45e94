/*
 * Identifies a product by its purchase type plus either a numeric id for internal products or a
 * string id for external ones. Equality through == and != compares the type first and then the id
 * of the matching subclass, so an internal id and an external id never compare equal.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Purchases.Products
{
    public abstract class ProductId
    {
        protected PurchaseTypeEnum Type;

        protected ProductId()
        {
        }

        public PurchaseTypeEnum GetPurchaseType()
        {
            return Type;
        }

        public static bool AreProductsIdEquals(ProductId id1, ProductId id2)
        {
            if (id1.Type != id2.Type)
                return false;
            else
            {
                // The casts hold because each subclass constructor sets Type to its own kind. Any
                // other Type value compares unequal.
                switch (id1.Type)
                {
                    case PurchaseTypeEnum.Internal:
                        return (id1 as InternalProductId).Id == (id2 as InternalProductId).Id;
                    case PurchaseTypeEnum.External:
                        return (id1 as ExternalProductId).Id == (id2 as ExternalProductId).Id;
                    default:
                        return false;
                }
            }
        }

        public static bool operator == (ProductId id1, ProductId id2)
        {
            return AreProductsIdEquals(id1, id2);
        }

        public static bool operator != (ProductId id1, ProductId id2)
        {
            // Defined through == so that both operators stay consistent.
            return !(id1 == id2);
        }
    }

    public class InternalProductId : ProductId
    {
        public InternalProductId(uint id)
        {
            Type = PurchaseTypeEnum.Internal;
            Id = id;
        }

        public uint Id { get; private set; }
    }

    public class ExternalProductId : ProductId
    {
        public ExternalProductId(string id)
        {
            Type = PurchaseTypeEnum.External;
            Id = id;
        }

        public string Id { get; private set; }
    }
}
