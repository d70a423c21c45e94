/*
 * Runs a popup for buying a booster. OnInit copies the product, its UI data and its card list from
 * PopupBuyBoosterInitArgs, builds one card per card entry, picks background sprites by booster
 * index, and fills the name, cost and purchase-count texts. OnButtonBuy compares the player's
 * coins or premium with the cost. If the player is short, it opens a single-item shop popup;
 * otherwise it asks the purchases manager to buy and keeps the returned request id. Purchase-done
 * events carrying that id refresh the cost and count. Language changes re-read the localized name
 * and redraw each card, and both event subscriptions are removed in OnDestroy.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.SingleShop;
using SmartLocalization;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.BuyBooster
{
	public class PopupBuyBooster : PopupBase
	{
		[Header("UI")]
		[SerializeField] private Image _iconBooster;
		[SerializeField] private TextMeshProUGUI _textBoosterName;
		[SerializeField] private TextMeshProUGUI _textCost;
		[SerializeField] private TextMeshProUGUI _textBoostersBought;
		[Header("Backs")]
		[SerializeField] private Image _background;
		[SerializeField] private Image _background_2;
		[SerializeField] private Image _backgroundTop;
		[Header("Cards")]
		[SerializeField] private RectTransform _cardsPivot;
		[SerializeField] private GameObject _boosterCardPrefab;
		[SerializeField] private RectTransform _contentNode;

		private InternalProductBooster _productBooster;
		private ProductPartCards _productPartCards;
		private ProductPartUiData _uiData;
		private List<BoosterCard> _boosterCards;
		/// <summary>
		/// Holds the id from the latest BuyProduct call, starting at 0; OnProductFetched ignores
		/// purchase events that carry any other id.
		/// </summary>
		private UInt32 _requestId;

		/// <summary>
		/// The booster Index is appended to form the localization key, e.g. index 2 gives
		/// "Popup_BuyBooster_Text_Title_2".
		/// </summary>
		private const string BoosterNameKey = "Popup_BuyBooster_Text_Title_";


		public override Transform OpenAnimationTransform()
		{
			return _contentNode;
		}

		public void OnButtonBuy()
		{
			// Taps are ignored while a purchase is in progress, so a second request is not started
			// on top of it.
			if (GameCore.Instance.PurchasesManager.purchasingInProgress.value)
			{
				return;
			}

			// Currencies other than Coins and Premium leave the balance at 0, so any cost above 0
			// sends the player to the shop popup.
			var inAppCurrency = 0u;
			switch (_productBooster.Currency)
			{
				case ProductCurrencyTypeEnum.Coins:
					inAppCurrency = GameCore.Instance.UserStorage.Coins;
					break;
				case ProductCurrencyTypeEnum.Premium:
					inAppCurrency = GameCore.Instance.UserStorage.Premium;
					break;
			}

			// Example: 80 coins against a cost of 100 opens PopupSingleShop with the booster's
			// currency and the 100 cost instead of buying.
			if (inAppCurrency < _productBooster.GetProductCost())
			{
				GameCore.Instance.Analytics.AddCallPlace("PopupBuyResources");
				var args = new PopupSingleShopInitArgs(_productBooster.Currency, true, _productBooster.GetProductCost());
				GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(args);
				return;
			}

			_requestId = GameCore.Instance.PurchasesManager.BuyProduct(_productBooster.Id, _productBooster.PurchaseType);

			// A zero id means no request was started, so nothing is logged as a purchase.
			if (_requestId == 0)
			{
				return;
			}

			GameCore.Instance.Analytics.LogPurchaseDone(_productBooster.ProductType.ToString(), _productBooster.Id);
		}

		protected override void OnInit(PopupInitArgs args)
		{
			if (args is PopupBuyBoosterInitArgs initArgs)
			{
				// The list must exist before SetUiData, because CreateBoosterCard adds to it and
				// OnLanguageChanged iterates it.
				_boosterCards = new List<BoosterCard>(3);
				_productBooster = initArgs.ProductBooster;
				_productPartCards = initArgs.ProductPartCards;
				_uiData = initArgs.UiData;
				SetUiData(initArgs);
				GameCore.Instance.PurchasesManager.Changed += OnPurchasesManagerChanged;

				GameCore.Instance.Analytics.AddCallPlace("MenuShop");
				GameCore.Instance.Analytics.LogPurchaseInfoShow(ProductTypeEnum.Booster.ToString());
			}

			// Subscribed whatever the args type; OnDestroy removes it.
			GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
		}

		protected override void SelfClose()
		{
			// Clear only drops the references; the card objects stay under _cardsPivot.
			_boosterCards.Clear();
			GameCore.Instance.Analytics.LogPurchaseInfoClose(ProductTypeEnum.Booster.ToString());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
			GameCore.Instance.PurchasesManager.Changed -= OnPurchasesManagerChanged;
		}

		private void SetUiData(PopupBuyBoosterInitArgs e)
		{
			for (int i = 0; i < _productPartCards._cards.Count; i++)
			{
				CreateBoosterCard(_productPartCards._cards[i]);
			}

			// When no entry matches, GetBoosterBacks logs an error and the images keep their
			// current sprites.
			var backs = GetBoosterBacks(_productBooster.Index);
			if (backs != null)
			{
				_background.sprite = backs.SpriteBackground;
				_background_2.sprite = backs.SpriteBackground;
				_backgroundTop.sprite = backs.SpriteBackgroundTop;
			}

			_iconBooster.sprite = _uiData.Icon;

			// The handler ignores its argument, so null is passed. It runs after the cards are
			// created so that SetUi reaches each of them.
			OnLanguageChanged(null);
			_textCost.text = _productBooster.GetProductCost().ToString();
			_textBoostersBought.text = GameCore.Instance.UserStorage.GetBoosterPurchasesCount(_productBooster.Index).ToString();
		}

		private void CreateBoosterCard(ProductCardData cardData)
		{
			var go = Instantiate(_boosterCardPrefab);
			var rt = go.GetComponent<RectTransform>();
			// SetParent keeps the world position by default, which can change the local scale, so
			// the scale is reset to 1 afterwards.
			rt.SetParent(_cardsPivot);
			rt.localScale = Vector3.one;
			var card = go.GetComponent<BoosterCard>();
			card.Init(cardData);
			_boosterCards.Add(card);
		}

		private BoosterBacks GetBoosterBacks(uint boosterIndex)
		{
			// A linear search returns the first entry whose BoosterIndex matches, so a later
			// duplicate index is never used.
			var backs = UIConstants.instance.boosterBacks;
			for (var i = 0; i < backs.Length; i++)
			{
				if (backs[i].BoosterIndex == boosterIndex)
				{
					return backs[i];
				}
			}

			Debug.LogError("PopupBuyBooster. Can not find booster's backs by booster index: " + boosterIndex);
			return null;
		}

		private void OnPurchasesManagerChanged(object sender, PurchasesManagerEventArgs e)
		{
			// Only ProductPurchaseDone is handled; every other event type falls through and is
			// ignored.
			switch (e.EventType)
			{
				case PurchasesManagerEventType.ProductPurchaseDone:
					OnProductFetched(e);
					break;
			}
		}

		private void OnProductFetched(PurchasesManagerEventArgs e)
		{
			if (_requestId != e.RequestId)
			{
				return;
			}

			// A failed purchase leaves the texts as they were; on success, the cost and the
			// purchase count are read again from the product and the user storage.
			if (e.Successful)
			{
				_textCost.text = _productBooster.GetProductCost().ToString();
				_textBoostersBought.text = GameCore.Instance.UserStorage.GetBoosterPurchasesCount(_productBooster.Index).ToString();
			}
		}

		private void OnLanguageChanged(LanguageManager manager)
		{
			_textBoosterName.text = GameCore.Instance.LanguageManager.GetTextValue(BoosterNameKey + _productBooster.Index);
			foreach (var boosterCard in _boosterCards)
			{
				boosterCard.SetUi();
			}
		}
	}

	/// <summary>
	/// Bundles the product, its UI data and its card list, which OnInit copies into the popup's
	/// fields.
	/// </summary>
	public class PopupBuyBoosterInitArgs : PopupInitArgs
	{
		public readonly InternalProductBooster ProductBooster;
		public readonly ProductPartUiData UiData;
		public readonly ProductPartCards ProductPartCards;

		public PopupBuyBoosterInitArgs(InternalProductBooster productBooster, ProductPartUiData uiData, ProductPartCards productPartCards)
		{
			ProductBooster = productBooster;
			UiData = uiData;
			ProductPartCards = productPartCards;
		}
	}

	/// <summary>
	/// Entries come from UIConstants.instance.boosterBacks, and GetBoosterBacks matches them
	/// against the booster's Index.
	/// </summary>
	[Serializable]
	public class BoosterBacks
	{
		[SerializeField] private uint _boosterIndex;
		[SerializeField] private Sprite _spriteBackground;
		[SerializeField] private Sprite _spriteBackgroundTop;

		public uint BoosterIndex => _boosterIndex;
		public Sprite SpriteBackground => _spriteBackground;
		public Sprite SpriteBackgroundTop => _spriteBackgroundTop;
	}
}
