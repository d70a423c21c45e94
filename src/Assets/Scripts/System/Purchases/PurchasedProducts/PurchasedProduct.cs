/*
 * Collects the outcome of a purchase: the purchase type, the cards granted as id and count pairs
 * added through AddCard, a currency delta for coins, oil and premium, and a byte result code. The
 * constructor creates an empty card list and a zeroed currency delta, so callers can fill both in
 * directly.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Purchases.PurchasedProducts
{
    public class PurchasedProduct
    {
        public List<PurchasedCardData> Cards { get; private set; }

        public PurchaseTypeEnum PurchaseType;
        public CurrencyDelta CurrencyDelta;

        public byte Result;

        public PurchasedProduct(PurchaseTypeEnum purchaseType)
        {
            Cards = new List<PurchasedCardData>(6);
            CurrencyDelta = new CurrencyDelta();
            PurchaseType = purchaseType;
        }

        public void AddCard(uint cardId, ushort cardsCount)
        {
            Cards.Add(new PurchasedCardData(cardId, cardsCount));
        }
    }
}

public class PurchasedCardData
{
    public uint CardId;
    public ushort CardsCount;

    public PurchasedCardData(uint cardId, ushort cardsCount)
    {
        CardId = cardId;
        CardsCount = cardsCount;
    }
}

public class CurrencyDelta
{
    public int Coins;
    public byte Oil;
    public int Premium;
}
