/*
 * Displays one booster offer: a localized title chosen by kit type, an optional icon, the current
 * cost and an active buy button. Init stores the booster and its UI data, fills the UI, then
 * subscribes to purchase and language change events, which OnDestroy unsubscribes. The cost text
 * is rebuilt after each successful purchase. The buy click opens the booster purchase popup with
 * the booster, its UI data and the booster's first product part.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.UI_new.Popups.BuyBooster;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using SmartLocalization;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Boosters
{
    public class ProductBoosterController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private TextMeshProUGUI _textTitle;
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _textCost;
        [SerializeField] private GameObject _goButton;

        private InternalProductBooster _booster;
        private ProductPartUiData _boosterUiData;
        
        /// <summary>
        /// The kit type is appended to this prefix to form the title key.
        /// </summary>
        private const string BoosterKey = "Menu_Shop_Module_Boosters_Text_BoosterName_";
        
        private void OnDestroy()
        {
            // Unsubscribing is paired with the subscriptions made in Init.
            GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
            
            GameCore.Instance.PurchasesManager.Changed -= OnPurchasesManagerChanged;
        }

        public void Init(InternalProductBooster booster, ProductPartUiData boosterUiData)
        {
            _booster = booster;
            _boosterUiData = boosterUiData;

            UpdateUi();
            
            GameCore.Instance.PurchasesManager.Changed += OnPurchasesManagerChanged;
            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
        }
     
        public void OnButtonBuyClick()
        {
            GameCore.Instance.PopupManager.CreatePopup<PopupBuyBooster>(
                new PopupBuyBoosterInitArgs(_booster, _boosterUiData, _booster.ProductParts[0] as Assets.Scripts.System.Purchases.Products.ProductParts.ProductPartCards));
        }

        private void UpdateUi()
        {
            // Reuses the language handler to set the title. The handler ignores its argument, so
            // passing null is harmless.
            OnLanguageChanged(null);
            
            // With no icon, the image keeps its prefab state.
            if (_boosterUiData.Icon != null)
            {
                _icon.sprite = _boosterUiData.Icon;
                _icon.enabled = true;
            }
            
            _textCost.text = (_booster.GetProductCost()).ToString();
            _goButton.SetActive(true);
        }

        private void OnPurchasesManagerChanged(object sender, PurchasesManagerEventArgs e)
        {
            var eventType = e.EventType;
            switch (eventType)
            {
                // Only successful ProductPurchaseDone events update the cost. Every other event
                // type is ignored.
                case PurchasesManagerEventType.ProductPurchaseDone:
                       if (e.Successful)
                           _textCost.text = _booster.GetProductCost().ToString();
                       break;
            }
        }
        
        private void OnLanguageChanged(LanguageManager manager)
        {
            // Rebuilds the key from the current kit type on every language change, so the title
            // follows the active language.
            _textTitle.text = GameCore.Instance.LanguageManager.GetTextValue($"{BoosterKey}{_boosterUiData.KitType}");
        }
    }

}
