/*
 * Holds the part types that make up a product. A cards part lists card entries per rarity, added
 * one at a time through AddCardData. A currency part holds an amount, and its part type is chosen
 * by the caller.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Purchases.Products.ProductParts
{
    public class ProductPartCards : ProductPart
    {
        private const ProductPartTypeEnum MyPartType = ProductPartTypeEnum.Cards;

        public ProductPartCards(uint kitType) : base(ProductPartTypeEnum.Cards, kitType)
        {
            _cards = new List<ProductCardData>(6);
        }

        public List<ProductCardData> _cards { get; private set; }

        public void AddCardData(ProductCardData productCardData)
        {
            _cards.Add(productCardData);
        }
    }
}

namespace Assets.Scripts.System.Purchases.Products.ProductParts
{
    public class ProductCardData
    {
        /// <summary>
        /// One rarity's entry. Its fields are set once in the constructor and are read-only
        /// afterwards.
        /// </summary>
        public readonly CardRarityTypeEnum Rarity;
        public readonly uint Count;
        public readonly uint MinSetCount;
        public readonly uint MaxSetCount;

        public ProductCardData(CardRarityTypeEnum rarity, uint count, uint minSetCount, uint maxSetCount)
        {
            Rarity = rarity;
            Count = count;
            MinSetCount = minSetCount;
            MaxSetCount = maxSetCount;
        }
    }
}

namespace Assets.Scripts.System.Purchases.Products.ProductParts
{
    public class ProductPartCurrency : ProductPart
    {
        public readonly uint Amount;

        /// <summary>
        /// Unlike the cards part, the part type is a parameter here, so the same class can stand
        /// for different currency kinds.
        /// </summary>
        public ProductPartCurrency(ProductPartTypeEnum partType, uint kitType, uint amount) : base(partType, kitType)
        {
            Amount = amount;
        }
    }
}
