/*
 * Inspector-serialized description of one single-shop entry. It holds the product class used as
 * the generic argument when the module is built, the three keys it can be looked up by, the
 * purchase type and the module prefab.
 */
using System;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.SingleShop
{
    [Serializable]
    internal class SingleShopData
    {
        [SerializeField]
        private SerializableSystemType _productClassType;
        [SerializeField]
        private ProductTypeEnum _productType;
        [SerializeField]
        private PurchaseTypeEnum  _purchaseType;
        [SerializeField]
        private GameObject _prefab;
        [SerializeField]
        private ProductCurrencyTypeEnum _currency;
        [SerializeField]
        private ResourceTypeEnum _resourceType;

        /// <summary>
        /// Runtime type given to MakeGenericMethod; it must derive from Product.
        /// </summary>
        public Type Type => _productClassType.SystemType;
        public ProductTypeEnum ProductType => _productType;
        public PurchaseTypeEnum PurchaseType => _purchaseType;
        public GameObject Prefab => _prefab;
        public ProductCurrencyTypeEnum Currency => _currency;
        public ResourceTypeEnum ResourceType => _resourceType;
    }
}
