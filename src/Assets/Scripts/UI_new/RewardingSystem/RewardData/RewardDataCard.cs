/*
 * Shows a single card reward: the card's name, rarity, received count and its progress toward the
 * next level. `Init` looks up the player's copy of the rewarded card and fills the UI from the
 * level's upgrading data. `UpdateProgressBar` then animates the received cards into the slider,
 * but only up to the level threshold. Any cards still left are moved onto an exchange panel that
 * shows their coin value, and then the caller's callback gets the number of cards the bar took.
 * `LevelUp` refreshes the panel with a new leftover count. `HideExchange` flies a copy of the coin
 * group to a target rect.
 */
using DG.Tweening;
using SmartLocalization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Cards;
using Assets.Scripts.System.RewardingSystem;
using Assets.Scripts.System.Data;

namespace Assets.Scripts.UI_new.RewardingSystem.RewardData
{
    public class RewardDataCard : MonoBehaviour
    {
        #region Fields

        #region Serialize

        /// <summary>
        /// Shown in `InitUi` and `UpdateCardsProgressUi`. `_txtTakedAmount` also moves and resizes
        /// during `ShowCardsExchange`.
        /// </summary>
        [Header("Card data")]
        [SerializeField]
        private TextMeshProUGUI _txtNname;
        [SerializeField]
        private TextMeshProUGUI _txtRarity;
        [SerializeField]
        private TextMeshProUGUI _txtTakedAmount;

        [Header("Slider")]
        [SerializeField]
        private TextMeshProUGUI _txtCardLevel;
        [SerializeField]
        private TextMeshProUGUI _txtCardTotalCount;
        [SerializeField]
        private Slider _sliderQuantity;
        [SerializeField]
        private Image _imgProgressLeft;
        [SerializeField]
        private Image _imgProgressSlider;

        [Header("Sprites")]
        [SerializeField]
        private Sprite _sprtProgressLeft;
        [SerializeField]
        private Sprite _sprtProgressSlider;
        [SerializeField]
        private Sprite _sprtProgressFilledLeft;
        [SerializeField]
        private Sprite _sprtProgressFilledSlider;

        [Header("Cards")]
        [SerializeField]
        private RectTransform _rectTransformCardsExchange;
        [SerializeField]
        private CanvasGroup _cardsExchangeCanvasGroup;
        [SerializeField]
        private Image _imageCards;
        [SerializeField]
        private TextMeshProUGUI _textCardsCountExchange;
        [SerializeField]
        private TextMeshProUGUI _textCardsCost;
        /// <summary>
        /// `InitUi` restores the "+N" label to this position and font size, because
        /// `ShowCardsExchange` animates both away.
        /// </summary>
        [SerializeField]
        private Vector2 _defaultCardsCountPos;
        [SerializeField]
        private float _defaultCardsCountFontSize;

        [Header("Coins")]
        [SerializeField]
        private RectTransform _rectTransformCoinsGroup;
        [SerializeField]
        private CanvasGroup _canvasGroupCoins;
        [SerializeField]
        private HorizontalLayoutGroup _horLayoutGroupCoins;

        [SerializeField]
        private RectTransform _rectTransformFlyingGroup;
        [SerializeField]
        private TextMeshProUGUI _textFlyingCoinsCount;
        [SerializeField]
        private LayoutElement _coinsImagelayoutElement;
        #endregion

        /// <summary>
        /// Player's copy of the rewarded card. Its `Quantity` is not changed here, so progress text
        /// adds `_addedCards` on top of it.
        /// </summary>
        private UserCard _userCard;
        private Reward _reward;

        private const string LocalizationKeyCardName = "CardName_";
        private const string LocalizationKeyRarity = "CardRarity_";

        /// <summary>
        /// Upgrading data for the card's current level and rarity. It is null when
        /// `GetCardUpgradingData` returns nothing, and then the bar is drawn full with no
        /// threshold.
        /// </summary>
        private CardUpgradingData _curreCardUpgradingData;
        /// <summary>
        /// Received cards not yet taken by the progress bar. The bar tween reduces it, and
        /// `LevelUp` replaces it.
        /// </summary>
        private uint _receivedCardsLeft;

        private Tween _tween1;
        private Tween _tween2;

