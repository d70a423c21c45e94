/*
 * Runs a popup for buying a resource product. OnInit stores the product, its currency part and its
 * UI data from PopupBuyResourcesInitArgs, sets _singleShop to true, and fills the icon, cost,
 * backgrounds and localized description. OnButtonBuy checks the balance against the cost and opens
 * the single-item shop when the player is short. It refuses oil purchases that would pass the oil
 * cap, then asks the purchases manager to buy and keeps the request id. When a ProductPurchaseDone
 * event carries that id, the popup blocks further taps and closes, after a delay for coin
 * products.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.SingleShop;
using SmartLocalization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.BuyResources
{
	public class PopupBuyResources : PopupBase
	{
		[Header("UI")]
		[SerializeField] private Image _iconResource;
		[SerializeField] private Image _iconPurchaseCurrency;
		[SerializeField] private TextMeshProUGUI _textDescription;
		[SerializeField] private TextMeshProUGUI _textCost;
		[Space(5)]
		[SerializeField] private Image _imageBackground;
		[SerializeField] private Image _imageBackgroundDescription;
		[SerializeField] private RectTransform _contentNode;

		private IProduct _product;
		private ProductPartCurrency _productPart;
		private ProductPartUiData _uiData;
		private UInt32 _requestIndex;
		private Boolean _singleShop;
		/// <summary>
		/// Set once a matching purchase completes; while it is true, OnButtonBuy returns at once.
		/// </summary>
		public Boolean waitForCoinsCollected;

		/// <summary>
		/// Formatted with the product type and the kit type as integers, e.g. 3 and 1 give
		/// "Popup_BuyResources_Text_Description_3_1".
		/// </summary>
		private const string DescriptionTextKey = "Popup_BuyResources_Text_Description_{0}_{1}";


		public override Transform OpenAnimationTransform()
		{
			return _contentNode;
		}

		public void OnButtonBuy()
		{
			if (waitForCoinsCollected)
			{
				return;
			}

			// The balance check runs only when _singleShop is set; OnInit sets it to true.
			if (_singleShop)
			{
				var inAppCurrency = GetUsersCurrencyCount();

				if (inAppCurrency < _product.GetProductCost())
				{
					GameCore.Instance.Analytics.AddCallPlace("PopupBuyResources");
					var args = new PopupSingleShopInitArgs(_product.Currency, true, _product.GetProductCost());
					GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(args);
					return;
				}
			}

			if (_product.ProductType == ProductTypeEnum.Oil)
			{
				// Reads the first product part as the currency part that carries the amount of oil
				// bought.
				var productPart = _product.ProductParts[0] as ProductPartCurrency;
				// Example: with 90 oil, a cap of 100 and a pack of 20, the total 110 is over the
				// cap, so a message popup is shown whose OK action closes this popup.
				if (GameCore.Instance.UserStorage.Oil + productPart.Amount > GameCore.Instance.UserStorage.OilMaxValue)
				{
					GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(MessageConsts.MenuShop_CantBuyTooMuch_Oil, MessageConsts.Button_Ok, Close));
					return;
				}
			}

			_requestIndex = GameCore.Instance.PurchasesManager.BuyProduct(_product.Id, _product.PurchaseType);

			// A zero id means no request was started, so the popup closes without logging a
			// purchase.
			if (_requestIndex == 0)
			{
				Close();
			}
			else
			{
				GameCore.Instance.Analytics.LogPurchaseDone(_product.ProductType.ToString(), _product.Id);
			}
		}

		protected override void OnInit(PopupInitArgs args)
		{
			if (args is PopupBuyResourcesInitArgs initArgs)
			{
				_product = initArgs.Product;
				_productPart = initArgs.ProductPart;
				_uiData = initArgs.UiData;
				_singleShop = true;
				SetUiData(initArgs);
				GameCore.Instance.PurchasesManager.Changed += OnPurchasesManagerChanged;
				GameCore.Instance.Analytics.LogPurchaseInfoShow(_product.ProductType.ToString());
			}

			// Subscribed whatever the args type; OnDestroy removes it along with the purchases
			// handler.
			GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
		}

		protected override void SelfClose()
		{
			GameCore.Instance.Analytics.LogPurchaseInfoClose(_product.ProductType.ToString());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
			GameCore.Instance.PurchasesManager.Changed -= OnPurchasesManagerChanged;
		}

		private void SetUiData(PopupBuyResourcesInitArgs e)
		{
			OnLanguageChanged(null);

			// Without an icon, the image keeps its existing sprite and enabled state.
			if (_uiData.Icon != null)
			{
				_iconResource.sprite = _uiData.Icon;
				_iconResource.enabled = true;
			}
			_textCost.text = _product.GetProductCost().ToString();

			_imageBackground.sprite = e.Background;
			_imageBackgroundDescription.sprite = e.BackgroundDescription;
			_imageBackgroundDescription.color = e.BackgroundDescriptionColor;
			_iconPurchaseCurrency.sprite = e.IconPurchaseCurrency;
		}

		private void OnPurchasesManagerChanged(object sender, PurchasesManagerEventArgs e)
		{
			switch (e.EventType)
			{
				case PurchasesManagerEventType.ProductPurchaseDone:
					OnResourceFetched(e);
					break;
			}
		}

		private void OnResourceFetched(PurchasesManagerEventArgs e)
		{
			if (_requestIndex != e.RequestId)
			{
				return;
			}

			// Runs whether or not e.Successful is set.
			if (_singleShop)
			{
				waitForCoinsCollected = true;
				// Coin products wait 1.2 seconds before closing; any other group closes at once.
				if (_product.GroupType == ProductTypeEnum.Coins)
				{
					CloseWithDelay(1.2f);
				}
				else
				{
					Close();
				}
			}
		}

		private UInt32 GetUsersCurrencyCount()
		{
			var storage = GameCore.Instance.UserStorage;
			// Any other currency counts as 0, so a nonzero cost sends the player to the shop.
			switch (_product.Currency)
			{
				case ProductCurrencyTypeEnum.Coins:
					return storage.Coins;
				case ProductCurrencyTypeEnum.Premium:
					return storage.Premium;
				default:
					return 0;
			}
		}

		private void OnLanguageChanged(LanguageManager manager)
		{
			// The key depends on both the product type and the part's KitType, so each pack size
			// can have its own description.
			_textDescription.text = GameCore.Instance.LanguageManager.GetTextValue(String.Format(DescriptionTextKey, (Int32)_product.ProductType, (Int32)_productPart.KitType));
		}
	}

	/// <summary>
	/// Carries the product, its currency part, its UI data, the background sprites, the description
	/// tint and the currency icon that SetUiData applies.
	/// </summary>
	public class PopupBuyResourcesInitArgs : PopupInitArgs
	{
		public IProduct Product;
		public ProductPartCurrency ProductPart;
		public ProductPartUiData UiData;
		public Sprite Background;
		public Sprite BackgroundDescription;
		public Sprite IconPurchaseCurrency;
		public Color BackgroundDescriptionColor;
		public Boolean SingleShop;

		public PopupBuyResourcesInitArgs(IProduct product, ProductPartCurrency productPart, ProductPartUiData uiData, Sprite back, Sprite backDescription, Sprite iconPurchaseCurrency,
			Color backgroundDescriptionColor, bool singleShop)
		{
			Product = product;
			ProductPart = productPart;
			UiData = uiData;
			Background = back;
			BackgroundDescription = backDescription;
			IconPurchaseCurrency = iconPurchaseCurrency;
			BackgroundDescriptionColor = backgroundDescriptionColor;
			SingleShop = singleShop;
		}
	}
}
