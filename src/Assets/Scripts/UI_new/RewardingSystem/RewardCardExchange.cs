/*
 * A reward card panel that shows how many reward cards go into upgrading the player's card and
 * what the surplus is worth as a resource, or shows the size of a resource reward. Init copies
 * data from the RewardCardController into cache fields and draws the static graphics. For loyalty
 * card rewards, it then splits the reward quantity between cards that fit before the next level
 * and surplus, and registers both with RewardCardsExchangeManager. Process, the exchange button
 * and the card popup's Upgrade event then move counts from CardsForAdd (surplus, shown as a cost)
 * to CardsForAdd_ui (shown as cards), and SetCardRewardUiData redraws from those two counters. The
 * callback passed to Process is invoked once cards or resources have finished moving. Init must
 * run before the other public methods, since they all read the cached fields.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.System.RewardingSystem;
using Assets.Scripts.System.Data;
using Assets.Scripts.UI_new.Popups.CardInfo;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.RewardingSystem
{
    public class RewardCardExchange : MonoBehaviour
    {
        #region Components

        #region Reward data
        /// <summary>
        /// Card display driven by Process (UpdateProgressBar), OnButtonExchangeClick (HideExchange)
        /// and the popup Upgrade event (LevelUp); the first two report back through
        /// OnProgressBarUpdated and OnResourceAddedToCard.
        /// </summary>
        [Header("Reward data")]
        [SerializeField]
        private RewardData.RewardDataCard _rewardDataCard;
        /// <summary>
        /// Used only by Process for non-card rewards; its MoveResources call reports back through
        /// OnResourceAddedToCard.
        /// </summary>
        [SerializeField]
        private RewardData.RewardDataResources _rewardDataResources;
        #endregion

        #region Header
        /// <summary>
        /// SetCardRewardUiData fades the main group in; the resource group becomes opaque in Init
        /// only when surplus cards exist, and in the resource paths.
        /// </summary>
        [Header("Canvas groups")]
        [SerializeField]
        private CanvasGroup _mainCanvasGroup;
        [SerializeField]
        private CanvasGroup _resourceCanvasGroup;
        #endregion

        #region Components
        /// <summary>
        /// Its localScale is passed to the resource-move animations.
        /// </summary>
        [Header("Components")]
        [SerializeField]
        private RectTransform _rewardCardUiRectTransform;
        /// <summary>
        /// Next-level badge, shown whenever surplus cards mean the card can reach Level + 1.
        /// </summary>
        [SerializeField]
        private RewardCardUpgrade _rewardCardUpgrade;
        #endregion

        #region Cards
        /// <summary>
        /// Card block, visible only while CardsForAdd_ui is above zero, and showing that count.
        /// </summary>
        [Header("Cards")]
        [SerializeField]
        private RectTransform _rectTransformCards;
        [SerializeField]
        private TextMeshProUGUI _textCardsCount;
        [SerializeField]
        private Image _imageCards;
        #endregion

        #region Resource
        /// <summary>
        /// Resource block: shows the resource delta for resource rewards, or the exchange cost of
        /// the surplus for card rewards.
        /// </summary>
        [Header("Resource")]
        [SerializeField]
        private RectTransform _rectTransformResource;
        [SerializeField]
        private TextMeshProUGUI _textResourceCount;
        [SerializeField]
        private Image _imageResource;
        [SerializeField]
        private LayoutElement _imageLayoutElement;
        [SerializeField]
        private HorizontalLayoutGroup _resourceHorizontalLayoutGroup;
        #endregion

        #region Animations
        [Header("Animations")]
        [SerializeField]
        private Animator _animator;
        #endregion

        #region Data
        /// <summary>
        /// SetUi picks one of these by reward type; card rewards always use the coins sprite for
        /// their exchange cost.
        /// </summary>
        [Header("Data")]
        [SerializeField]
        private Sprite _spriteCoins;
        [SerializeField]
        private Sprite _spriteOil;
        [SerializeField]
        private Sprite _spritePremium;
        #endregion
        #endregion

        #region Cache data
        private Reward _reward;
        private RewardType _rewardType;
        private UserCard _userCard;
        private RewardCardController _rewardCardController;
        /// <summary>
        /// Shared counter object; it is changed in place, so a caller that passed it to Init sees
        /// every update.
        /// </summary>
        private CardExchangeData _cardExchangeData;
        private RectTransform _rectTransform;
        #endregion

        #region Events
        /// <summary>
        /// Set by Process. It is invoked when every card was added, when resources land on the
        /// card, or when a popup upgrade uses up the surplus.
        /// </summary>
        private Action _processCallback;
        #endregion

        #region Keys
        /// <summary>
        /// True while surplus remains after the progress bar update; set false after exchanging or
        /// once the card is fully upgraded.
        /// </summary>
        private const string AnimatorKeyExchange = "CanExchange";
        #endregion

        private void Awake()
        {
            // Cached for the ForceRebuildLayoutImmediate calls after blocks are toggled.
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Cache fields are filled before SetUi, because SetUi reads _rewardType, _userCard and
        /// _reward. SetUi leaves the panel hidden, and only the loyalty branch below can show it
        /// again.
        /// </summary>
        public void Init(RewardCardController rewardCardController, CardExchangeData cardExchangeData)
        {
            _reward = rewardCardController.Reward;
            _rewardType = rewardCardController.RewardType;
            _userCard = rewardCardController.UserCard;
            _rewardCardController = rewardCardController;
            // With null, all counters start at zero.
            _cardExchangeData = cardExchangeData == null ? new CardExchangeData() : cardExchangeData;
            SetUi();



            if (rewardCardController.Type == RewardCardType.Loyalty)
            {
                if (rewardCardController.RewardType == RewardType.Card)
                {
                    // Если игрок не выбрал карту, то распределяем карты на уровни
                    if (_rewardCardController.LoyaltyRewardWrapper.IsPrepared)
                    {
                        // When no upgrading data exists for this level and rarity, the whole
                        // reward quantity goes to exchange (else branch).
                        CardUpgradingData cardUpgradingData =
                            GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);

                        if (cardUpgradingData != null)
                        {
                            // Определяем количество карт которое можно добавить до следующего уровня 
                            ushort availableCards = (ushort)Mathf.Clamp(_reward.CardsQuantityData[_userCard.CardData], 0,
                                cardUpgradingData.CardsCount - _userCard.Quantity);

                            // Определяем количество карт которое требуется обменять на ресурс
                            _cardExchangeData.CardsForAdd =
                                _reward.CardsQuantityData[_userCard.CardData] - availableCards;

                            // Uses += so that a reused data object adds to its earlier count,
                            // while a fresh one starts from 0.
                            _cardExchangeData.CardsForAdd_ui += availableCards;

                            // Both parts are registered under the card id: the cards that fit go
                            // to upgrading, the rest to exchange.
                            GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_userCard.CardId, availableCards);

                            // Вычитаем из карт для обмена, карты, которые нельзя передавать на обмен
                            GameCore.Instance.RewardCardsExchangeManager.ExchangeCard(
                                _userCard.CardId, (ushort)_cardExchangeData.CardsForAdd);

                            // Surplus means the card will reach the next level, so the badge
                            // offers Level + 1.
                            if (_cardExchangeData.CardsForAdd > 0)
                            {
                                _rewardCardController.LoyaltyRewardWrapper.UpgradeLevel = (ushort)(_userCard.Level + 1);
                                _rewardCardUpgrade.Show();
                            }
                        }
                        else
                        {
                            _cardExchangeData.CardsForAdd = _reward.CardsQuantityData[_userCard.CardData];
                        }

                        // Cleared so that later Init calls on the same wrapper skip this
                        // distribution and do not register the cards twice.
                        _rewardCardController.LoyaltyRewardWrapper.IsPrepared = false;
                    }
                    // В случае, когда награда открывается
                    else if (_rewardCardController.LoyaltyRewardWrapper.IsAvailable || _rewardCardController.LoyaltyRewardWrapper.IsFinalized)
                    {
                        // While the reward is being opened, the whole quantity is shown as cards;
                        // CardsForAdd keeps the value from the passed data.
                        _cardExchangeData.CardsForAdd_ui = _reward.CardsQuantityData[_userCard.CardData];
                    }

                    if (_cardExchangeData.CardsForAdd != 0)
                    {
                        _resourceCanvasGroup.alpha = 1;
                    }

                    SetCardRewardUiData();
                }
                else
                {
                    // Resource rewards take their count from the wrapper, not from _reward.
                    SetResourceRewardUiData();
                }
            }
        }


        /// <summary>
        /// Сбрасывает карточку обмена до начальных настроек
        /// </summary>
        public void Reset()
        {
            // Clears only the object references; _cardExchangeData, _rewardType and
            // _processCallback keep their values until the next Init or Process.
            _reward = null;
            _userCard = null;
            _rewardCardController = null;
        }



        /// <summary>
        /// Конвертирует карты в ресурсы
        /// </summary>
        /// <param name="callback"></param>
        public void Process(Action callback)
        {
            // Card rewards restart the split from scratch: the whole quantity counts as surplus,
            // and the progress bar then reports how many cards fit.
            _processCallback = callback;

            if (_rewardType == RewardType.Card)
            {
                _cardExchangeData.CardsForAdd = _reward.CardsQuantityData[_userCard.CardData];
                _cardExchangeData.CardsForAdd_ui = 0;
                _rewardDataCard.UpdateProgressBar(OnProgressBarUpdated);
            }
            else
            {
                gameObject.SetActive(true);
                _rectTransformResource.gameObject.SetActive(true);
                // Layout is rebuilt right after activation so that the resource rect has its final
                // position before MoveResources reads it.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
                _rewardDataResources.MoveResources(_rectTransformResource, _rewardCardUiRectTransform.localScale, _textResourceCount.fontSizeMax, OnResourceAddedToCard);
            }

            // Hides the panel after either animation starts; OnProgressBarUpdated (through
            // SetCardRewardUiData) and OnResourceAddedToCard activate it again.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Выбор нового предмета
        /// </summary>
        public void Select()
        {
            gameObject.SetActive(false);
        }



        #region Event handlers
        /// <summary>
        /// Обрабатывает нажатие на кнопку улучшения
        /// </summary>
        public void OnButtonUpgradeClick()
        {
            OpenPopupCardsInfo();
        }

        public void OnButtonExchangeClick()
        {
            // A picked reward ignores exchange clicks.
            if (_rewardCardController.LoyaltyRewardWrapper.IsPicked)
            {
                return;
            }

            // Surplus plus an existing next level brings the upgrade badge back before the
            // exchange animation.
            if (_cardExchangeData.CardsForAdd > 0)
            {
                CardUpgradingData cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);

                if (cardUpgradingData != null)
                {
                    _rewardCardController.LoyaltyRewardWrapper.UpgradeLevel = (ushort)(_userCard.Level + 1);
                    _rewardCardUpgrade.Show();
                }
            }

            SetCardRewardUiData();

            // Если можно забирать награду
            bool canExchange = false;

            // Loyalty rewards that get this far are never picked, so they always exchange;
            // expedition rewards exchange only once opened, and other types never do.
            switch (_rewardCardController.Type)
            {
                case RewardCardType.Loyalty:
                    if (!_rewardCardController.LoyaltyRewardWrapper.IsPicked)
                    {
                        canExchange = true;
                    }
                    break;
                case RewardCardType.Expedition:
                    if (_rewardCardController.IsOpened)
                    {
                        canExchange = true;
                    }
                    break;
            }

            if (canExchange)
            {
                // Moves the resources back onto the card; OnResourceAddedToCard then invokes
                // _processCallback.
                _rewardDataCard.HideExchange(_rectTransformResource, _rewardCardUiRectTransform.localScale, _textResourceCount.fontSizeMax, OnResourceAddedToCard);
                _animator.SetBool(AnimatorKeyExchange, false);
            }
        }


        /// <summary>
        /// Открывает карту для просмотра
        /// </summary>
        public void OpenPopupCardsInfo()
        {
            // Если это карта
            if (_rewardType == RewardType.Card)
            {
                GameCore.Instance.Analytics.SetCallPlace("LoyaltyReward");


                // The popup is interactable only while the controller is not available. The
                // quantity shown adds the cards waiting in the exchange manager to the cards the
                // player owns.
                PopupCardInformationInitArgs popupCardInformationInitArgs = new PopupCardInformationInitArgs(

                    cardData: _userCard.CardData,
                    interactable: !_rewardCardController.IsAvailable,
                    actionButtonIndex: 3,
                    cardLevel: _userCard.Level,
                    cardQuantity: (ushort)(_userCard.Quantity + GameCore.Instance.RewardCardsExchangeManager.GetAvailableCardsForAdd(_userCard.CardId))
                    );

                PopupCardsInformation popupCardsInformation = GameCore.Instance.PopupManager
                    .CreatePopup<PopupCardsInformation>(popupCardInformationInitArgs);
                // Both handlers are removed again in OnPopupCardsInfoClosed.
                popupCardsInformation.Changed += OnPopupCardsInfoChanged;
                popupCardsInformation.Closed += OnPopupCardsInfoClosed;
            }
        }
        #endregion



        #region Graphics
        /// <summary>
        /// Устанавливает графику для карты
        /// </summary>
        private void SetUi()
        {
            // Card rewards show the rarity exchange icon. Resource rewards hide the card block and
            // show the sprite and delta for their type; any other type leaves both unchanged.
            if (_rewardType == RewardType.Card)
            {
                _rectTransformCards.gameObject.SetActive(true);

                _imageCards.sprite = CardGraphicDataStorage.GetCardExchangeIconByRarity(_userCard.CardData.Rarity);
                _imageResource.sprite = _spriteCoins;
            }
            else
            {
                _rectTransformCards.gameObject.SetActive(false);

                switch (_rewardType)
                {
                    case RewardType.Coins:
                        _imageResource.sprite = _spriteCoins;
                        _textResourceCount.text = _reward.ResourcesDelta.Coins.ToString();
                        break;
                    case RewardType.Oil:
                        _imageResource.sprite = _spriteOil;
                        _textResourceCount.text = _reward.ResourcesDelta.Oil.ToString();
                        break;
                    case RewardType.Premium:
                        _imageResource.sprite = _spritePremium;
                        _textResourceCount.text = _reward.ResourcesDelta.Premium.ToString();
                        break;
                }
            }

            // Always ends hidden; Init's later steps or Process decide whether it shows.
            gameObject.SetActive(false);
        }
        #endregion




        #region Callback
        /// <summary>
        /// Реакция на обновление прогресс бара
        /// </summary>
        /// <param name="addedCards"></param>
        private void OnProgressBarUpdated(uint addedCards)
        {
            // Example after Process with 10 cards: the bar reports 3, so CardsForAdd becomes 7 and
            // CardsForAdd_ui becomes 3. The reset at the top makes CardsForAdd_ui equal
            // addedCards.
            _cardExchangeData.CardsForAdd_ui = 0;
            _cardExchangeData.AddedCards = addedCards;
            _cardExchangeData.CardsForAdd -= _cardExchangeData.AddedCards;
            _cardExchangeData.CardsForAdd_ui += addedCards;

            // Убираем карты на удаление из ПУЛа
            GameCore.Instance.RewardCardsExchangeManager.ExchangeCard(_userCard.CardId, (ushort)_cardExchangeData.CardsForAdd);

            // Если был получен уровень, то добавляем карты также в ПУЛ на улучшение
            if (_cardExchangeData.AddedCards > 0)
            {
                GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_userCard.CardId, (ushort)_cardExchangeData.AddedCards);
            }

            // If every card fit, there is nothing to exchange and the callback fires at once;
            // otherwise the animator enters the exchange state and waits for
            // OnButtonExchangeClick.
            if (_cardExchangeData.AddedCards == _reward.CardsQuantityData[_userCard.CardData])
            {
                Utils.InvokeSafe(_processCallback);
                SetCardRewardUiData();
            }
            else
            {
                SetCardRewardUiData();
                _animator.SetBool(AnimatorKeyExchange, true);
            }
        }

        /// <summary>
        /// Вызывается, когда ресурсы переносятся на UI поставщика наград
        /// </summary>
        private void OnResourceAddedToCard()
        {
            gameObject.SetActive(true);
            _mainCanvasGroup.alpha = 1;
            _resourceCanvasGroup.alpha = 1;
            Utils.InvokeSafe(_processCallback);
        }

        /// <summary>
        /// Устанавливает данные для карт награды и ресурсов
        /// </summary>
        private void SetCardRewardUiData()
        {
            // With nothing to add and nothing to exchange, the panel stays hidden.
            if (_cardExchangeData.CardsForAdd_ui == 0 && _cardExchangeData.CardsForAdd == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                // The main group is faded in only when the panel was inactive, tweening its alpha
                // from its current value to 1 over 0.5 s.
                DOTween.To(() => _mainCanvasGroup.alpha, x => _mainCanvasGroup.alpha = x, 1, 0.5f);
            }

            if (_cardExchangeData.CardsForAdd_ui > 0)
            {
                _rectTransformCards.gameObject.SetActive(true);
                _textCardsCount.text = _cardExchangeData.CardsForAdd_ui.ToString();
            }
            else
            {
                _rectTransformCards.gameObject.SetActive(false);
            }

            if (_cardExchangeData.CardsForAdd > 0)
            {
                // Example: 7 surplus cards at a return cost of 5 per card show 35.
                uint cost = _cardExchangeData.CardsForAdd * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_userCard.CardData.Rarity);
                _rectTransformResource.gameObject.SetActive(true);
                _textResourceCount.text = cost.ToString();
            }
            else
            {
                _rectTransformResource.gameObject.SetActive(false);
            }

            // The layout is rebuilt because the child blocks may have just been toggled.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }

        /// <summary>
        /// Устанавливает данные для ресурсов награды
        /// </summary>
        private void SetResourceRewardUiData()
        {
            int resourceCount = _rewardCardController.LoyaltyRewardWrapper.ResourcesCount;
            if (resourceCount != 0)
            {
                _textResourceCount.text = resourceCount.ToString();
                gameObject.SetActive(true);
                _rectTransformResource.gameObject.SetActive(true);
                _mainCanvasGroup.alpha = 1;
                _resourceCanvasGroup.alpha = 1;
            }
            else
            {
                // A zero count hides the panel and sets both groups' alpha to 0.
                gameObject.SetActive(false);
                _rectTransformResource.gameObject.SetActive(false);
                _mainCanvasGroup.alpha = 0;
                _resourceCanvasGroup.alpha = 0;
            }
        }

        private void OnPopupCardsInfoChanged(object sender, PopupCardsInformationEventArgs e)
        {
            switch (e.EventType)
            {
                case PopupCardsInformationEventTypeEnum.Upgrade:
                    // Проверяем, можно ли улучшить эту карту на следующий уровень
                    CardUpgradingData cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);

                    // Если можно улучшить
                    if (cardUpgradingData != null)
                    {
                        // Определяем количество карт которое можно добавить до следующего уровня 
                        ushort cardsForAdd = (ushort)Mathf.Clamp(_cardExchangeData.CardsForAdd, 0, cardUpgradingData.CardsCount);
                        _cardExchangeData.CardsForAdd -= cardsForAdd;
                        _cardExchangeData.CardsForAdd_ui += cardsForAdd;


                        // Передаем кол-во карт для улучшения
                        GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_userCard.CardId, cardsForAdd);
                    }

                    // The display levels up with the remaining surplus only while a loyalty reward
                    // is unpicked, or while any other reward is unopened.
                    if (_rewardCardController.Type == RewardCardType.Loyalty)
                    {
                        if (!_rewardCardController.LoyaltyRewardWrapper.IsPicked)
                        {
                            _rewardDataCard.LevelUp(_cardExchangeData.CardsForAdd);
                        }
                    }
                    else
                    {
                        if (!_rewardCardController.IsOpened)
                        {
                            _rewardDataCard.LevelUp(_cardExchangeData.CardsForAdd);
                        }
                    }


                    SetCardRewardUiData();

                    // No surplus left means the card took every card: it is marked fully upgraded
                    // and, if unpicked, the process completes.
                    if (_cardExchangeData.CardsForAdd == 0)
                    {
                        _rewardCardController.LoyaltyRewardWrapper.FullyUpgraded = true;
                        _rewardCardUpgrade.Hide();
                        _animator.SetBool(AnimatorKeyExchange, false);

                        if (!_rewardCardController.LoyaltyRewardWrapper.IsPicked)
                        {
                            Utils.InvokeSafe(_processCallback);
                        }
                    }
                    else if (cardUpgradingData != null) // Если можно ещё улучшить
                    {
                        _rewardCardController.LoyaltyRewardWrapper.UpgradeLevel = (ushort)(_userCard.Level + 1);
                        _rewardCardUpgrade.Show();
                    }
                    else
                    {
                        // Surplus remains but there is no next level, so the card is marked fully
                        // upgraded and the rest stays for exchange.
                        _rewardCardController.LoyaltyRewardWrapper.FullyUpgraded = true;
                        _rewardCardUpgrade.Hide();
                    }
                    break;

                case PopupCardsInformationEventTypeEnum.Exchange:
                    OnButtonExchangeClick();
                    break;
            }
        }

        private void OnPopupCardsInfoClosed(object sender, EventArgs e)
        {
            // Unsubscribes, so that the closed popup keeps no handler of this card.
            PopupCardsInformation popupCardsInformation = sender as PopupCardsInformation;
            // A sender of any other type is ignored.
            if (popupCardsInformation != null)
            {
                popupCardsInformation.Changed -= OnPopupCardsInfoChanged;
                popupCardsInformation.Closed -= OnPopupCardsInfoClosed;
            }
        }
        #endregion
    }
}
