/*
 * Builds the oil section of the shop from internal products, showing at most three of them in list
 * order. Init styles the background for the main shop or the single-shop popup. It then creates
 * one item prefab per shown product under _content. Each item's ProductOilController is
 * initialised with the product, the UI data for its first currency part and the single-shop flag.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Oil
{
    public class ShopModuleOil : ShopModuleBase
    {
        private List<ProductOilController> _oilControllers;
        private List<InternalProduct> _productsOil;

        [Header("UI")]
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private Image _background;

        [Header("Data")]
        [SerializeField]
        private GameObject _productOilPrefab;
        [Space(7f)]
        [SerializeField]
        private Sprite _defaultBack;
        [SerializeField]
        private Sprite _singleShopBack;

        /// <summary>
        /// Half-transparent background in the main shop; the single-shop popup uses full opacity.
        /// </summary>
        private const float AlphaDefault = 0.5f;
        private const float AlphaSingleShop = 1f;
        /// <summary>
        /// Items beyond this count are not created, e.g. five products give three items.
        /// </summary>
        private const int MaxProductsCount = 3;

        public override void Init<T>(List<T> products)
        {
            // The list must be a List<InternalProduct>; the as cast yields null for any other list
            // type.
            _productsOil = products as List<InternalProduct>;
            _oilControllers = new List<ProductOilController>();

            SetBackground();
            InitProductOilControllers();
        }

        private void SetBackground()
        {
            // The flag is already set by the base class when the popup variant of Init is used,
            // because it is set before this Init is called.
            _background.sprite = SingleShopIsAvailable ? _singleShopBack : _defaultBack;
            var alpha = SingleShopIsAvailable ? AlphaSingleShop : AlphaDefault;
            // Keeps the inspector RGB and replaces only alpha.
            _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, alpha);
        }

        private ProductOilController CreateProductOilController()
        {
            var go = Object.Instantiate(_productOilPrefab);
            var rectTransform = go.GetComponent<RectTransform>();
            // SetParent keeps world scale by default, so the scale is reset to one afterwards.
            rectTransform.SetParent(_content);
            rectTransform.localScale = Vector3.one;

            var controller = go.GetComponent<ProductOilController>();
            _oilControllers.Add(controller);

            return controller;
        }

        private void InitProductOilControllers()
        {
            for (var i = 0; i < _productsOil.Count && i < MaxProductsCount; i++)
            {
                // The item is created before the UI data lookup, so a product without UI data
                // still appears with an uninitialised controller.
                var controller = CreateProductOilController();
                var productPart = _productsOil[i].ProductParts[0] as ProductPartCurrency;
                var boosterUiData = GameCore.Instance.PurchasesManager.GetProductPartUiData(productPart.Type,
                    productPart.KitType);
                if (boosterUiData != null)
                {
                    controller.Init(_productsOil[i], boosterUiData, SingleShopIsAvailable);
                }
            }
        }
    }
}
