/*
 * Shows one oil pack in the shop and opens the resource purchase popup for it. Init stores the
 * product, its first part as a currency part and the UI data. It then fills the title, icon, cost
 * and amount, shows the buy button and subscribes to language changes so the title follows the
 * current language; OnDestroy removes that subscription. A buy click passes the product, along
 * with the sprites and colour from the inspector and the single-shop flag, to PopupBuyResources.
 */
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.UI_new.Popups.BuyResources;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Oil
{
    public class ProductOilController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private TextMeshProUGUI _textTitle;
        [SerializeField]
        private TextMeshProUGUI _textOilAmount;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private TextMeshProUGUI _textCost;
        [SerializeField]
        private GameObject _goButton;

        [Header("Data")]
        [SerializeField]
        private Sprite _iconCurrency;
        [SerializeField]
        private Sprite _buyBackground;
        [SerializeField]
        private Sprite _buyBackgroundDescription;
        [SerializeField]
        private Color _buyBackgroundDescriptionColor;

        private InternalProduct _productOil;
        private ProductPartCurrency _productPartOil;
        private ProductPartUiData _oilUiData;
        /// <summary>
        /// Forwarded to the purchase popup; comes from the owning module's SingleShopIsAvailable.
        /// </summary>
        private bool _singleShop;

        /// <summary>
        /// Key prefix; the UI data's KitType is appended to it to pick the localised title.
        /// </summary>
        private const string CoinsKey = "Menu_Shop_Module_Oil_Text_OilName_";

        public void Init(InternalProduct product, ProductPartUiData boosterUiData, bool singleShop)
        {
            _productOil = product;
            // Only the first part is read, and it must be a ProductPartCurrency because its Amount
            // fills the amount text.
            _productPartOil = _productOil.ProductParts[0] as ProductPartCurrency;
            _oilUiData = boosterUiData;
            _singleShop = singleShop;
            UpdateUi();

            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
        }

        public void OnButtonBuyClick()
        {
            GameCore.Instance.PopupManager.CreatePopup<PopupBuyResources>(
                new PopupBuyResourcesInitArgs(_productOil, _productPartOil, _oilUiData,
                    _buyBackground, _buyBackgroundDescription, _iconCurrency, _buyBackgroundDescriptionColor,
                    _singleShop), false);
        }

        private void UpdateUi()
        {
            // Sets the title through the language-change handler; the null argument is not used.
            OnLanguageChanged(null);

            // Without an icon in the UI data, the Image keeps the sprite and enabled state set on
            // the prefab.
            if (_oilUiData.Icon != null)
            {
                _icon.sprite = _oilUiData.Icon;
                _icon.enabled = true;
            }
            // The cost is the in-game cost from GetProductCost.
            _textCost.text = _productOil.GetProductCost().ToString();
            _textOilAmount.text = _productPartOil.Amount.ToString();

            _goButton.SetActive(true);
        }

        private void OnLanguageChanged(LanguageManager manager)
        {
            _textTitle.text = GameCore.Instance.LanguageManager.GetTextValue(CoinsKey + _oilUiData.KitType);
        }
    }
}
