/*
 * Declares a game data store split into two groups of methods. Each setter takes one whole backend
 * message. The getters look entries up by card id, card level, rarity, league or line id.
 */
using Assets.Scripts.System.Data;
using Assets.Scripts.Shared;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Logic.Data;

namespace Assets.Scripts.System.Data
{
    public interface IDataStorage
    {
        //Get
        int GetCharacterDataCount(uint cardId);
        /// <summary>
        /// Generic lookup in which the caller chooses the result type, and that type must derive
        /// from LogicGameObjectData.
        /// </summary>
        T GetGameObjectDataByCardId<T>(
            uint cardId,
            byte cardLevel)
            where T : LogicGameObjectData;

        CardUpgradingData GetCardUpgradingData(
            byte cardLevel,
            CardRarityTypeEnum cardRarity);

        ExpeditionLineData GetFactoryProcessRewardDataByLeagueAndLine(
            ushort league,
            uint lineId);

        byte GetCardLimitInDeckByRarity(
            CardRarityTypeEnum cardRarity);

        //Set
        void SetCharactersData(MessageBackendCharacterData message);
        void SetCardUpgradeData(MessageBackendCardUpgradeData message);
        void SetFactoryProcessRewardData(MessageBackendExpeditionsLineData messasge);
        void SetCardRarityLimitData(MessageBackendCardRarityInDeckLimit message);
    }
}
