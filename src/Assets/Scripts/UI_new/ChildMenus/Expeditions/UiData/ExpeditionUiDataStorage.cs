/*
 * Serves inspector-assigned expedition UI data and reward sprites. Expeditions are looked up by id
 * and card backgrounds by rarity, each by a linear scan of a serialized array that returns the
 * first match. On a miss, the lookup logs an error and returns null, so callers must handle null.
 * The four coin and premium sprites are returned exactly as assigned, which may also be null.
 */
using System;
using Assets.Scripts.Shared;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData
{
    public class ExpeditionUiDataStorage : MonoBehaviour, IExpeditionUiDataStorage
    {
        [Header("Expeditions")]
        [SerializeField] private ExpeditionUiData[] _expeditionDataSet;
        [Header("Sprites")]
        [SerializeField] private CardBackground[] _cardBackgroundDataSet;
        [SerializeField] private Sprite _coinsIcon;
        [SerializeField] private Sprite _coinsBackground;
        [SerializeField] private Sprite _premiumIcon;
        [SerializeField] private Sprite _premiumBackground;

        /// <summary>
        /// Scans in array order and returns the first entry whose Id equals id, so a duplicate id
        /// later in the array is never returned.
        /// </summary>
        public ExpeditionUiData GetExpeditionDataById(uint id)
        {
            foreach (var expedition in _expeditionDataSet)
            {
                if(expedition.Id == id)
                    return expedition;
            }
            
            Debug.LogError("ExpeditionDataStorage. Can not find expedition data by id: " + id);
            return null;
        }

        /// <summary>
        /// Returns only the sprite of the first entry matching the rarity. The CardBackground entry
        /// itself never leaves this class.
        /// </summary>
        public Sprite GetCardRewardBackgroundByRarity(CardRarityTypeEnum rarity)
        {
            foreach (var cardBackground in _cardBackgroundDataSet)
            {
                if (cardBackground.Rarity == rarity)
                    return cardBackground.Background;
            }
            
            Debug.LogError("ExpeditionDataStorage. Can not find card background data by rarity: " + rarity);
            return null;
        }

        public Sprite GetCoinsIcon()
        {
            return _coinsIcon;
        }

        public Sprite GetCoinsBackground()
        {
            return _coinsBackground;
        }

        public Sprite GetPremiumIcon()
        {
            return _premiumIcon;
        }

        public Sprite GetPremiumBackground()
        {
            return _premiumBackground;
        }
    }

    /// <summary>
    /// Pairs a rarity with its sprite. It is serializable so that each pair can be edited as one
    /// array element in the inspector.
    /// </summary>
    [Serializable]
    internal class CardBackground
    {
        [SerializeField] private CardRarityTypeEnum _rarity;
        [SerializeField] private Sprite _background;

        public CardRarityTypeEnum Rarity => _rarity;
        public Sprite Background => _background;
    }
}
