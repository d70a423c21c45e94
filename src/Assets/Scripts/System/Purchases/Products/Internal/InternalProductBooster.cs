/*
 * Prices a booster product whose cost grows with how many times the player has bought it.
 * GetProductCost reads the purchase count for Index from user storage, and ProductWasBought raises
 * that count, so each purchase raises the next price until the cap is reached.
 */
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.System.Purchases.Products.Internal
{
    public class InternalProductBooster : InternalProduct
    {
        public readonly uint Index;
        public readonly int MaxBoosters;
        public readonly int CostIncreaseMaxCount;

        private readonly FixedPoint _costMultiplyer;

        private const ProductTypeEnum MyType = ProductTypeEnum.Booster;

        public InternalProductBooster(
            InternalProductId id,
            uint cost,
            long timeLeft,
            uint kitType,
            ProductTypeEnum groupType,
            ProductCurrencyTypeEnum currency,
            uint index,
            int maxBoosters,
            int costIncreaseMaxCount,
            FixedPoint costMultiplier)
            : base(
                id,
                cost,
                timeLeft,
                kitType, 
                groupType,
                ProductTypeEnum.Booster,
                currency)
        {
            Index = index;
            MaxBoosters = maxBoosters;
            CostIncreaseMaxCount = costIncreaseMaxCount;
            _costMultiplyer = costMultiplier;
        }

        public override uint GetProductCost()
        {
            // A cap of zero or below turns the increase off and returns the base cost.
            if (CostIncreaseMaxCount <= 0)
                return BaseCost;
            
            var productCount = GameCore.Instance.UserStorage.GetBoosterPurchasesCount(Index);

            var trueCount = 0;

            if (CostIncreaseMaxCount < 0 || productCount < CostIncreaseMaxCount)
                trueCount = (int)productCount;
            else
                trueCount = CostIncreaseMaxCount;

            var delta = (FixedPoint)BaseCost * _costMultiplyer;

            // Cost is BaseCost plus BaseCost × multiplier for each counted purchase, with the
            // count capped at CostIncreaseMaxCount. Example with base 100, multiplier 0.5 and cap
            // 5: after 3 purchases the cost is 100 + 50 × 3 = 250, and after 9 purchases it is 100
            // + 50 × 5 = 350.
            return ((FixedPoint) BaseCost + delta * trueCount).ToUInt();
        }

        public override void ProductWasBought()
        {            
            GameCore.Instance.UserStorage.IncreaseBoostersPurchasesCount(Index);
        }
    }
}
