/*
 * Builds the coins section of the shop from a list of internal products, showing at most three of
 * them in list order. Init first styles the background according to whether the module sits in the
 * single-shop popup. It then instantiates one item prefab per shown product under _content. Each
 * item's ProductCoinsController receives the product, the UI data for its first currency part and
 * the single-shop flag.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Coins
{
    public class ShopModuleCoins : ShopModuleBase
    {
        private List<ProductCoinsController> _coinsControllers;
        private List<InternalProduct> _productCoins;

        [Header("UI")]
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private Image _background;

        [Header("Data")]
        [SerializeField]
        private GameObject _productCoinsPrefab;
        [Space(7f)]
        [SerializeField]
        private Sprite _defaultBack;
        [SerializeField]
        private Sprite _singleShopBack;

        /// <summary>
        /// Background alpha outside the single-shop popup; inside it the background is fully
        /// opaque.
        /// </summary>
        private const float AlphaDefault = 0.5f;
        private const float AlphaSingleShop = 1f;
        /// <summary>
        /// With four products, the fourth one gets no item.
        /// </summary>
        private const int MaxProductsCount = 3;

        public override void Init<T>(List<T> products)
        {
            // The list must be a List<InternalProduct>; for any other list type the as cast yields
            // null.
            _productCoins = products as List<InternalProduct>;
            _coinsControllers = new List<ProductCoinsController>();

            SetBackground();
            InitProductCoinsControllers();
        }

        private void SetBackground()
        {
            // SingleShopIsAvailable is set by the base class before this Init runs, so it already
            // reflects the popup case here.
            _background.sprite = SingleShopIsAvailable ? _singleShopBack : _defaultBack;
            var alpha = SingleShopIsAvailable ? AlphaSingleShop : AlphaDefault;
            // Only alpha changes; the RGB values of the inspector colour are kept.
            _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, alpha);
        }

        private ProductCoinsController CreateProductCoinsController()
        {
            var go = Object.Instantiate(_productCoinsPrefab);
            var rectTransform = go.GetComponent<RectTransform>();
            // SetParent keeps world scale by default, hence the reset to one.
            rectTransform.SetParent(_content);
            rectTransform.localScale = Vector3.one;

            var controller = go.GetComponent<ProductCoinsController>();
            _coinsControllers.Add(controller);

            return controller;
        }

        private void InitProductCoinsControllers()
        {
            for (var i = 0; i < _productCoins.Count && i < MaxProductsCount; i++)
            {
                // The item is created before the UI data lookup. A product without UI data
                // therefore still appears, with an uninitialised controller.
                var controller = CreateProductCoinsController();
                var productPart = _productCoins[i].ProductParts[0] as ProductPartCurrency;
                var boosterUiData = GameCore.Instance.PurchasesManager.GetProductPartUiData(productPart.Type,
                    productPart.KitType);
                if (boosterUiData != null)
                {
                    controller.Init(_productCoins[i], boosterUiData, SingleShopIsAvailable);
                }
            }
        }
    }
}
