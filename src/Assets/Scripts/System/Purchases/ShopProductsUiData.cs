/*
 * Looks up shop visuals set in the inspector: background sprites and colors for product groups,
 * and icons and particle counts for product parts, each selected by type plus kit number.
 * PurchasesManager instantiates the prefab holding this component and forwards its lookups here.
 */
using System;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.System.Purchases
{
    public class ShopProductsUiData : MonoBehaviour
    {
		[SerializeField] private ModuleUiData[] _modulesUiData;
        [SerializeField] private ProductPartUiData[] _productPartsUiData;

        /// <summary>
        /// Linear search that returns the first entry matching both group type and kit type. With
        /// no match it logs an error and returns null, so callers must handle null.
        /// </summary>
        public ModuleUiData GetModuleUiData(ProductTypeEnum groupType, uint kitType)
        {
            for (int i = 0; i < _modulesUiData.Length; i++)
            {
                if (_modulesUiData[i].ProductGroupType == groupType && _modulesUiData[i].KitType == kitType)
                {
                    return _modulesUiData[i];
                }
            }

			Debug.LogError("ShopProductsUiData. Can not find products ui data. ProductTypeEnum: " + groupType + "; kitType: " + kitType);
            return null;
        }

        /// <summary>
        /// Same search over product parts. The particle count of the entry found sizes coin drops
        /// and is passed to the resource popup.
        /// </summary>
        public ProductPartUiData GetProductPartUiData(ProductPartTypeEnum productPartType, uint kitType)
        {
            for (int i = 0; i < _productPartsUiData.Length; i++)
            {
                if (_productPartsUiData[i].ProductPartType == productPartType && _productPartsUiData[i].KitType == kitType)
                {
                    return _productPartsUiData[i];
                }
            }

			Debug.LogError("ShopProductsUiData. Can not find products ui data. ProductPartTypeEnum: " + productPartType + "; kitType: " + kitType);
            return null;
        }
    }

    [Serializable]
    public class ProductPartUiData
    {
        [SerializeField] private ProductPartTypeEnum _productPartType;
        [SerializeField] private uint _kitType;
        [SerializeField] private Sprite _productIcon;
        /// <summary>
        /// PurchasesManager doubles this for coins to get the number of coin pieces, and passes it
        /// unchanged to the resource popup for oil or premium.
        /// </summary>
        [SerializeField] private uint _particlesCount;

        public ProductPartTypeEnum ProductPartType { get { return _productPartType; } }
        public uint KitType { get { return _kitType; } }
        public Sprite Icon { get { return _productIcon; } }
        public uint ParticlesCount { get { return _particlesCount; } }
    }

    [Serializable]
    public class ModuleUiData
    {
		[SerializeField] private ProductTypeEnum _productGroupType;
		[SerializeField] private uint _kitType;
		[SerializeField] private Sprite _background;
		[SerializeField] private Color _backgroundColor;
		[SerializeField] private Sprite _backgroundTop;
		[SerializeField] private Color _backgroundTopColor;

        public ProductTypeEnum ProductGroupType { get { return _productGroupType; } }
		public uint KitType { get { return _kitType; } }
		public Sprite Background { get { return _background; } }
		public Color BackgroundColor { get { return _backgroundColor; } }
		public Sprite BackgroundTop { get { return _backgroundTop; } }
		public Color BackgroundTopColor { get { return _backgroundTopColor; } }
    }
}
