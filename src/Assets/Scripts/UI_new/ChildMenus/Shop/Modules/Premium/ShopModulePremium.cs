/*
 * Builds the premium section of the shop from store products, and may first have to wait for the
 * store to be ready. Init hides the module and sets its background. It then either builds the item
 * list at once or subscribes to the purchases manager's Changed event until that event reports
 * InAppPurchaserIsReady. Building creates an item only for products that have both UI data and
 * store metadata, and shows the module if at least one item was made. It binds the items' buttons
 * to the manager's purchase-in-progress state and, after the frame ends, resizes the top panel to
 * fit the list. OnDestroy drops both the event handler and the binding.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products.External;
using Assets.Scripts.UI_new.Extensions.Buttons;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using UnityEngine.Purchasing;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Premium
{
    public class ShopModulePremium : ShopModuleBase
    {
        private List<ProductPremiumController> _premiumControllers;
        private List<ExternalProduct> _productsPremium;

        [Header("UI")]
        [SerializeField]
        private RectTransform _rectTransform;
        [SerializeField]
        private RectTransform _topPanelRectTransform;
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private Image _background;

        [Header("Data")]
        [SerializeField]
        private GameObject _productPremiumPrefab;
        [Space(7f)]
        [SerializeField]
        private Sprite _defaultBack;
        [SerializeField]
        private Sprite _singleShopBack;

        private const float AlphaDefault = 0.5f;
        private const float AlphaSingleShop = 1f;

        /// <summary>
        /// Handle of the binding to purchasingInProgress; it is disposed before rebinding and again
        /// on destroy.
        /// </summary>
        private global::System.IDisposable purchasingConnection;

        private void OnDestroy()
        {
            // Removing a handler that was never added has no effect in C#, so this line works
            // whichever path Init took.
            GameCore.Instance.PurchasesManager.Changed -= OnPurchasesManagerChanged;
            purchasingConnection.DisconnectSafe();
        }

        public override void Init<T>(List<T> products)
        {
            // Hidden until at least one item is built, so if no product qualifies, nothing of this
            // section is shown.
            gameObject.SetActive(false);
            _productsPremium = products as List<ExternalProduct>;
            _premiumControllers = new List<ProductPremiumController>();

            SetBackground();
            if (GameCore.Instance.PurchasesManager.InAppPurchaserIsReady)
            {
                InitProductPremiumControllers();
            }
            else
            {
                GameCore.Instance.PurchasesManager.Changed += OnPurchasesManagerChanged;
            }
        }

        private void SetBackground()
        {
            _background.sprite = SingleShopIsAvailable ? _singleShopBack : _defaultBack;
            var alpha = SingleShopIsAvailable ? AlphaSingleShop : AlphaDefault;
            _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, alpha);
        }

        private void OnPurchasesManagerChanged(object sender, PurchasesManagerEventArgs e)
        {
            switch (e.EventType)
            {
                case PurchasesManagerEventType.InAppPurchaserIsReady:
                    // Unsubscribes first so that later Changed events cannot build the list a
                    // second time.
                    GameCore.Instance.PurchasesManager.Changed -= OnPurchasesManagerChanged;
                    InitProductPremiumControllers();
                    break;
            }
        }

        private ProductPremiumController CreateProductPremiumController()
        {
            var go = Object.Instantiate(_productPremiumPrefab);
            var rectTransform = go.GetComponent<RectTransform>();
            rectTransform.SetParent(_content);
            rectTransform.localScale = Vector3.one;

            var controller = go.GetComponent<ProductPremiumController>();
            _premiumControllers.Add(controller);

            return controller;
        }

        private void InitProductPremiumControllers()
        {
            // There is no item cap here, unlike the coins and oil modules of this shop.
            for (var i = 0; i < _productsPremium.Count; i++)
            {
                var productPart = _productsPremium[i].ProductParts[0] as ProductPartCurrency;
                var premiumUiData = GameCore.Instance.PurchasesManager.GetProductPartUiData(productPart.Type,
                    productPart.KitType);
                // Store metadata is looked up by the product's id; a product without metadata gets
                // no item.
                var productMetadata = GameCore.Instance.PurchasesManager.GetExternalProductMetadata(_productsPremium[i].GetId());
                if (premiumUiData != null && productMetadata != null)
                {
                    var controller = CreateProductPremiumController();
                    controller.Init(_productsPremium[i], premiumUiData, productMetadata);
                }
            }

            // Shown only once there is at least one item.
            if (_premiumControllers.Count > 0)
            {
                gameObject.SetActive(true);
            }

            // The button set is collected once here, so buttons added to the items later are not
            // covered by the binding.
            var buttonsToDisableWhilePurchasing = _premiumControllers.SelectMany(c => c.GetComponentsInChildren<Button>()).ToArray();
            // Drops any previous binding before making a new one, so repeated builds leave only
            // one binding active.
            purchasingConnection.DisconnectSafe();
            purchasingConnection = GameCore.Instance.PurchasesManager.purchasingInProgress.Bind((bool busy) =>
            {
                foreach(var b in buttonsToDisableWhilePurchasing){
                    // Busy with PurchaseType External gives false; busy with any other type, or
                    // not busy, gives true.
                    var useBWEffect = !busy || GameCore.Instance.PurchasesManager.PurchaseType != PurchaseTypeEnum.External;
                    Utils.SetEnabledWithBW(b, useBWEffect);
                }
            });

            // Deferred because the content's layout size only settles after this frame's layout
            // pass.
            StartCoroutine(UpdateTopPanelSize());
        }

        private global::System.Collections.IEnumerator UpdateTopPanelSize()
        {
            yield return new WaitForEndOfFrame();

            // Height becomes the content height plus its vertical offset, e.g. content 600 high at
            // y = -40 gives 640; the width is kept.
            _topPanelRectTransform.sizeDelta = new Vector2(
                _topPanelRectTransform.sizeDelta.x,
                _content.sizeDelta.y + Mathf.Abs(_content.anchoredPosition.y));

            // Rebuilds the module's own layout immediately so it picks up the new top panel
            // height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }
    }
}
