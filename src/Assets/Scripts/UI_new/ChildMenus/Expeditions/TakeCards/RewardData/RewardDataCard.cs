/*
 * Shows a card reward from an expedition, with its name, its rarity, the cards still to place and
 * a progress bar toward the next card level. It then animates received cards into that bar and
 * sends any surplus to an exchange panel that shows their coin value. Init must run first, and
 * UpdateProgressBar then fills the bar. Its callback gets the number of cards the bar absorbed.
 * The fields _receivedCardsLeft, _target and _addedCards carry state between the chained tween
 * callbacks. LevelUp lets a caller set a new remaining count and redraw, and HideExchange flies
 * the coin value toward a target transform.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.System;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using DG.Tweening;
using SmartLocalization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.RewardData
{
    public class RewardDataCard : MonoBehaviour
    {
        [Header("Card data")]
        [SerializeField] private TextMeshProUGUI _txtNname = null;
        [SerializeField] private TextMeshProUGUI _txtRarity = null;
        [SerializeField] private TextMeshProUGUI _txtTakedAmount = null;

        [Header("Slider")]
        [SerializeField] private TextMeshProUGUI _txtCardLevel = null;
        [SerializeField] private TextMeshProUGUI _txtCardTotalCount = null;
        [SerializeField] private Slider _sliderQuantity = null;
        [SerializeField] private Image _imgProgressLeft = null;
        [SerializeField] private Image _imgProgressSlider = null;

        [Header("Sprites")]
        [SerializeField] private Sprite _sprtProgressLeft = null;
        [SerializeField] private Sprite _sprtProgressSlider = null;
        [SerializeField] private Sprite _sprtProgressFilledLeft = null;
        [SerializeField] private Sprite _sprtProgressFilledSlider = null;

        [Header("Cards")]
        [SerializeField] private RectTransform _rectTransformCardsExchange = null;
        [SerializeField] private CanvasGroup _cardsExchangeCanvasGroup = null;
        [SerializeField] private Image _imageCards = null;
        [SerializeField] private TextMeshProUGUI _textCardsCountExchange = null;
        [SerializeField] private TextMeshProUGUI _textCardsCost = null;
        /// <summary>
        /// Position and maximum font size that InitUi restores on the taken-amount text, because
        /// ShowCardsExchange tweens both toward the exchange count.
        /// </summary>
        [SerializeField] private Vector2 _defaultCardsCountPos = default;
        [SerializeField] private float _defaultCardsCountFontSize = default;

        [Header("Coins")]
        [SerializeField] private RectTransform _rectTransformCoinsGroup = null;
        [SerializeField] private CanvasGroup _canvasGroupCoins = null;
        [SerializeField] private HorizontalLayoutGroup _horLayoutGroupCoins = null;

        /// <summary>
        /// Copy of the coin group that HideExchange shows and moves, so the exchange panel's own
        /// layout stays where it is.
        /// </summary>
        [SerializeField] private RectTransform _rectTransformFlyingGroup = null;
        [SerializeField] private TextMeshProUGUI _textFlyingCoinsCount = null;
        [SerializeField] private LayoutElement _coinsImagelayoutElement = null;

        private UserCard _userCard = null;
        private CardData _cardData = null;
        private ExpeditionRewardCard _reward = null;

        private const string LocalizationKeyCardName = "CardName_";
        private const string LocalizationKeyRarity = "CardRarity_";

        /// <summary>
        /// Upgrade step for the card's current level and rarity; null is the MAX case, where the
        /// bar takes no cards.
        /// </summary>
        private CardUpgradingData _curreCardUpgradingData = null;
        /// <summary>
        /// Received cards not yet placed into the bar or the exchange; each completed fill step
        /// lowers it by _target.
        /// </summary>
        private uint _receivedCardsLeft = 0;

        private Tween _tween1 = null;
        private Tween _tween2 = null;

        /// <summary>
        /// Cards added during the current fill tween, tweened as a float from 0 to _target; the
        /// texts use its truncated value.
        /// </summary>
        private float _addedCards = 0;

        /// <summary>
        /// _startValue is the slider value when the fill tween starts; _target is how many cards
        /// that tween adds, and it is what the callback reports.
        /// </summary>
        private float _startValue = 0f;
        private float _target = 0f;

        /// <summary>
        /// Looks up the card's static data and the player's copy by the reward's card id, and sets
        /// the remaining count to the full reward before redrawing; UpdateProgressBar reads the
        /// fields set here.
        /// </summary>
        public void Init(ExpeditionRewardCard reward)
        {
            _reward = reward;
            _cardData = GameCore.Instance.CardManager.GetCardDataById(_reward.CardId);
            _userCard = GameCore.Instance.CardManager.GetUserCardDataByIdSoft(_reward.CardId);

            _receivedCardsLeft = _reward.Count;

            InitUi();
        }

        private void InitUi()
        {
            _txtNname.text = LanguageManager.Instance.GetTextValue(LocalizationKeyCardName + (int)_cardData.Id);
            _txtRarity.text = LanguageManager.Instance.GetTextValue(LocalizationKeyRarity + (byte)_cardData.Rarity);
            // Re-enabled and reset here because the exchange flow hides and moves this text, and
            // the component can be shown again for another reward.
            _txtTakedAmount.gameObject.SetActive(true);
            _txtTakedAmount.text = "+" + _receivedCardsLeft;

            // The exchange panel starts transparent and only fades in after the surplus count has
            // flown into it.
            _cardsExchangeCanvasGroup.alpha = 0f;
            _imageCards.sprite = CardGraphicDataStorage.GetCardExchangeIconByRarity(_cardData.Rarity);
            _rectTransformFlyingGroup.gameObject.SetActive(false);

            _txtTakedAmount.fontSizeMax = _defaultCardsCountFontSize;
            _txtTakedAmount.rectTransform.anchoredPosition = _defaultCardsCountPos;

            UpdateCardsProgressUi();
        }

        private void UpdateCardsProgressUi()
        {
            // Level and rarity select the upgrade step; its CardsCount is the number of cards the
            // bar needs.
            _curreCardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _cardData.Rarity);

            if (_curreCardUpgradingData != null)
            {
                _sliderQuantity.minValue = 0;
                _sliderQuantity.maxValue = _curreCardUpgradingData.CardsCount;

                // A bar that is already full gets the filled sprites even though no cards are
                // being added.
                if (_userCard.Quantity >= _curreCardUpgradingData.CardsCount)
                {
                    _imgProgressLeft.sprite = _sprtProgressFilledLeft;
                    _imgProgressSlider.sprite = _sprtProgressFilledSlider;
                }
                else
                {
                    _imgProgressLeft.sprite = _sprtProgressLeft;
                    _imgProgressSlider.sprite = _sprtProgressSlider;
                }

                _txtCardLevel.text = _userCard.Level.ToString();
                _txtCardTotalCount.text = string.Format("{0} / {1}", _userCard.Quantity, _curreCardUpgradingData.CardsCount);
                _sliderQuantity.value = _userCard.Quantity;

            }
            else // MAX CARD ---> "MAX"
            {
                // With no upgrade step the bar is drawn full as a 0..1 slider at 1, and
                // UpdateProgressBar then sends every received card to the exchange.
                _sliderQuantity.minValue = 0;
                _sliderQuantity.maxValue = 1;
                _txtCardLevel.text = _userCard.Level.ToString();
                _imgProgressLeft.sprite = _sprtProgressFilledLeft;
                _imgProgressSlider.sprite = _sprtProgressFilledSlider;
                _txtCardTotalCount.text = "MAX";
                _sliderQuantity.value = 1;
            }
        }

        /// <summary>
        /// Animates as many received cards into the bar as fit, then either reports the count or
        /// first runs the exchange animation for the rest; callBack receives the number added to
        /// the bar.
        /// </summary>
        public void UpdateProgressBar(Action<ushort> callBack)
        {
            // Reset first so the path that fills nothing reports 0 and subtracts nothing from the
            // remaining count.
            _addedCards = 0;
            _target = 0f;
            // If we have CardUpgradingData and cards count less than needed and we need to ++ it
            if (_curreCardUpgradingData != null && _userCard.Quantity < _curreCardUpgradingData.CardsCount)
            {
                _startValue = _sliderQuantity.value;
                // Only the space left in the bar is filled: needing 10 with 7 owned and 5 received
                // gives min(5, 10 - 7) = 3, leaving 2 for the exchange.
                _target = Mathf.Clamp(_receivedCardsLeft, 0, _curreCardUpgradingData.CardsCount - _userCard.Quantity);

                DOTween.Kill(this.gameObject);
                // Tweens _addedCards from 0 to _target over 0.5 s; each update redraws the texts
                // and slider, and completion settles the counts.
                _tween1 = DOTween.To(() => _addedCards, x => _addedCards = x, _target, 0.5f).SetEase(Ease.InSine).OnUpdate(OnProgressBarTweenUpdated).OnComplete(() => OnProgressBarTweenCompleted(callBack));
            }
            else
            {
                // A full bar or a max-level card takes no cards here, so _target stays 0 and all
                // remaining cards go to the exchange.
                OnProgressBarTweenCompleted(callBack);
            }
        }

        /// <summary>
        /// Sets the remaining count from the caller and redraws the taken-amount text and exchange
        /// panel for it; it then rereads the upgrade step from _userCard's current level. A count
        /// of 0 clears the text and hides the exchange.
        /// </summary>
        public void LevelUp(ushort receivedCardsLeft)
        {
            _receivedCardsLeft = receivedCardsLeft;

            if (_receivedCardsLeft > 0)
            {
                _txtTakedAmount.text = "+" + _receivedCardsLeft;
            }
            else
            {
                _txtTakedAmount.text = string.Empty;
            }

            UpdateCardsExchange(_receivedCardsLeft);
            UpdateCardsProgressUi();
        }

        /// <summary>
        /// Flies a copy of the coin value from the exchange panel to targetTransform, tweening
        /// position, size, scale, font size, icon width and spacing together over 0.3 s; the
        /// exchange panel itself turns transparent at once.
        /// </summary>
        public void HideExchange(RectTransform targetTransform, Vector3 scale, float fontSize, Action callback)
        {
            _rectTransformFlyingGroup.localScale = Vector3.one;

            _rectTransformFlyingGroup.sizeDelta = _rectTransformCoinsGroup.sizeDelta;
            _rectTransformFlyingGroup.position = _rectTransformCoinsGroup.position;
            _textFlyingCoinsCount.fontSizeMax = _textCardsCost.fontSizeMax;
            _textFlyingCoinsCount.text = _textCardsCost.text;

            // Starting icon width and spacing for the flying copy; they tween down to 31 and 7
            // along with the scale.
            _coinsImagelayoutElement.preferredWidth = 58.7f;
            _horLayoutGroupCoins.spacing = 16.6f;

            _rectTransformFlyingGroup.gameObject.SetActive(true);
            _cardsExchangeCanvasGroup.alpha = 0f;

            // Only the position tween has a completion handler, so the flying group is hidden and
            // callback runs when the move ends; the other tweens share its 0.3 s length.
            DOTween.To(() => _rectTransformFlyingGroup.position, x => _rectTransformFlyingGroup.position = x, targetTransform.position, 0.3f).OnComplete(() => OnExchangeHidden(callback));
            DOTween.To(() => _rectTransformFlyingGroup.sizeDelta, x => _rectTransformFlyingGroup.sizeDelta = x, targetTransform.sizeDelta, 0.3f);
            DOTween.To(() => _rectTransformFlyingGroup.localScale, x => _rectTransformFlyingGroup.localScale = x, scale, 0.3f);
            DOTween.To(() => _textFlyingCoinsCount.fontSizeMax, x => _textFlyingCoinsCount.fontSizeMax = x, fontSize, 0.3f);
            DOTween.To(() => _coinsImagelayoutElement.preferredWidth, x => _coinsImagelayoutElement.preferredWidth = x, 31, 0.3f);
            DOTween.To(() => _horLayoutGroupCoins.spacing, x => _horLayoutGroupCoins.spacing = x, 7, 0.3f);
        }

        #region Callbacks
        private void OnExchangeHidden(Action callback)
        {
            _rectTransformFlyingGroup.gameObject.SetActive(false);

            callback.Invoke();
        }

        private void OnProgressBarTweenUpdated()
        {
            // Remaining count minus the cards added so far, with the float truncated: with 5
            // received and 1.6 added it shows +4. _target is at most _receivedCardsLeft, so the
            // unsigned subtraction does not wrap.
            uint taked = _receivedCardsLeft - (uint)_addedCards;

            if (taked == 0)
            {
                _txtTakedAmount.text = string.Empty;
            }
            else
            {
                _txtTakedAmount.text = "+" + taked;
            }

            // The slider moves smoothly with the float, while the count text steps with the
            // truncated value.
            _sliderQuantity.value = _startValue + _addedCards;

            if (_curreCardUpgradingData != null)
            {
                _txtCardTotalCount.text = string.Format("{0} / {1}", _userCard.Quantity + (uint)_addedCards, _curreCardUpgradingData.CardsCount);
            }
        }

        private void OnProgressBarTweenCompleted(Action<ushort> callback)
        {
            // Cards the bar absorbed are removed from the remaining count; in the example 5 - 3
            // leaves 2.
            _receivedCardsLeft -= (uint)_target;

            // Switches to the filled sprites once owned plus added reaches exactly the level
            // requirement, as 7 + 3 = 10.
            if (_curreCardUpgradingData != null && _userCard.Quantity + (uint)_addedCards == _curreCardUpgradingData.CardsCount)
            {
                _imgProgressLeft.sprite = _sprtProgressFilledLeft;
                _imgProgressSlider.sprite = _sprtProgressFilledSlider;
            }

            // With nothing left the callback runs now; otherwise the leftover first animates into
            // the exchange panel.
            if (_receivedCardsLeft == 0)
            {
                callback.Invoke((ushort)_target);
            }
            else
            {
                ShowCardsExchange(callback);
            }
        }

        // Flying cards exchange ui
        private void ShowCardsExchange(Action<ushort> callback)
        {
            // Fills the exchange texts and rebuilds the layout before the tween reads the exchange
            // count's position as its destination.
            UpdateCardsExchange(_receivedCardsLeft);

            DOTween.Kill(this.gameObject);

            // The taken-amount text moves onto the exchange count and grows to its font size; the
            // second tween's completion starts the fade-in.
            _tween1 = DOTween.To(() => _txtTakedAmount.rectTransform.position, x => _txtTakedAmount.rectTransform.position = x, _textCardsCountExchange.rectTransform.position, 0.3f).SetEase(Ease.InSine);
            _tween2 = DOTween.To(() => _txtTakedAmount.fontSizeMax, x => _txtTakedAmount.fontSizeMax = x, _textCardsCountExchange.fontSizeMax, 0.3f).SetEase(Ease.InSine).OnComplete(() => OnExchangeTweenCompleted(callback));
        }

        private void OnExchangeTweenCompleted(Action<ushort> callback)
        {
            DOTween.Kill(this.gameObject);

            // Fades the exchange panel in over 0.3 s, and only after that is the callback run.
            _tween1 = DOTween.To(() => _cardsExchangeCanvasGroup.alpha, x => _cardsExchangeCanvasGroup.alpha = x, 1f, 0.3f).SetEase(Ease.InSine).OnComplete(() => OnCanvasGroupTweenCompleted(callback));
        }

        private void OnCanvasGroupTweenCompleted(Action<ushort> callback)
        {
            // The moved taken-amount text is hidden because the exchange now shows the same count;
            // InitUi shows it again.
            _txtTakedAmount.gameObject.SetActive(false);

            callback.Invoke((ushort)_target);
        }

        /// <summary>
        /// Shows the exchange panel for cardsCount leftover cards with their coin value, count
        /// times the rarity's return cost, so 2 cards at 50 each show 100; zero hides the panel.
        /// </summary>
        private void UpdateCardsExchange(uint cardsCount)
        {
            if (cardsCount == 0)
            {
                _cardsExchangeCanvasGroup.gameObject.SetActive(false);
            }
            else
            {
                _cardsExchangeCanvasGroup.gameObject.SetActive(true);

                _textCardsCountExchange.text = "+" + cardsCount;
                _textCardsCost.text = (cardsCount * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_cardData.Rarity)).ToString();

                // Forces the layout group to resize to the new texts this frame, so positions read
                // right after are current.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformCardsExchange);
            }
        }
        #endregion
    }
}