        /// <summary>
        /// Cards added so far by the running bar tween. It goes from 0 to `_target`.
        /// </summary>
        private float _addedCards;
        /// <summary>
        /// Slider value when the bar tween starts. `_addedCards` is added to it on every update.
        /// </summary>
        private float _startValue;
        /// <summary>
        /// Cards the bar will take in this run. It is clamped to the gap between `Quantity` and the
        /// threshold, so it never exceeds `_receivedCardsLeft`.
        /// </summary>
        private float _target;

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Must be called before the other public methods. Only the first card of the reward is
        /// used. Its received count comes from `CardsQuantityData`, keyed by that card's data.
        /// </summary>
        public void Init(Reward reward)
        {
            _reward = reward;
            _userCard = GameCore.Instance.CardManager.GetUserCardDataByIdSoft(_reward.Cards[0].Id);
            _receivedCardsLeft = _reward.CardsQuantityData[_userCard.CardData];
            InitUi();
        }

        /// <summary>
        /// Example: threshold 10, quantity 7, 5 received gives `_target` 3. Over 0.5 s the slider
        /// goes from 7 to 10 and the label from "+5" to "+2". At the end `_receivedCardsLeft` is 2,
        /// so the exchange is shown.
        /// </summary>
        public void UpdateProgressBar(Action<uint> callBack)
        {
            Debug.Log("Update progress bar");
            _addedCards = 0;
            _target = 0;

            // Animate only when a threshold exists and the card is still below it.
            if (_curreCardUpgradingData != null && _userCard.Quantity < _curreCardUpgradingData.CardsCount)
            {
                _startValue = _sliderQuantity.value;
                // The upper bound is the number of cards still missing to reach the threshold.
                _target = Mathf.Clamp(_receivedCardsLeft, 0, _curreCardUpgradingData.CardsCount - _userCard.Quantity);
                DOTween.Kill(gameObject);

                Debug.Log("good tween");
                _tween1 = DOTween.To(() => _addedCards,
                                    x => _addedCards = x,
                                    _target, 0.5f)
                    .SetEase(Ease.InSine)
                    .OnUpdate(OnProgressBarTweenUpdated)
                    .OnComplete(() =>
                    {
                        OnProgressBarTweenCompleted(callBack);
                    });
            }
            else
            {
                Debug.Log("bad tween");
                // No threshold or already full: `_target` stays 0, so nothing is taken and every
                // received card goes to the exchange (or the callback fires at once if none are
                // left).
                OnProgressBarTweenCompleted(callBack);
            }
        }

        /// <summary>
        /// Called after the card levels up, with the cards still to show. `UpdateCardsProgressUi`
        /// re-reads the upgrading data, so the bar switches to the new level's threshold.
        /// </summary>
        public void LevelUp(uint receivedCardsLeft)
        {
            if(_userCard == null || _userCard.CardData == null)
            {
                return;
            }

            _receivedCardsLeft = receivedCardsLeft;

            if (_receivedCardsLeft > 0)
            {
                _txtTakedAmount.text = $"+{_receivedCardsLeft}";
            }
            else
            {
                _txtTakedAmount.text = string.Empty;
            }
            // Zero hides the exchange panel; otherwise it shows the count and its coin cost.
            UpdateCardsExchange(_receivedCardsLeft);
            UpdateCardsProgressUi();
        }


        /// <summary>
        /// All six tweens run for 0.3 s, so they end together. Only the position tween's completion
        /// hides the flying copy and invokes `callback`.
        /// </summary>
        public void HideExchange(RectTransform targetTransform, Vector3 scale, float fontSize, Action callback)
        {
            // The flying copy starts exactly over the coin group, matching its size, position,
            // font size and text.
            _rectTransformFlyingGroup.localScale = Vector3.one;
            _rectTransformFlyingGroup.sizeDelta = _rectTransformCoinsGroup.sizeDelta;
            _rectTransformFlyingGroup.position = _rectTransformCoinsGroup.position;
            _textFlyingCoinsCount.fontSizeMax = _textCardsCost.fontSizeMax;
            _textFlyingCoinsCount.text = _textCardsCost.text;

            // Starting layout values. They tween down to a 31 width and 7 spacing together with
            // the move.
            _coinsImagelayoutElement.preferredWidth = 58.7f;
            _horLayoutGroupCoins.spacing = 16.6f;

            _rectTransformFlyingGroup.gameObject.SetActive(true);
            // The real exchange panel is hidden at once, so only the flying copy stays visible.
            _cardsExchangeCanvasGroup.alpha = 0;

            DOTween.To(() => _rectTransformFlyingGroup.position,
                                x => _rectTransformFlyingGroup.position = x,
                                targetTransform.position, 0.3f)
                .OnComplete(() =>
                {
                    OnExchangeHidden(callback);
                });

            DOTween.To(() => _rectTransformFlyingGroup.sizeDelta,
                                    x => _rectTransformFlyingGroup.sizeDelta = x,
                                    targetTransform.sizeDelta, 0.3f);

            DOTween.To(() => _rectTransformFlyingGroup.localScale,
                                    x => _rectTransformFlyingGroup.localScale = x,
                                    scale, 0.3f);

            DOTween.To(() => _textFlyingCoinsCount.fontSizeMax,
                                    x => (_textFlyingCoinsCount).fontSizeMax = x,
                                    fontSize, 0.3f);

            DOTween.To(() => _coinsImagelayoutElement.preferredWidth,
                                    x => _coinsImagelayoutElement.preferredWidth = x,
                                      31, 0.3f);

            DOTween.To(() => _horLayoutGroupCoins.spacing,
                                    x => _horLayoutGroupCoins.spacing = x,
                                    7, 0.3f);
        }
        #endregion

