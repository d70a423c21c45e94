/*
 * Base for one item a product grants, recording what kind of part it is and the kit type it
 * belongs to.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Purchases.Products.ProductParts
{
    public abstract class ProductPart
    {
        public readonly ProductPartTypeEnum Type;
        public readonly uint KitType;

        protected ProductPart(ProductPartTypeEnum type, uint kitType)
        {
            Type = type;
            KitType = kitType;
        }
    }
}
