/*
 * Builds the shop as a vertical list of product modules in the order that PurchasesManager
 * supplies. Each module is instantiated from its prefab, registered with the scroll extension and
 * parented under the content transform, and a free-space prefab is appended last. Buttons from
 * every module are collected so that one listener on purchasingInProgress can grey them all out
 * while a purchase is busy. That subscription is dropped before resubscribing and again on
 * destroy. On the first activation, layout groups and size fitters under the menu are destroyed
 * after one second, freezing the layout they computed by then.
 */
using UnityEngine.UI;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using System.Collections.Generic;
using System.Collections;
using System;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.External;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Shop
{
    public class MenuShop : MenuChild
    {
        [Header("Scrolling")]
        [SerializeField] private ScrollRectExtensions _scrollRectExtensions;
        
        [Header("Module prefabs")]
        [SerializeField] private GameObject _prefabModuleBoosters;
        [SerializeField] private GameObject _prefabModuleCoins;
        [SerializeField] private GameObject _prefabModuleOil;
        [SerializeField] private GameObject _prefabModulePremium;
        [SerializeField] private GameObject _prefabFreeSpace;
        
        /// <summary>
        /// Cached in SelfInit before any module is created, because GetProducts reads it.
        /// </summary>
        private PurchasesManager _purchasesManager;

        /// <summary>
        /// One-shot guard so that the layout-freezing coroutine starts only on the first
        /// activation.
        /// </summary>
        private bool layoutDisabled = false;

        /// <summary>
        /// Filled by CreateShopModule with every Button under each created module. The free-space
        /// object's buttons are never added.
        /// </summary>
        List<Button> shopModulesButtonsCollection = new List<Button>();
        /// <summary>
        /// Subscription handle disposed in CreateShopModules before resubscribing and in OnDestroy.
        /// </summary>
        IDisposable purchaseConnection;

        protected override void SelfInit()
        {
            _purchasesManager = GameCore.Instance.PurchasesManager;

            CreateShopModules();
            
            // Runs after CreateShopModules, so every module has already been passed to
            // AddScrollableObject.
            _scrollRectExtensions.Init(true);
        }

        /// <summary>
        /// Puts the content back at anchoredPosition zero. MenuChild calls this when scrolling
        /// finishes while the menu is inactive.
        /// </summary>
        protected override void ResetState()
        {
            ContentRectTransform.anchoredPosition = Vector2.zero;
        }

        public override void SetActive(bool state)
        {
            // The base call returns early when the state is unchanged. Activate and Deactivate
            // therefore run only on real changes.
            base.SetActive(state);
            if (!layoutDisabled)
            {
                if (state)
                {
                    // Set before starting the coroutine, so reactivating during the one-second
                    // wait does not start a second one.
                    layoutDisabled = true;
                    StartCoroutine(DisableLayout());
                }
            }            
        }

        private IEnumerator DisableLayout()
        {
            // Gives the layout groups and fitters one second to arrange the modules. Once they are
            // destroyed, children added later are not arranged automatically.
            yield return new WaitForSeconds(1f);
            var layouts = transform.GetComponentsInChildren<LayoutGroup>();
            foreach (var layout in layouts)
            {
                Destroy(layout);
            }
            var fitters = transform.GetComponentsInChildren<ContentSizeFitter>();
            foreach (var fitter in fitters)
            {
                Destroy(fitter);
            }
        }

        /// <summary>
        /// Maps each product type to its item class, purchase type and prefab, with the group and
        /// product types passed as the same value. Special creates nothing, and any type not listed
        /// here is skipped.
        /// </summary>
        private void CreateShopModules()
        {
            foreach (var product in _purchasesManager.GetProductsPresentationOrder())
            {
                switch (product)
                {
                    case ProductTypeEnum.Booster:
                        CreateShopModule<InternalProductBooster>(
                            PurchaseTypeEnum.Internal, 
                            ProductTypeEnum.Booster, 
                            ProductTypeEnum.Booster, 
                            _prefabModuleBoosters);
                        
                        break;
                    
                    case ProductTypeEnum.Coins:
                        CreateShopModule<InternalProduct>(
                            PurchaseTypeEnum.Internal, 
                            ProductTypeEnum.Coins, 
                            ProductTypeEnum.Coins, 
                            _prefabModuleCoins);
                        
                        break;
                        
                    case ProductTypeEnum.Oil:
                        CreateShopModule<InternalProduct>(
                            PurchaseTypeEnum.Internal, 
                            ProductTypeEnum.Oil, 
                            ProductTypeEnum.Oil, 
                            _prefabModuleOil);
                        
                        break;
                    
                    case ProductTypeEnum.Premium:
                        CreateShopModule<ExternalProduct>(
                            PurchaseTypeEnum.External, 
                            ProductTypeEnum.Premium, 
                            ProductTypeEnum.Premium, 
                            _prefabModulePremium);
                        
                        break;
                    
                    case ProductTypeEnum.Special:
                        break;
                }
            }

            // Drops any earlier subscription so that a repeated call does not leave two listeners.
            ConnectionCollection.DisconnectSafe(purchaseConnection);
            purchaseConnection = GameCore.Instance.PurchasesManager.purchasingInProgress.ListenUpdates(busy => 
            {
                // Busy true gives disabled buttons, for example while a purchase is in progress.
                var enabled = !busy;
                for (int i = 0; i < shopModulesButtonsCollection.Count; i++)
                {
                    shopModulesButtonsCollection[i].SetEnabledWithBW(enabled);
                }
            }
            );


            // Instantiated after all modules, so it sits last under the content. It is not
            // registered as scrollable.
            var goFreeSpace = Instantiate(_prefabFreeSpace);
            SetParentForModule(goFreeSpace);
        }

        void OnDestroy()
        {
            ConnectionCollection.DisconnectSafe(purchaseConnection);
        }

        /// <summary>
        /// A module without a ScrollableObject is still parented but only logs an error.
        /// </summary>
        private void AddScrollableObject(GameObject go)
        {
            var comp = go.GetComponent<ScrollableObject>();
            if (comp != null)
            {
                _scrollRectExtensions.AddScrollableObject(comp);
            }
            else
            {
                Debug.LogError("MenuShop. Can not add scrollable object.");
            }
        }

        private void CreateShopModule<T>(PurchaseTypeEnum purchaseType, ProductTypeEnum groupType, ProductTypeEnum productType, GameObject prefab) 
            where T : Product
        {
            var products = GetProducts<T>(purchaseType, groupType, productType);
            // An empty product list creates no module and adds no buttons.
            if (products.Count == 0) return;

            var moduleGo = CreateModuleGo(prefab);

            // The prefab must carry ShopModuleBase. Otherwise GetComponent returns null and Init
            // throws.
            var module = moduleGo.GetComponent<ShopModuleBase>();
            module.Init(products);

            shopModulesButtonsCollection.AddRange(moduleGo.GetComponentsInChildren<Button>());
        }

        private List<T> GetProducts<T>(PurchaseTypeEnum purchaseType, ProductTypeEnum groupType, ProductTypeEnum productType)
            where T : Product
        {
            return _purchasesManager.GetProducts<T>(purchaseType, groupType, productType);
        }

        private GameObject CreateModuleGo(GameObject prefab)
        {
            GameObject go = Instantiate(prefab);

            AddScrollableObject(go);
            SetParentForModule(go);
            
            return go;
        }
        
        private void SetParentForModule(GameObject go)
        {
            RectTransform tr = go.GetComponent<RectTransform>();

            // SetParent keeps the world position by default. Scale is then forced to one so the
            // module keeps its prefab size under the content.
            tr.SetParent(ContentRectTransform);
            tr.localScale = Vector3.one;
        }
    }
}
