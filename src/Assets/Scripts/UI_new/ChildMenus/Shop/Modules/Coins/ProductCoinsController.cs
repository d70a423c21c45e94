/*
 * Shows one coin pack in the shop and opens the resource purchase popup for it. Init stores the
 * product, its first part as a currency part and the UI data. It then fills the title, icon, cost
 * and amount, shows the buy button and subscribes to language changes so the title is re-read in
 * the new language; OnDestroy removes that subscription. A buy click hands the product, together
 * with the sprites and colour set in the inspector, to PopupBuyResources.
 */
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.UI_new.Popups.BuyResources;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Coins
{
    public class ProductCoinsController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private TextMeshProUGUI _textTitle;
        [SerializeField]
        private TextMeshProUGUI _textCoinsAmount;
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

        private InternalProduct _productCoins;
        private ProductPartCurrency _productPartCoins;
        private ProductPartUiData _coinsUiData;
        /// <summary>
        /// Passed on to the purchase popup; set from the owning module's SingleShopIsAvailable.
        /// </summary>
        private bool _singleShop;

        /// <summary>
        /// Prefix of the localisation key; the UI data's KitType is appended to it to select the
        /// title text.
        /// </summary>
        private const string CoinsKey = "Menu_Shop_Module_Coins_Text_CoinsName_";

        public void Init(InternalProduct product, ProductPartUiData boosterUiData, bool singleShop)
        {
            _productCoins = product;
            // Only the first part is used, and it must be a ProductPartCurrency because the amount
            // text reads from it.
            _productPartCoins = _productCoins.ProductParts[0] as ProductPartCurrency;
            _coinsUiData = boosterUiData;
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
                new PopupBuyResourcesInitArgs(_productCoins, _productPartCoins, _coinsUiData,
                    _buyBackground, _buyBackgroundDescription, _iconCurrency, _buyBackgroundDescriptionColor,
                    _singleShop), false);
        }

        private void UpdateUi()
        {
            // Fills the title through the same path a language switch takes; the manager argument
            // is not used.
            OnLanguageChanged(null);

            // When the UI data has no icon, the Image keeps whatever sprite and enabled state the
            // prefab gave it.
            if (_coinsUiData.Icon != null)
            {
                _icon.sprite = _coinsUiData.Icon;
                _icon.enabled = true;
            }
            // The cost shown is the product's in-game cost from GetProductCost, not a store price.
            _textCost.text = _productCoins.GetProductCost().ToString();
            _textCoinsAmount.text = _productPartCoins.Amount.ToString();

            _goButton.SetActive(true);
        }

        private void OnLanguageChanged(LanguageManager manager)
        {
            _textTitle.text = GameCore.Instance.LanguageManager.GetTextValue(CoinsKey + _coinsUiData.KitType);
        }
    }
}
