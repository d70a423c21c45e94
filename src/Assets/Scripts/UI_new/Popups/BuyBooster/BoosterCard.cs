/*
 * Displays one card reward of a booster offer. Init stores the ProductCardData, then SetUi fills
 * in the rarity background, the localized rarity name, the count and a card word that depends on
 * the count. SetUi reads ProductCardData, so Init must run first.
 */
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.BuyBooster {

	public class BoosterCard : MonoBehaviour {

		#region Serialized fields

		[Header("UI")] [SerializeField] private Image _iconCard = default;
		[SerializeField] private TextMeshProUGUI _textCardRarity = default;
		[SerializeField] private TextMeshProUGUI _cardsCount = default;
		[SerializeField] private TextMeshProUGUI _textCard = default;

		#endregion
		
		private const string CardRarityKey = "Popup_BuyBooster_Card_Text_Rarity_";


		public RectTransform TakeCardPivot => _iconCard.rectTransform;
		public ProductCardData ProductCardData { get; private set; }

		public void Init(ProductCardData productCardData) {
			ProductCardData = productCardData;
			SetUi();
		}

		public void SetUi() {
			_iconCard.sprite = GameCore.Instance.ExpeditionManager.GetCardRewardBackgroundByRarity(ProductCardData.Rarity);
			// The key is the prefix followed by the rarity's integer value; for example, value 2
			// gives Popup_BuyBooster_Card_Text_Rarity_2.
			_textCardRarity.text = GameCore.Instance.LanguageManager.GetTextValue(CardRarityKey + (int) ProductCardData.Rarity);
			_cardsCount.text = "x " + ProductCardData.Count;
			// Helper chooses the card text key from the count and the loaded language code, and
			// that key is then localized.
			_textCard.text = GameCore.Instance.LanguageManager.GetTextValue(Helper.GetCardsText((int)ProductCardData.Count, GameCore.Instance.LanguageManager.CurrentlyLoadedCulture.languageCode)); 
		}
	}
}
