/*
 * Declares lookups for expedition UI assets. They cover data by expedition id, a card reward
 * background for each rarity, and fixed coin and premium icons and backgrounds.
 */
using UnityEngine;

using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData
{
    public interface IExpeditionUiDataStorage
    {
        ExpeditionUiData GetExpeditionDataById(uint id);

        Sprite GetCardRewardBackgroundByRarity(CardRarityTypeEnum rarity);

        Sprite GetCoinsIcon();
        Sprite GetCoinsBackground();
        Sprite GetPremiumIcon();
        Sprite GetPremiumBackground();
    }
}
