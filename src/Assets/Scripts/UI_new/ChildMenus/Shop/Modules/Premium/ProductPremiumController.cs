/*
 * Shows one premium-currency product that is bought through the store rather than with in-game
 * currency. Init stores the product, its first part as a currency part, its UI data and the store
 * metadata. It fills the title, icon, price and amount, shows the button and subscribes to
 * language changes; OnDestroy unsubscribes. A buy click starts a store purchase through the
 * purchases manager instead of opening a popup.
 */
using SmartLocalization;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Premium
{
    public class ProductPremiumController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private TextMeshProUGUI _textTitle;
        [SerializeField]
        private TextMeshProUGUI _textPremiumAmount;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private TextMeshProUGUI _textCost;
        [SerializeField]
        private GameObject _goButton;

        [Header("Data")]
        [SerializeField]
        private Sprite _buyBackground;
        [SerializeField]
        private Sprite _buyBackgroundDescription;
        [SerializeField]
        private Color _buyBackgroundDescriptionColor;

        private IProduct _productPremium;
        private ProductPartCurrency _productPartPremium;
        private ProductPartUiData _premiumUiData;
        /// <summary>
        /// Store data for the product; its localizedPriceString supplies the cost text, already
        /// formatted by the store.
        /// </summary>
        private ProductMetadata _productMetadata;
        /// <summary>
        /// Id returned by the most recent BuyProduct call.
        /// </summary>
        private uint _requestId;

        private const string PremiumKey = "Menu_Shop_Module_Premium_Text_PremiumName_";

        public void Init(IProduct product, ProductPartUiData premiumUiData, ProductMetadata productMetadata)
        {
            _productPremium = product;
            // Only the first part is used, and it must be a ProductPartCurrency because its Amount
            // fills the amount text.
            _productPartPremium = _productPremium.ProductParts[0] as ProductPartCurrency;
            _premiumUiData = premiumUiData;
            _productMetadata = productMetadata;
            UpdateUi();

            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
        }

        public void OnButtonBuyClick()
        {
            // If payments are not allowed, a message is shown and no purchase request is made.
            if (!GameCore.Instance.PurchasesManager.CanMakePayments)
            {
                GameCore.Instance.PopupManager.ShowMessage(MessageConsts.PleaseEnableIAP);
                return;
            }

            // The purchase is requested by product id and purchase type.
            _requestId = GameCore.Instance.PurchasesManager.BuyProduct(_productPremium.Id,
                _productPremium.PurchaseType);
        }

        private void UpdateUi()
        {
            OnLanguageChanged(null);

            if (_premiumUiData.Icon != null)
            {
                _icon.sprite = _premiumUiData.Icon;
                _icon.enabled = true;
            }
            _textCost.text = _productMetadata.localizedPriceString;
            _textPremiumAmount.text = _productPartPremium.Amount.ToString();

            _goButton.SetActive(true);
        }

        private void OnLanguageChanged(LanguageManager manager)
        {
            // The title key is PremiumKey followed by the UI data's KitType.
            _textTitle.text = LanguageManager.Instance.GetTextValue(PremiumKey + _premiumUiData.KitType);
        }
    }
}
