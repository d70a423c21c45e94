/*
 * Shows oil, maximum oil, coins and premium currency in the top HUD and handles taps on its icons
 * and plus buttons. Awake binds each resource cell to its icon, spawning a particle effect when a
 * value rises. It also raises the panel's canvas order while a shop popup is on top. Plus buttons
 * open the single-item shop for the tapped resource. Icons open or close a resource hint popup,
 * and any left mouse press closes that hint.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.System.UserData;
using Assets.Scripts.UI_new.Popups.ResourceHint;
using Assets.Scripts.UI_new.Popups.SingleShop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;

namespace Assets.Scripts.UI_new.MenuMain
{
    public class TopPanelController : ConnectableObject {

        [SerializeField] private bool _canShowHints = false;
        
        [SerializeField] private Canvas _resourceGroup;
        [SerializeField] public HudResourceIcon _oilIcon;              
        [SerializeField] public HudResourceIcon _oilMaxIcon;              
        [SerializeField] public HudResourceIcon _goldIcon;                  
        [SerializeField] public HudResourceIcon _premiumIcon;

        private PopupResourceHint _popupResourceHint;

        private void Awake()
        {
            UserStorage u = GameCore.Instance.UserStorage;
            ConnectionResourceView(_oilIcon, u._oil);
            ConnectionResourceView(_oilMaxIcon, u._oilMaxValue);
            ConnectionResourceView(_goldIcon, u._coins);
            ConnectionResourceView(_premiumIcon, u._premium);

            var icons = new[] {_oilIcon, _oilMaxIcon, _goldIcon, _premiumIcon};

            // True while the top popup carries the IsShopPopup flag.
            var hasPopup = GameCore.Instance.PopupManager.topPopup.Select(p => p != null && (p.flags & UI_new.Popups.PopupFlags.IsShopPopup) != 0  );

            collect = hasPopup.Bind(visible => {
                // While a shop popup is on top, the resource group draws at the higher sorting
                // order and the plus buttons are hidden.
                _resourceGroup.sortingOrder = visible ? 2950 : 1020;
                foreach (var i in icons) i.plusButton.SetActiveSafe(!visible);
            });
        }

        private void ConnectionResourceView(HudResourceIcon view, Cell<int> resource)
        {
            // BufferBind passes the new and the previous value, so the effect spawns only on an
            // increase; each effect is destroyed after 3 seconds.
            collect = resource.BufferBind((count, prev) =>
            {
                view.count.text = count.ToString();
                if (count > prev)
                {
                    var pSystem = Instantiate(view.changedPrefabSpawn, view.iconTransform);
                    Destroy(pSystem.gameObject, 3);
                }
            });
        }

        private void Update()
        {
            // Any left press or touch closes the hint that this panel opened.
            if (Input.GetMouseButtonDown (0))
            {
                ClosePopup();
            }
        }

        public void OnButtonResourceAddClick(int resourceTypeId)
        {
            // Only oil, coins and premium map to a product; any other id returns without logging
            // or opening a shop.
            var resourceType = (ResourceTypeEnum) resourceTypeId;
            ProductTypeEnum productTypeEnum = ProductTypeEnum.Unknown;
            switch (resourceType) {
                case ResourceTypeEnum.Oil:
                    productTypeEnum = ProductTypeEnum.Oil;
                    break;
                case ResourceTypeEnum.Coins:
                    productTypeEnum = ProductTypeEnum.Coins;
                    break;
                case ResourceTypeEnum.Premium:
                    productTypeEnum = ProductTypeEnum.Premium;
                    break;
                default: return;
            }

            GameCore.Instance.Analytics.AddCallPlace("TopPanel");
            GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(new PopupSingleShopInitArgs(productTypeEnum, false, 0));
        }
        public void OnIconResourceClick(int resourceTypeId)
        {
            if (_canShowHints)
            {
                PopupResourceHint popupResourceHint =
                    GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupResourceHint>();

                // Tapping the icon of the hint that is already open closes it. Tapping another
                // resource closes the current hint and opens one for the new resource.
                bool onThePopupResourceHintsAlreadyExist = popupResourceHint != null &&
                                                           (int) popupResourceHint.resourceType == resourceTypeId;

                // ClosePopup closes only the hint that this panel created, not a hint found by
                // GetFirstPopupOfType.
                ClosePopup();

                if (!onThePopupResourceHintsAlreadyExist)
                {
                    _popupResourceHint =
                        GameCore.Instance.PopupManager.CreatePopup<PopupResourceHint>(
                            new PopupResourceHintInitArgs((ResourceTypeEnum) resourceTypeId));
                }
            }
        }
        private void ClosePopup()
        {
            if (_popupResourceHint != null)
            {
                _popupResourceHint.AnimatedClose();
                _popupResourceHint = null;
            }
        }
    }
}
