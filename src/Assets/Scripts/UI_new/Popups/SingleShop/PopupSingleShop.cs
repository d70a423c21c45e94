/*
 * Shows a popup that sells one kind of product, chosen from an inspector-configured list of shop
 * entries by product type, currency type or resource type, in that priority. OnInit finds the
 * entry and sets an optional localized title. It then calls the generic CreateShopModule through
 * reflection, so the product list is fetched with the entry's product class, and logs a show
 * event. If no products come back, it shows an "unavailable" message and closes at the end of the
 * frame; otherwise it instantiates the module prefab under a pivot and rebuilds the layout two
 * frames later. When a required amount is given, Update polls the matching storage balance each
 * frame and closes once the amount is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules;
using Assets.Scripts.UI_new.Popups.Message;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.SingleShop
{
    public class PopupSingleShop : PopupBase
    {
        [SerializeField]
        private TextMeshProUGUI _textTitle;
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private RectTransform _shopModulePivot;
        /// <summary>
        /// Searched linearly by the GetSingleShopData overloads; the first entry whose field
        /// matches wins, so a later duplicate is never used.
        /// </summary>
        [SerializeField] private SingleShopData[] _singleShopDataSet;

        /// <summary>
        /// Stays null when OnInit found no matching entry; SelfClose checks this before logging.
        /// </summary>
        private SingleShopData _singleShopData;
        /// <summary>
        /// Amount the player needs; zero turns off the auto-close check in Update, and OnInit sets
        /// it only after an entry was found.
        /// </summary>
        private uint requiredResourceCount_;
        
        protected override void OnInit(PopupInitArgs args)
        {
            var initArgs = args as PopupSingleShopInitArgs;
            if (initArgs != null)
            {
                // Only the first non-None selector is used, in the order product, currency,
                // resource; each init-args constructor fills just one of them.
                if (initArgs.ProductType != ProductTypeEnum.None)
                {
                    _singleShopData = GetSingleShopData(initArgs.ProductType);
                }
                else if (initArgs.CurrencyType != ProductCurrencyTypeEnum.None)
                {
                    _singleShopData = GetSingleShopData(initArgs.CurrencyType);
                }
                else if (initArgs.ResourceType != ResourceTypeEnum.None)
                {
                    _singleShopData = GetSingleShopData(initArgs.ResourceType);
                }

                // Also reached when all three selectors are None, since no lookup ran then.
                if (_singleShopData == null)
                {
                    Close();
                    return;
                }

                requiredResourceCount_ = initArgs.RequiredNumber;
               
                if (initArgs.NeedToShowTitle)
                {
                    var title = GameCore.Instance.LanguageManager.GetTextValue("Popup_SingleShop_Title");
                    // The base text is a format string whose slot is filled by a second key built
                    // from the numeric product type, e.g. an enum value of 2 gives the key
                    // "Popup_SingleShop_Title_Resource_2".
                    title = string.Format(title, GameCore.Instance.LanguageManager.GetTextValue($"Popup_SingleShop_Title_Resource_{(int)_singleShopData.ProductType}"));
                    _textTitle.text = title;
                }
                else
                {
                    _textTitle.text = string.Empty;
                }

                // The product class is known only at runtime from the entry, so MakeGenericMethod
                // binds T to it; a type that does not derive from Product fails the T : Product
                // constraint and makes MakeGenericMethod throw.
                var method = GetType().GetMethod("CreateShopModule", BindingFlags.Instance | BindingFlags.NonPublic);
                method = method.MakeGenericMethod(_singleShopData.Type);
                // Argument order must match CreateShopModule's parameters: purchase type, product
                // type, prefab.
                method.Invoke(this, new object[] {_singleShopData.PurchaseType, _singleShopData.ProductType, _singleShopData.Prefab});

                GameCore.Instance.Analytics.LogShopSingleShow(_singleShopData.ProductType.ToString());
            }
        }

        public override Transform OpenAnimationTransform()
        {
            return _content;
        }

        protected override void SelfClose()
        {
            // Nothing is logged when OnInit found no matching shop data.
            if (_singleShopData == null)
            {
                return;
            }
            GameCore.Instance.Analytics.LogShopSingleClose(_singleShopData.ProductType.ToString());
        }

        /// <summary>
        /// Maps a product type to the user's stored balance; any other type returns 0, so a
        /// required amount for it never triggers the auto-close.
        /// </summary>
        public static uint CurrentResourceFromProductType(ProductTypeEnum type)
        {
            switch (type)
            {
                case ProductTypeEnum.Coins:
                    return GameCore.Instance.UserStorage.Coins;
                case ProductTypeEnum.Oil:
                    return GameCore.Instance.UserStorage.Oil;
                case ProductTypeEnum.Premium:
                    return GameCore.Instance.UserStorage.Premium;
                default:
                    return 0;
            }
        }

        void Update()
        {
            // Lets the popup close itself once the balance reaches the target, e.g. with 500
            // required coins it closes on the first frame Coins is at least 500.
            if (requiredResourceCount_ > 0)
            {
                if (CurrentResourceFromProductType(_singleShopData.ProductType) >= requiredResourceCount_)
                {
                    Close();
                    // Zeroing stops Close from being called again on later frames.
                    requiredResourceCount_ = 0;
                }
            }
        }
        
        /// <summary>
        /// Each overload returns the first entry matching its key, or logs an error and returns
        /// null, which makes OnInit close the popup.
        /// </summary>
        private SingleShopData GetSingleShopData(ProductTypeEnum productType)
        {
            for (int i = 0; i < _singleShopDataSet.Length; i++)
            {
                if (_singleShopDataSet[i].ProductType == productType)
                {
                    return _singleShopDataSet[i];
                }
            }

            Debug.LogError($"PopupSingleShop. Can not find shop data by product type: {productType}");
            return null;
        }
        
        private SingleShopData GetSingleShopData(ProductCurrencyTypeEnum currency)
        {
            for (int i = 0; i < _singleShopDataSet.Length; i++)
            {
                if (_singleShopDataSet[i].Currency == currency)
                {
                    return _singleShopDataSet[i];
                }
            }

            Debug.LogError($"PopupSingleShop. Can not find shop data by currency type: {currency}");
            return null;
        }
        
        private SingleShopData GetSingleShopData(ResourceTypeEnum resourceType)
        {
            for (int i = 0; i < _singleShopDataSet.Length; i++)
            {
                if (_singleShopDataSet[i].ResourceType == resourceType)
                {
                    return _singleShopDataSet[i];
                }
            }

            Debug.LogError($"PopupSingleShop. Can not find shop data by resource type: {resourceType}");
            return null;
        }
        
        private void CreateShopModule<T>(PurchaseTypeEnum purchaseType, ProductTypeEnum productType, GameObject prefab) where T : Product
        {
            // The product type is passed as both the group and the product filter of the purchases
            // manager.
            var products = GetProducts<T>(purchaseType, productType, productType);
            if (products.Count == 0)
            {
                GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(MessageConsts.ResourceIsUnavailable, MessageConsts.Button_Ok, null));
                // Close is deferred to the end of the frame through CloseWithDelay instead of
                // being called while OnInit is still running.
                StartCoroutine(CloseWithDelay());
                return;
            }
            
            var go = CreateModuleGo(prefab);
            var module = go.GetComponent<ShopModuleBase>();
            // The module gets the fetched products and this popup.
            module.Init(products, this);
            
            StartCoroutine(UpdateContentSize());
        }

        private List<T> GetProducts<T>(PurchaseTypeEnum purchaseType, ProductTypeEnum groupType, ProductTypeEnum productType) where T : Product
        {
            return GameCore.Instance.PurchasesManager.GetProducts<T>(purchaseType, groupType, productType);
        }

        private GameObject CreateModuleGo(GameObject prefab)
        {
            var go = Instantiate(prefab);
            var rectTransform = go.GetComponent<RectTransform>();

            rectTransform.SetParent(_shopModulePivot);
            rectTransform.localScale = Vector3.one;
            rectTransform.anchoredPosition = Vector2.zero;
            
            return go;
        }

        /// <summary>
        /// Waits for two end-of-frame points after the module is instantiated, then forces a
        /// rebuild of the content rect.
        /// </summary>
        private IEnumerator UpdateContentSize()
        {
            for (var i = 0; i < 2; i++)
            {
                yield return new WaitForEndOfFrame();
            }
            
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }
        
        private IEnumerator CloseWithDelay()
        {
            yield return new WaitForEndOfFrame();
            
            Close();
        }
    }
}
