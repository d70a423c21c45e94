/*
 * Builds the boosters section of the shop. Init takes the product list, orders it by Index and
 * creates one prefab instance under _content for each of the first three boosters. Each instance's
 * ProductBoosterController is initialised with its booster and with the UI data that the purchases
 * manager returns for the booster's first product part. That first part must be a
 * ProductPartCards.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Boosters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Boosters
{
    public class ShopModuleBoosters : ShopModuleBase
    {
        private List<ProductBoosterController> _boosterControllers;
        private List<InternalProductBooster> _boosters;

        [Header("UI")]
        [SerializeField]
        private RectTransform _content;

        [Header("Data")]
        [SerializeField]
        private GameObject _boosterPrefab;

        /// <summary>
        /// Cap on shown boosters: with five products, only the three with the lowest Index values
        /// get a slot.
        /// </summary>
        private const int MaxBoostersCount = 3;

        public override void Init<T>(List<T> products)
        {
            _boosters = products as List<InternalProductBooster>;
            // Sorts ascending by Index. The comparer is negative when booster1 should come first,
            // so Index 0 lands before Index 2 (0 - 2 = -2).
            _boosters.Sort((booster1, booster2) => (int) booster1.Index - (int) booster2.Index);
            _boosterControllers = new List<ProductBoosterController>();

            InitBoosterControllers();
        }

        private ProductBoosterController CreateBoosterController()
        {
            var go = Object.Instantiate(_boosterPrefab);
            var rectTransform = go.GetComponent<RectTransform>();
            // SetParent keeps world scale by default, so the scale is reset to one afterwards to
            // match the parent.
            rectTransform.SetParent(_content);
            rectTransform.localScale = Vector3.one;

            var controller = go.GetComponent<ProductBoosterController>();
            _boosterControllers.Add(controller);

            return controller;
        }

        private void InitBoosterControllers()
        {
            for (var i = 0; i < _boosters.Count && i < MaxBoostersCount; i++)
            {
                // The slot is created before the UI data lookup. A booster without UI data
                // therefore still gets an instance, but its controller's Init is never called.
                var controller = CreateBoosterController();
                var productPart = _boosters[i].ProductParts[0] as ProductPartCards;
                var boosterUiData = GameCore.Instance.PurchasesManager.GetProductPartUiData(productPart.Type,
                    productPart.KitType);
                if (boosterUiData != null)
                {
                    controller.Init(_boosters[i], boosterUiData);
                }
            }
        }
    }
}
