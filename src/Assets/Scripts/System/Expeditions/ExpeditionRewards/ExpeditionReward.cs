using Assets.Scripts.Shared;

namespace Assets.Scripts.System.Expeditions.ExpeditionRewards
{
    /// <summary>
    /// Награда после совершения экспедиции
    /// </summary>
    public abstract class ExpeditionReward
    {
        /// <summary>
        /// RewardType is set by each subclass's constructor so the type can be told apart without a
        /// type check.
        /// </summary>
        public ExpeditionRewardTypeEnum RewardType;
        /// <summary>
        /// Count is the amount of coins or premium, or the number of copies of the card.
        /// </summary>
        public ushort Count;
    }

    /// <summary>
    /// Награда в виде монет
    /// </summary>
    public class ExpeditionRewardCoins : ExpeditionReward
    {
        /// <summary>
        /// Создает и инициализирует новый экземпляр класса ExpeditionRewardCoins
        /// </summary>
        public ExpeditionRewardCoins() 
        {
            RewardType = ExpeditionRewardTypeEnum.Coins;
        }
    }

    /// <summary>
    /// Награда в виде премиума
    /// </summary>
    public class ExpeditionRewardPremium : ExpeditionReward
    {
        /// <summary>
        /// Создает и инициализирует новый экземпляр класса ExpeditionRewardPremium
        /// </summary>
        public ExpeditionRewardPremium()
        {
            RewardType = ExpeditionRewardTypeEnum.Premium;
        }
    }

    /// <summary>
    /// Награда в виде карточки
    /// </summary>
    public class ExpeditionRewardCard : ExpeditionReward
    {
        /// <summary>
        /// Идентификатор карточки
        /// </summary>
        public CardIdEnum CardId;

        /// <summary>
        /// Создает и инициализирует новый экземпляр класса ExpeditionRewardCard
        /// </summary>
        public ExpeditionRewardCard() 
        {
            RewardType = ExpeditionRewardTypeEnum.Card;
        }
    }
}
