/*
 * Sizes and lays out the battle deck panel and drives its three deck-selection buttons and its
 * card-count label. UpdateSizeAndPos turns the card count into rows of four. It tweens the panel
 * and its background to heights that leave room for a top decoration and a clear button. Cards are
 * anchored at the top-left corner, so the base class places them with negative Y offsets. Deck
 * button clicks are forwarded to the card manager, and ChangeDeckButtonState swaps animator flags
 * and sprites so that only the chosen button looks selected.
 */
using System.Collections.Generic;
using Assets.Scripts.Tutor;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Decks {
	public class BattleDeckController : DeckController {
		private const string AnimatorKeyDeckSelected = "Selected";

		[Header("Info")]
		[SerializeField] private TextMeshProUGUI _txtCardsInDeck;
		[Header("Animation")]
		[SerializeField] private Animator _animatorButtonDeck1;
        [SerializeField] private Animator _animatorButtonDeck2;
        [SerializeField] private Animator _animatorButtonDeck3;
        [Header("Sprites and images")]
        [SerializeField] private Image _deckButton1Image;
        [SerializeField] private Image _deckButton2Image;
        [SerializeField] private Image _deckButton3Image;
		[SerializeField] private Sprite _deckButtonDefaultSprite;
		[SerializeField] private Sprite _deckButtonSelectedSprite;
        [Header("Deck params")]
        [SerializeField] private float _topDecorHeight = 120f;
        [SerializeField] private float _buttonClearHeight = 120f;

        /// <summary>
        /// 99 matches no button case, so the first ChangeDeckButtonState call only selects a button
        /// and has nothing to deselect.
        /// </summary>
        byte _currentDeckIndex = 99;

        public override void UpdateSizeAndPos(float topShift, List<MenuCardControllerFlat> cards) {
			// Rows of four are rounded up: 30 cards give ceil(7.5) = 8 rows. With the field
			// defaults the panel target is 120 + 150 + 120 + (356.2 + 30) * 8 + 30 = 3509.6. The
			// background target leaves out the top decoration, so it is 3389.6.
			var mod = Mathf.Ceil((float)cards.Count / 4);
            _NewRectTransformSize = _topDecorHeight + Header + _buttonClearHeight + (MenuCardHeight + VertSpaceBetweenCards) * mod + 30;
            _NewBackSize = Header + _buttonClearHeight + (MenuCardHeight + VertSpaceBetweenCards) * mod + 30;

			// Both tweens use the game object as their id, so killing by that id stops any resize
			// still running from an earlier call before the new targets are applied.
			DG.Tweening.DOTween.Kill(gameObject);

			DG.Tweening.DOTween.Kill(gameObject);
			DOTween.To(() => RectTransform.sizeDelta, x => { RectTransform.sizeDelta = x; }, new Vector2 (RectTransform.sizeDelta.x, _NewRectTransformSize), 0.3f)
				.SetEase(Ease.InOutSine)
				.OnComplete(() => {
					NeedToUpdateDeckPos = false;
				})
				.SetId(gameObject);

			DOTween.To(() => Background.sizeDelta, x => { Background.sizeDelta = x; }, new Vector2 (Background.sizeDelta.x, _NewBackSize), 0.3f).SetEase(Ease.InOutSine)
				.OnComplete(() => {
					NeedToUpdateBackPos = false;
				})
				.SetId(gameObject);

            // The flags stay true while the tweens run, and each flag is cleared by its own
            // tween's OnComplete.
            NeedToUpdateDeckPos = true;
			NeedToUpdateBackPos = true;
		}

        /// <summary>
        /// The new button is selected before the previous one is cleared. An index outside 0–2
        /// selects nothing, but it still deselects the old button and is stored.
        /// </summary>
        public void ChangeDeckButtonState(byte deckIndex)
        {
            if (deckIndex == _currentDeckIndex) return;
            switch (deckIndex)
            {
                case 0:
                    _animatorButtonDeck1.SetBool(AnimatorKeyDeckSelected, true);
                    _deckButton1Image.sprite = _deckButtonSelectedSprite;
                break;
                case 1:
                    _animatorButtonDeck2.SetBool(AnimatorKeyDeckSelected, true);
                    _deckButton2Image.sprite = _deckButtonSelectedSprite;
                break;
                case 2:
                    _animatorButtonDeck3.SetBool(AnimatorKeyDeckSelected, true);
                    _deckButton3Image.sprite = _deckButtonSelectedSprite;
                break;
            }
            switch (_currentDeckIndex)
            {
                case 0:
                    _animatorButtonDeck1.SetBool(AnimatorKeyDeckSelected, false);
                    _deckButton1Image.sprite = _deckButtonDefaultSprite;
                break;
                case 1:
                    _animatorButtonDeck2.SetBool(AnimatorKeyDeckSelected, false);
                    _deckButton2Image.sprite = _deckButtonDefaultSprite;
                break;
                case 2:
                    _animatorButtonDeck3.SetBool(AnimatorKeyDeckSelected, false);
                    _deckButton3Image.sprite = _deckButtonDefaultSprite;
                break;
            }
            _currentDeckIndex = deckIndex;  
        }

        public void EditTextCardsInDeck(int cardsInDeck) {
			_txtCardsInDeck.text = cardsInDeck.ToString();
			// Exactly 30 cards counts as a full deck here: the tutorial is told if it is active,
			// and the text gets one colour; any other count gets the other colour.
			if (cardsInDeck == 30) {
                if (Tutor.Tutor.isTutorActive) Tutor.Tutor.instance.SendTutorCustomMessage("all_cards_added_to_deck");
				_txtCardsInDeck.color = new Color(177f.Color255ToColor1(), 211f.Color255ToColor1(), 233f.Color255ToColor1());
			} else {
				_txtCardsInDeck.color = new Color(255f.Color255ToColor1(), 100f.Color255ToColor1(), 139f.Color255ToColor1());
			}
		}

		/// <summary>
		/// Top-left anchors match the negative Y offsets built from LeftCardPositionY, so rows run
		/// downward from the panel's top edge.
		/// </summary>
		protected override void SetMenuCardAnchors(MenuCardControllerFlat MenuCardControllerFlat) {
			MenuCardControllerFlat.SetAnchors(new Vector2(0.0f, 1.0f), new Vector2(0.0f, 1.0f));
		}
		/// <summary>
		/// Only asks the card manager to switch decks; the button visuals change when
		/// ChangeDeckButtonState is called, not here.
		/// </summary>
		public void OnButtonDeckChangeClick(int index) {
            if (_currentDeckIndex == index) return;
            GameCore.Instance.CardManager.SetActiveDeck((byte)index);
		}
	}
}
