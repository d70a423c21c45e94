namespace Assets.Scripts.System.Data
{
    /// <summary>
    /// Данные об улучшении карт в зависимости от их уровеня и редкости
    /// </summary>
    public class CardUpgradingData
    {
        /// <summary>
        /// Coins needed to upgrade.
        /// </summary>
        public uint UpgradingCost; // цена улучшения
        /// <summary>
        /// Number of duplicate cards needed to upgrade.
        /// </summary>
        public uint CardsCount; // необходимых карт для улучшения

        public CardUpgradingData()
        {
        }
    }
}
