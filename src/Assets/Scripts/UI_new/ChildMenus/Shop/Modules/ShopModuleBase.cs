/*
 * Common base for shop sections, so the same section can run in the main shop or inside the
 * single-shop popup. The two-argument Init records the popup, shows the close button and sets
 * SingleShopIsAvailable before calling the subclass's Init, which reads that flag. Calling the
 * one-argument Init directly leaves the flag false.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.UI_new.Popups.SingleShop;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules
{
    public abstract class ShopModuleBase : MonoBehaviour
    {
        [Header("Single shop parameters")]
        [SerializeField]
        private GameObject _buttonClose;
        [Space(10f)]
        private PopupSingleShop _popupSingleShop;
        protected bool SingleShopIsAvailable;

        public void Init<T>(List<T> products, PopupSingleShop popupSingleShop) where T : Product
        {
            _popupSingleShop = popupSingleShop;
            _buttonClose.SetActive(true);
            SingleShopIsAvailable = true;
            Init(products);
        }

        public abstract void Init<T>(List<T> products) where T : Product;

        public void OnButtonCloseClick()
        {
            // _popupSingleShop is set only by the two-argument Init.
            _popupSingleShop.Close();
        }
    }
}