        #region Private

        private void OnExchangeHidden(Action callback)
        {
            _rectTransformFlyingGroup.gameObject.SetActive(false);
            callback.Invoke();
        }

        /// <summary>
        /// Runs every tween frame. The clamp on `_target` keeps `_addedCards` at or below
        /// `_receivedCardsLeft`, so the unsigned subtraction never goes below zero.
        /// </summary>
        private void OnProgressBarTweenUpdated()
        {
            Debug.Log("OnProgressBarTweenUpdated");
            var amount = _receivedCardsLeft - (uint)_addedCards;
            if (amount == 0)
            {
                _txtTakedAmount.text = string.Empty;
            }
            else
            {
                _txtTakedAmount.text = $"+{amount}";
            }
            // The cast to `uint` truncates, so labels step in whole cards while the slider moves
            // smoothly.
            _sliderQuantity.value = _startValue + _addedCards;

            if (_curreCardUpgradingData != null)
            {
                _txtCardTotalCount.text = $"{_userCard.Quantity + (uint)_addedCards} / {_curreCardUpgradingData.CardsCount}";
            }
        }

        /// <summary>
        /// Also reached without a tween, when `_target` is 0.
        /// </summary>
        private void OnProgressBarTweenCompleted(Action<uint> callback)
        {
            Debug.Log("OnProgressBarTweenCompleted");
            // Removes the cards the bar took, leaving only the ones for the exchange.
            _receivedCardsLeft -= (uint)_target;

            // Switches to the filled sprites only when the added cards land exactly on the
            // threshold.
            if (_curreCardUpgradingData != null && _userCard.Quantity + (uint)_addedCards == _curreCardUpgradingData.CardsCount)
            {
                _imgProgressLeft.sprite = _sprtProgressFilledLeft;
                _imgProgressSlider.sprite = _sprtProgressFilledSlider;
            }

            // With nothing left there is no exchange step, so the caller is told right away.
            if (_receivedCardsLeft == 0)
            {
                callback((ushort)_target);
            }
            else
            {
                ShowCardsExchange(callback);
            }
        }
        #endregion

        /// <summary>
        /// Resets everything `ShowCardsExchange` and `HideExchange` may have changed, so the
        /// component can be reused for another reward.
        /// </summary>
        private void InitUi()
        {
            Debug.Log("InitUi");
            _txtNname.text = LanguageManager.Instance.GetTextValue($"{LocalizationKeyCardName}{_userCard.CardId}");
            _txtRarity.text = LanguageManager.Instance.GetTextValue($"{LocalizationKeyRarity}{(byte)_userCard.CardData.Rarity}");
            _txtTakedAmount.gameObject.SetActive(true);
            _txtTakedAmount.text = $"+{_receivedCardsLeft}";

            // The exchange panel stays invisible until `OnExchangeTweenCompleted` fades it in.
            _cardsExchangeCanvasGroup.alpha = 0;
            _imageCards.sprite = CardGraphicDataStorage.GetCardExchangeIconByRarity(_userCard.CardData.Rarity);

            _rectTransformFlyingGroup.gameObject.SetActive(false);

            _txtTakedAmount.fontSizeMax = _defaultCardsCountFontSize;
            _txtTakedAmount.rectTransform.anchoredPosition = _defaultCardsCountPos;

            UpdateCardsProgressUi();
        }

