/*
 * Serializable inspector entry that pairs a product part type with the pivot its particles fly to
 * and the icon they show; PopupTakeResourcesFromShop uses the first entry matching its type.
 */
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.TakeResourcesFromShop
{
    [global::System.Serializable]
    internal class ResourceParticleData
    {
        [SerializeField] private ProductPartTypeEnum _productPartType;
        [SerializeField] private RectTransform _pivot;
        [SerializeField] private Sprite _icon;

        public ProductPartTypeEnum ProductPartType => _productPartType;

        public RectTransform Pivot => _pivot;

        public Sprite Icon => _icon;
    }

    internal class ProductPartIcons
    {
        
    }
}
