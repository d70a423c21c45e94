/*
 * Fills one card's visuals: its icon, rarity background, cost, two-card marker, "new" marker and
 * upgrade progress. Init is the only method that sets the card data; the flat card's cache
 * callback calls it. Progress comes from upgrade data looked up by level and rarity. It shows one
 * of three states: not owned (level 1, "0 / N"), owned with upgrade data (a quantity against the
 * requirement), and owned without upgrade data ("MAX").
 */
using Assets.Scripts.Cards;
using Assets.Scripts.System.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards {
	public class MenuCardControllerShort : ConnectableObject
	{
		[Header("UI")] 
		[SerializeField] Image _imgIcon;
		[SerializeField] Image _imgBackground;
		[SerializeField] GameObject _goTwoCards;

		[SerializeField] Image _imgProgressLeft;
		[SerializeField] Image _imgProgressSlider;
		[SerializeField] Image _imgProgressRight;
        		
		[SerializeField] TextMeshProUGUI _txtCardCost;
		[SerializeField] TextMeshProUGUI _txtCardLevel;
		[SerializeField] TextMeshProUGUI _txtCardQuantity;
		[SerializeField] MultiSpriteFill _sliderQuantity;

		//Cntrols discover status
		[SerializeField] TextMeshProUGUI _newText;
		[SerializeField] Image _newTop;

		/// <summary>
		/// Position of the "new" text: the single value is used when the count is 1, the double
		/// value for any other count.
		/// </summary>
		[SerializeField] Vector2 singleCardNewTextPos;
		[SerializeField] Vector2 doubleCardNewTextPos;
        
		public CardData CardData { get; private set; }
		public UserCard UserCard { get; private set; }
		public bool CardInBattleDeck { get; set; }
		public byte CardsCount { get; private set; }
		
		/// <summary>
		/// UserCard is looked up here on its own, apart from the flat controller's lookup. The
		/// "new" marker is hidden by making it fully transparent rather than inactive, and its
		/// sprite and text position are only updated when the card is new.
		/// </summary>
		public void Init(CardData cardData, bool inBattleDeck, byte count, bool isNew) {
		    CardData = cardData;
            UserCard = GameCore.Instance.CardManager.GetUserCardDataById(CardData.Id);
	        CardInBattleDeck = inBattleDeck;
	        
		    _imgIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId(CardData.Id);
		    _imgBackground.sprite = CardGraphicDataStorage.GetCardBackGroundByRarity(cardData.Rarity);

            //Show or hide new top
            _newTop.color = isNew ? Color.white : new Color(0f, 0f, 0f, 0f);
            _newText.color = isNew ? Color.white : new Color(0f, 0f, 0f, 0f);

		    if (isNew) {
                _newTop.sprite = CardGraphicDataStorage.GetCardNewTopBackByRarity(cardData.Rarity);
                _newText.GetComponent<RectTransform>().anchoredPosition = count == 1 ? singleCardNewTextPos : doubleCardNewTextPos;
		    }
            
		    _txtCardCost.text = cardData.Cost.ToString();
		    CardsCount = count;
		    // The two-card marker shows for any count above 1.
		    _goTwoCards.SetActive(CardsCount > 1);

		    UpdateCardsProgressUi();
        }

        public void Deactivate() {
            if (!gameObject.activeSelf) return;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only toggles the marker; progress is not recalculated.
        /// </summary>
        public void AddCard() {
	        CardsCount = 2;
	        _goTwoCards.SetActive(true);
        }

        public void RemoveCard() {
	        CardsCount = 1;
	        _goTwoCards.SetActive(false);
        }

        void UpdateCardsProgressUi() {
			if (UserCard == null) {
			// A card the user does not own shows the level-1 requirement for its rarity with an
			// empty bar.
			CardUpgradingData cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(1, CardData.Rarity);
			_imgProgressLeft.sprite = UIConstants.instance._sprtProgressLeft;
			_imgProgressSlider.sprite = UIConstants.instance._sprtProgressSlider;
			_imgProgressRight.sprite = UIConstants.instance._sprtProgressLeft;
			_txtCardLevel.text = "1";
			_txtCardQuantity.text = string.Format("0 / {0}", cardUpgradingData.CardsCount);
			_sliderQuantity.fill = 0;
			}
			else {
				CardUpgradingData cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(UserCard.Level, CardData.Rarity);
				if (cardUpgradingData != null) {
					// Filled sprites show once quantity reaches the requirement. For example,
					// quantity 4 at a level needing 10 gives "4 / 10" and fill 0.4, while 12 gives
					// "12 / 10" and fill 1.2, since the ratio is not clamped here.
					if (UserCard.Quantity >= cardUpgradingData.CardsCount) {
					_imgProgressLeft.sprite = UIConstants.instance._sprtProgressFilledLeft;
					_imgProgressSlider.sprite = UIConstants.instance._sprtProgressFilledSlider;
					_imgProgressRight.sprite = UIConstants.instance._sprtProgressFilledLeft;
					}
					else {
					_imgProgressLeft.sprite = UIConstants.instance._sprtProgressLeft;
					_imgProgressSlider.sprite = UIConstants.instance._sprtProgressSlider;
					_imgProgressRight.sprite = UIConstants.instance._sprtProgressLeft;
					}

					_txtCardLevel.text = UserCard.Level.ToString();
					_txtCardQuantity.text = string.Format("{0} / {1}", UserCard.Quantity, cardUpgradingData.CardsCount);
					_sliderQuantity.fill = (float) UserCard.Quantity / cardUpgradingData.CardsCount;
				}
				else {
					_txtCardLevel.text = UserCard.Level.ToString();
					_imgProgressLeft.sprite = UIConstants.instance._sprtProgressFilledLeft;
					_imgProgressSlider.sprite = UIConstants.instance._sprtProgressFilledSlider;
					_imgProgressRight.sprite = UIConstants.instance._sprtProgressFilledLeft;
					_txtCardQuantity.text = "MAX";
					_sliderQuantity.fill = 1;
				}
			}
		}
	}
}