        /// <summary>
        /// Called from `InitUi` and `LevelUp`. It reads the threshold for the card's current level
        /// and rarity and writes the slider, sprites, level and count text.
        /// </summary>
        private void UpdateCardsProgressUi()
        {
            Debug.Log("UpdateCardsProgressUi");
            // Stored for `UpdateProgressBar`, which uses it to decide whether and how far to
            // animate.
            _curreCardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);

            if (_curreCardUpgradingData != null)
            {
                _sliderQuantity.minValue = 0;
                _sliderQuantity.maxValue = _curreCardUpgradingData.CardsCount;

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
                _txtCardTotalCount.text = $"{_userCard.Quantity} / {_curreCardUpgradingData.CardsCount}";
                _sliderQuantity.value = _userCard.Quantity;
            }
            else
            {
                // No threshold: the range is 0–1 with the value 1, so the bar is drawn full, and
                // the count has no "/ total".
                _sliderQuantity.minValue = 0;
                _sliderQuantity.maxValue = 1;

                _txtCardLevel.text = _userCard.Level.ToString();
                _imgProgressLeft.sprite = _sprtProgressFilledLeft;
                _imgProgressSlider.sprite = _sprtProgressFilledSlider;
                _txtCardTotalCount.text = $"{_userCard.Quantity}";
                _sliderQuantity.value = 1;
            }
        }
    
        /// <summary>
        /// Step one of three: the "+N" label moves onto the exchange count and takes its font size.
        /// Then the panel fades in, and then the label hides and the callback runs.
        /// </summary>
        private void ShowCardsExchange(Action<uint> callback)
        {
            Debug.Log("ShowCardsExchange");
            // Updates the exchange text and rebuilds its layout before the target position and
            // font size are read below.
            UpdateCardsExchange(_receivedCardsLeft);

            DOTween.Kill(gameObject);
            _tween1 = DOTween.To(() => _txtTakedAmount.rectTransform.position,
                                    x => _txtTakedAmount.rectTransform.position = x,
                                    _textCardsCountExchange.rectTransform.position, 0.3f)
                        .SetEase(Ease.InSine);
            // Only this tween continues the sequence. Both tweens last 0.3 s, so the move is
            // finished when it completes.
            _tween2 = DOTween.To(() => _txtTakedAmount.fontSizeMax,
                                    x => _txtTakedAmount.fontSizeMax = x,
                                    _textCardsCountExchange.fontSizeMax, 0.3f)
                        .SetEase(Ease.InSine)
                        .OnComplete(() =>
                        {
                            OnExchangeTweenCompleted(callback);
                        });
        }

        private void OnExchangeTweenCompleted(Action<uint> callback)
        {
            Debug.Log("OnExchangeTweenCompleted");

            DOTween.Kill(gameObject);
            // Fades the exchange panel in from the alpha 0 set earlier.
            _tween1 = DOTween.To(() => _cardsExchangeCanvasGroup.alpha,
                                    x => _cardsExchangeCanvasGroup.alpha = x,
                                    1f, 0.3f)
                              .SetEase(Ease.InSine)
                              .OnComplete(() =>
                              {
                                  OnCanvasGroupTweenCompleted(callback);
                              });

        }

        /// <summary>
        /// The moving label is hidden now that the exchange panel shows the same count. The
        /// callback gets the cards the bar took, not the cards exchanged.
        /// </summary>
        private void OnCanvasGroupTweenCompleted(Action<uint> callback)
        {
            _txtTakedAmount.gameObject.SetActive(false);
            callback((ushort)_target);
        }

        /// <summary>
        /// Shows the leftover count and its coin cost. Zero hides the whole panel.
        /// </summary>
        private void UpdateCardsExchange(uint cardsCount)
        {
            Debug.Log("UpdateCardsExchange");
            if (cardsCount == 0)
            {
                _cardsExchangeCanvasGroup.gameObject.SetActive(false);
            }
            else
            {
                _cardsExchangeCanvasGroup.gameObject.SetActive(true);

                if (cardsCount == 0)
                {
                    _textCardsCountExchange.text = string.Empty;
                }
                else
                {
                    _textCardsCountExchange.text = $"+{cardsCount}";
                }
                // Cost is the count times the per-card return cost for the card's rarity. For
                // example, 2 cards at a cost of 5 show "10".
                _textCardsCost.text = (cardsCount * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_userCard.CardData.Rarity)).ToString();

                // The layout is rebuilt at once so the group's size and position match the new
                // text before any tween reads them.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformCardsExchange);
            }
        }
        #endregion
    }
}
