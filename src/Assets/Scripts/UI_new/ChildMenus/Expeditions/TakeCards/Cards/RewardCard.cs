/*
 * Shows one expedition reward (a card, coins or premium currency) and moves it through its reveal
 * steps. Init must run first, then SetReward loads a reward and resets the card; Boom, Select,
 * Return and Collect each start a position tween through MoveCard, and each tween plays an
 * animator state when it starts. For a card reward, Opened hands the reward count to the progress
 * bar, and any cards left over can then be spent on level upgrades from the info popup or
 * exchanged for coins. The counters _cardsForAdd (cards not yet added) and _cardsForAdd_ui (cards
 * already added) carry this state between the callbacks, and SetRewardUiData redraws the counts
 * from them. Each step is reported to the listener through the Changed event.
 */
using System;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.RewardData;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.CardInfo;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;
using ZergRush.ReactiveUI;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards
{
    /// <summary>
    /// The Animator is required because Init fetches it, and ResetState, MoveCard and the exchange
    /// steps drive it without a null check.
    /// </summary>
    [Serializable]
    [RequireComponent(typeof(Animator))]
    public class RewardCard : ConnectableObject, IRewardCard
    {
        #region StaticData

        /// <summary>
        /// These are anchored positions for the "new" label. When the upgrade info is visible, the
        /// label moves 11 units left and 1 unit down, from (0,129) to (-11,128).
        /// </summary>
        private static Vector2 _topPosWithUpgrade = new Vector2(-11, 128);
        private static Vector2 _topPos = new Vector2(0, 129);
        #endregion

        #region PublicEvents
        
        /// <summary>
        /// Raised only through OnChanged, with the event types Clicked, CanHideRewardData,
        /// CanShowRewardData, BoomFinished, Upgraded, Exchanged and Collected.
        /// </summary>
        public event EventHandler<RewardCardEventArgs> Changed;
        
        #endregion
        
        #region PublicFields

        /// <summary>
        /// Becomes true only at the end of SetReward, and ResetState clears it. Boom and OnClick do
        /// nothing while it is false.
        /// </summary>
        public bool Initialized { get; private set; }
        
        public bool IsSelected { get; private set; }
        
        /// <summary>
        /// Set when the progress bar takes the whole reward, when upgrades use up the leftover
        /// cards, after exchanged coins or moved resources arrive, or by the exchange path. Update
        /// also uses it to decide whether the "new" marker may show.
        /// </summary>
        public bool IsOpened { get; private set; }

        /// <summary>
        /// Set only by ReturnFinished, once the return step has run.
        /// </summary>
        public bool IsReturned { get; private set; }
        
        #endregion
        
        #region SerializeFields

        [Header("General")]
        
        [SerializeField] private InnerCard _innerCard;
        [SerializeField] private RewardDataCard _rewardDataCard;
        [SerializeField] private RewardDataResources _rewardDataResources;
        
        [Header("Icons")]
        
        [SerializeField] private Image _background;
        [SerializeField] private Image _openedBackground;
        [SerializeField] private Image _icon;
        
        [Header("Audio")]
        
        [SerializeField] private AudioClip _audioClipSelectCommonCard;
        [SerializeField] private AudioClip _audioClipSelectRareCard;
        [SerializeField] private AudioClip _audioClipSelectEpicCard;
        [SerializeField] private AudioClip _audioClipSelectLegendaryCard;
        
        [Header("Positions")]
        
        [SerializeField] private Vector2 _startPos;
        
        /// <summary>
        /// Each entry describes one tween: the transform to move, the target position, the
        /// duration, delay and ease, and the animator state to play. The three collect entries are
        /// chosen by reward type in Collect.
        /// </summary>
        [SerializeField] private RewardMoveProperties _boomProperties;
        [SerializeField] private RewardMoveProperties _selectProperties;
        [SerializeField] private RewardMoveProperties _openProperties;
        [SerializeField] private RewardMoveProperties _returnProperties;
        
        [SerializeField] private RewardMoveProperties _collectCardProperties;
        [SerializeField] private RewardMoveProperties _collectCoinsProperties;
        [SerializeField] private RewardMoveProperties _collectPremiumProperties;
        
        [Header("Rewards")]
        
        [SerializeField] private GameObject _goRewardData;
        [SerializeField] private CanvasGroup _canvasGroupRewardData;
        
        [SerializeField] private GameObject _goRewardCoins;
        [SerializeField] private CanvasGroup _canvasGroupRewardCoins;

        [SerializeField] private GameObject _goRewardCards;
        [SerializeField] private Image _imageRewardCardIcon;
        [SerializeField] private Image _imageRewardResourceIcon;
        
        [SerializeField] private TextMeshProUGUI _textCardsCount;
        [SerializeField] private TextMeshProUGUI _textCoinsCount;

        [Header("Data")] [SerializeField] private Sprite _spriteCoin;
        [SerializeField] private Sprite _spritePremium;
        
        [Header("New Card Top")]
        [SerializeField] private Image _newTop;
        [SerializeField] private RectTransform _newText;
        /// <summary>
        /// Recomputed every frame in Update. For card rewards, the binding made in SetReward fades
        /// the new top image and its label when this value changes.
        /// </summary>
        private Cell<bool> showNew = new Cell<bool>();
        
        #endregion

        #region PrivateFields

        /// <summary>
        /// Left null for coins and premium rewards, and for a card with no user data. While it is
        /// null, Update forces showNew to false.
        /// </summary>
        private ICell<CardDiscoverState> cardIsNew;
        private Tweener newTopTweener;

        private ExpeditionManager _manager;
        private ExpeditionReward _reward;
        private RectTransform _rectTransform;
        private RewardMoveProperties _currentMoveProperties;

        private Animator _animator;

        /// <summary>
        /// These names must match the parameters and states of the attached Animator controller.
        /// </summary>
        private const string AnimatorKeyDefault = "Default";
        private const string AnimatorKeyExchange = "CanExchange";
        private const string AnimatorKeySpeed = "Speed";

        private const float AnimatorDefaultSpeed = 1;
        /// <summary>
        /// This one value serves three purposes: it is the animator speed after IncreaseSpeed, the
        /// timeScale of the tween that is running, and the divisor for later move durations.
        /// </summary>
        private const float AnimatorHighSpeed = 5;

        /// <summary>
        /// Stays true until ResetState, so every later move whose CanIncreaseSpeed is set is also
        /// shortened.
        /// </summary>
        private bool _speedIncreased;
        /// <summary>
        /// True from MoveCard until the tween completes. IncreaseSpeed changes _currentTween only
        /// while this is true.
        /// </summary>
        private bool _moving;
        
        private Tween _currentTween;
        
        /// <summary>
        /// _addedCards holds the amount from the latest progress bar callback. _cardsForAdd counts
        /// reward cards not yet put into the collection. _cardsForAdd_ui counts cards already
        /// added, as shown in the reward data block.
        /// </summary>
        private ushort _addedCards;
        private ushort _cardsForAdd;
        private ushort _cardsForAdd_ui;
        private ushort _cardsForExchange;
        
        /// <summary>
        /// Holds the player's data for the reward card and is null for coins and premium rewards.
        /// The card-only paths (the select sound, the popup, upgrade and exchange) read it without
        /// a check.
        /// </summary>
        private UserCard _userCard;

        private bool _pickRewardFailed;
        
        #endregion
        
        #region PublicMethods
        
        public ExpeditionReward GetReward()
        {
            return _reward;
        }
        
        /// <summary>
        /// Must run before SetReward, because ResetState uses _animator and _rectTransform.
        /// </summary>
        public void Init()
        {
            _manager = GameCore.Instance.ExpeditionManager;
            
            _animator = GetComponent<Animator>();
            _rectTransform = GetComponent<RectTransform>();
            _innerCard.Init();
        }
        
        /// <summary>
        /// The order of steps matters. The state is reset before the new reward is stored, and
        /// bindings made for an earlier reward are dropped before new ones are collected, so an old
        /// showNew binding cannot keep fading this card's marker.
        /// </summary>
        public void SetReward(ExpeditionReward reward)
        {
            ResetState();
            _reward = reward;

            var textMesh = _newText.GetComponent<TextMeshProUGUI>();

            // The marker and its label both start fully transparent, so they can only appear
            // through the showNew fade below.
            _newTop.color = new Color(0, 0, 0, 0);
            textMesh.color = new Color(0, 0, 0, 0);

            DisconnectAll();
            
            switch (_reward.RewardType)
            {
                case ExpeditionRewardTypeEnum.Card:
                    var cardReward = _reward as ExpeditionRewardCard;
                    _userCard = GameCore.Instance.CardManager.GetUserCardDataById(cardReward.CardId);

                    // When the card has no user data, this adds a quantity of 0 through the
                    // exchange manager and then looks the card up again. If it is still null, the
                    // marker setup is skipped.
                    if (_userCard == null)
                    {
                        GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(cardReward.CardId, 0);
                        _userCard = GameCore.Instance.CardManager.GetUserCardDataById(cardReward.CardId);
                    }

                    cardIsNew = null;
                    if (_userCard != null)
                    {
                        _newTop.sprite = CardGraphicDataStorage.GetCardNewTopBackByRarity(_userCard.CardData.Rarity);

                        // Each change kills the fade in progress and tweens the alpha of both the
                        // image and the text from its current value to 1 or 0 over 0.4 seconds.
                        // When showing, the label position depends on whether the upgrade info is
                        // active.
                        collect = showNew.Bind(n =>
                        {
                            if (newTopTweener != null)
                                newTopTweener.Kill();

                            newTopTweener = DOTween.To(() => _newTop.color.a, val =>
                                {
                                    _newTop.color = new Color(1, 1, 1, val);
                                    textMesh.color = new Color(1, 1, 1, val);
                                    return;
                                }, n ? 1 : 0, 0.4f)
                            ;

                            if (n)
                                _newText.anchoredPosition = _innerCard._goUpgradeInfo.gameObject.activeInHierarchy
                                    ? _topPosWithUpgrade
                                    : _topPos;
                        });

                        cardIsNew = ClientPersistentStorage.data.BindToCardIsNew(_userCard.CardId);
                    }

                    break;
                case ExpeditionRewardTypeEnum.Coins:
                case ExpeditionRewardTypeEnum.Premium:
                    _textCoinsCount.text = reward.Count.ToString();
                    break;
            }

            // Puts the closed background on top of its siblings until ShowIcon moves the icon
            // above it.
            _background.transform.SetAsLastSibling();
            
            SetIcons();
            
            Initialized = true;
        }

        /// <summary>
        /// Runs every frame. Example: opened, discover state New and background height 250 gives
        /// true; a height of 300 or more gives false, so the marker fades out.
        /// </summary>
        private void Update() {
            if (cardIsNew == null) {
                showNew.value = false;
                return;
            }
            showNew.value = IsOpened && cardIsNew.value == CardDiscoverState.New && _background.rectTransform.sizeDelta.y < 300;
        }
        
        /// <summary>
        /// Returns the card to its closed state. It goes back to _startPos, the animator gets the
        /// Default trigger at normal speed, the closed background is shown, and all counters and
        /// flags are cleared.
        /// </summary>
        public void ResetState()
        {
            _goRewardData.SetActive(false);
            
            _userCard = null;
            
            _innerCard.StopFxCollect();
            _innerCard.Reset();

            _addedCards = 0;
            _cardsForAdd = 0;
            _cardsForAdd_ui = 0;
            _cardsForExchange = 0;

            Initialized = false;
            IsSelected = false;
            IsOpened = false;
            IsReturned = false;
            _pickRewardFailed = false;

            _canvasGroupRewardCoins.alpha = 0;
            _background.rectTransform.localScale = Vector3.one;

            _speedIncreased = false;
            _moving = false;
            
            _rectTransform.anchoredPosition = _startPos;
            
            _animator.SetTrigger(AnimatorKeyDefault);
            _animator.SetFloat(AnimatorKeySpeed, AnimatorDefaultSpeed);

            _background.gameObject.SetActive(true);
            _openedBackground.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Clears the Default trigger that ResetState set, so it does not fire later on top of the
        /// boom state.
        /// </summary>
        public void Boom()
        {
            if (!Initialized) return;

            _animator.ResetTrigger(AnimatorKeyDefault);
            
            MoveCard(_boomProperties);
        }

        /// <summary>
        /// Plays a sound only for card rewards, chosen by rarity; any rarity outside the four cases
        /// plays nothing. IsSelected is set after the move has been started.
        /// </summary>
        public void Select()
        {
            _innerCard.StopWiggle();
            _innerCard.Select();
            
            MoveCard(_selectProperties);
            
            IsSelected = true;
            
            if (_reward.RewardType == ExpeditionRewardTypeEnum.Card)
            {
                    switch (_userCard.CardData.Rarity)
                    {
                        case CardRarityTypeEnum.Common:
                            LorbeRen.SoundManager.PlaySound(LorbeRen.SoundTypes.UI,
                                _audioClipSelectCommonCard);
                            break;
                        case CardRarityTypeEnum.Rare:
                            LorbeRen.SoundManager.PlaySound(LorbeRen.SoundTypes.UI,
                                _audioClipSelectRareCard);
                            break;
                        case CardRarityTypeEnum.Epic:
                            LorbeRen.SoundManager.PlaySound(LorbeRen.SoundTypes.UI,
                                _audioClipSelectEpicCard);
                            break;
                        case CardRarityTypeEnum.Legendary:
                            LorbeRen.SoundManager.PlaySound(LorbeRen.SoundTypes.UI,
                                _audioClipSelectLegendaryCard);
                            break;
                    }
            }
        }

        public void OpenPopupCardsInfo()
        {
            if (_reward.RewardType != ExpeditionRewardTypeEnum.Card)
                return;

            GameCore.Instance.Analytics.SetCallPlace("ExpeditionReward");

            // The quantity shown includes the cards still waiting to be added. Example: 4 owned
            // and 3 left gives 7. The handlers subscribed below are removed again in
            // OnPopupCardsInfoClosed.
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(
                new PopupCardInformationInitArgs(_userCard.CardData, true, 3, null, _userCard.Level,
                    (ushort) (_userCard.Quantity + _cardsForAdd), true));

            popup.Changed += OnPopupCardsInfoChanged;
            popup.Closed += OnPopupCardsInfoClosed;
        }

        /// <summary>
        /// CanHideRewardData is raised as soon as the move starts, not when it ends. IsReturned
        /// waits for ReturnFinished.
        /// </summary>
        public void Return()
        {
            MoveCard(_returnProperties);
            
            OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.CanHideRewardData));
        }
        
        /// <summary>
        /// Always stops the wiggle, but starts a move only when a reward is set and its type is one
        /// of the three cases.
        /// </summary>
        public void Collect()
        {
            _innerCard.StopWiggle();
            
            if (_reward != null)
            {
                switch (_reward.RewardType)
                {
                    case ExpeditionRewardTypeEnum.Card:
                        MoveCard(_collectCardProperties);
                        break;
                    case ExpeditionRewardTypeEnum.Coins:
                        MoveCard(_collectCoinsProperties);
                        break;
                    case ExpeditionRewardTypeEnum.Premium:
                        MoveCard(_collectPremiumProperties);
                        break;
                }
            }
        }

        /// <summary>
        /// The running tween is sped up through its timeScale, and MoveCard shortens later moves,
        /// so both current and future motion get faster.
        /// </summary>
        public void IncreaseSpeed()
        {
            _animator.SetFloat(AnimatorKeySpeed, AnimatorHighSpeed); 
            _speedIncreased = true;
            
            if (_moving)
                _currentTween.timeScale = AnimatorHighSpeed;
        }
        
        public void OnClick()
        {
            if (!Initialized) return;
            
            OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.Clicked));
        }
        
        #endregion
        
        #region PrivateMethods
        
        /// <summary>
        /// Kills every tween whose id is this GameObject first, so only one move runs at a time.
        /// Time -1 means the animation clip length is used. Example: a 1.5 second clip after
        /// IncreaseSpeed, with CanIncreaseSpeed set, takes 1.5 / 5 = 0.3 seconds. The delay is not
        /// shortened.
        /// </summary>
        private void MoveCard(RewardMoveProperties moveProperties, bool playAnimation = true)
        {
            DOTween.Kill(gameObject);

            var time = moveProperties.Time != -1 ? moveProperties.Time : moveProperties.AnimationClip.length;

            if (_speedIncreased && moveProperties.CanIncreaseSpeed)
                time = time / AnimatorHighSpeed;
            
            _currentMoveProperties = moveProperties;
            
            _currentTween = DOTween.To(() => moveProperties.RectTransform.anchoredPosition,
                    x => moveProperties.RectTransform.anchoredPosition = x,
                    moveProperties.Position, time)
                .SetId(gameObject)
                .SetDelay(moveProperties.Delay)
                .SetEase(moveProperties.Ease)
                .SetUpdate(UpdateType.Normal)
                .OnStart(playAnimation ? (TweenCallback) OnMoveStart : null)
                .OnComplete(OnMoveCompleted);
            
            _moving = true;
        }

        /// <summary>
        /// Reads _currentMoveProperties, which always holds the properties of the latest MoveCard
        /// call, and plays the state whose name is stored in Trigger.
        /// </summary>
        private void OnMoveStart()
        {
            Debug.Log("setting trigger: " + _currentMoveProperties.Trigger);
            _animator.Play(_currentMoveProperties.Trigger);
        }

        private void OnMoveCompleted()
        {
            _moving = false;
        }
        
        /// <summary>
        /// Cards take their background and icon sprites from the card's rarity and id; coins and
        /// premium take theirs from the expedition manager. The resource icon shows the coin sprite
        /// for every type except premium.
        /// </summary>
        private void SetIcons()
        {
            switch (_reward.RewardType)
            {
                case ExpeditionRewardTypeEnum.Card:
                    var cardReward = _reward as ExpeditionRewardCard;

                    _background.sprite = _manager.GetCardRewardBackgroundByRarity(_userCard.CardData.Rarity);
                    _openedBackground.sprite =
                        CardGraphicDataStorage.GetCardBackGroundByRarity(_userCard.CardData.Rarity);
                    _icon.sprite = CardGraphicDataStorage.GetCardIconByCardId(cardReward.CardId);
                    _imageRewardResourceIcon.sprite = _spriteCoin;
                    break;
                case ExpeditionRewardTypeEnum.Coins:
                    _background.sprite = _manager.GetCoinsBackground();
                    _icon.sprite = _manager.GetCoinsIcon();
                    _imageRewardResourceIcon.sprite = _spriteCoin;
                    break;
                case ExpeditionRewardTypeEnum.Premium:
                    _background.sprite = _manager.GetPremiumBackground();
                    _icon.sprite = _manager.GetPremiumIcon();
                    _imageRewardResourceIcon.sprite = _spritePremium;
                    break;
            }
        }

        /// <summary>
        /// Only coins and premium are credited here, by the reward Count. Card rewards were already
        /// added to the collection while the card opened.
        /// </summary>
        private void Collected()
        {
            _innerCard.PlayFxCollect();
            
            switch (_reward.RewardType)
            {
                case ExpeditionRewardTypeEnum.Premium:
                    GameCore.Instance.UserStorage.UpdatePremium(_reward.Count);
                    break;
                case ExpeditionRewardTypeEnum.Coins:
                    GameCore.Instance.UserStorage.UpdateCoins(_reward.Count);
                    break;
            }
        }

        private void Finished()
        {
            OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.Collected));
        }
        
        /// <summary>
        /// Chains straight into the open move after the select step.
        /// </summary>
        private void Selected()
        {
            MoveCard(_openProperties);
        }

        private void StartOpen()
        {
            OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.CanShowRewardData, _reward));
        }

        /// <summary>
        /// For a card, all reward cards start as pending and the progress bar reports how many it
        /// absorbed. Other rewards show the coins block, rebuild its layout so it has its final
        /// size, and then fly the resources to the card.
        /// </summary>
        private void Opened()
        {
            if (_reward.RewardType == ExpeditionRewardTypeEnum.Card)
            {
                _cardsForAdd = _reward.Count;
                _rewardDataCard.UpdateProgressBar(OnProgressBarUpdated);
            }
            else
            {
                _goRewardData.SetActive(true);
                _goRewardCoins.SetActive(true);
                _goRewardCards.SetActive(false);

                LayoutRebuilder.ForceRebuildLayoutImmediate(_goRewardData.gameObject.GetComponent<RectTransform>());

                _rewardDataResources.MoveResources(_goRewardCoins.GetComponent<RectTransform>(),
                    _innerCard.gameObject.transform.localScale, _textCoinsCount.fontSizeMax, OnResourceAddedToCard);
            }

            _innerCard.Open();
        }

        /// <summary>
        /// Example: a reward of 10 cards where the bar absorbs 6 leaves 4 pending, shows 6 added,
        /// adds 6 to the collection and turns on CanExchange, so the card waits for an upgrade or
        /// an exchange. If all 10 are absorbed, the card is marked opened and only the card count
        /// is shown.
        /// </summary>
        private void OnProgressBarUpdated(ushort addedCards)
        {   
            _addedCards = addedCards;
            _cardsForAdd -= _addedCards;
            _cardsForAdd_ui += addedCards;

            if (_addedCards > 0)
            {
                GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity((_reward as ExpeditionRewardCard).CardId,
                    _addedCards);
            }
            
            // Compares only this callback's amount with the full reward count.
            if (_addedCards == _reward.Count)
            {
                IsOpened = true;
                SetRewardUiData();
            }
            else
            {
                _animator.SetBool(AnimatorKeyExchange, true);
            }
        }
        
        /// <summary>
        /// For cards, swaps the closed background for the opened one. The icon is drawn on top, and
        /// both images shrink to 0.97 scale.
        /// </summary>
        private void ShowIcon()
        {
            _icon.transform.SetAsLastSibling();

            if (_reward.RewardType == ExpeditionRewardTypeEnum.Card)
            {
                _background.gameObject.SetActive(false);
                _openedBackground.gameObject.SetActive(true);
            }
            
            _icon.rectTransform.localScale = new Vector3(0.97f, 0.97f, 0.97f);
            _background.rectTransform.localScale = new Vector3(0.97f, 0.97f, 0.97f);
        }

        private void BoomFinished()
        {
            _innerCard.PlayWiggle();
            
            OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.BoomFinished));
        }

        private void ReturnFinished()
        {
            _innerCard.PlayWiggleOpened();
            
            IsReturned = true;
        }

        private void OnChanged(RewardCardEventArgs e)
        {
            Changed?.Invoke(this, e);
        }
        
        #endregion

        public void OnButtonUpgradeClick()
        {
            OpenPopupCardsInfo();
        }
        
        #region OnPopupEvents
        
        /// <summary>
        /// An upgrade spends at most the cards needed for the next level. Example: 4 pending and 3
        /// needed puts 3 into the collection and leaves 1 pending. When no upgrading data is
        /// returned for the current level, nothing is spent.
        /// </summary>
        private void OnPopupCardsInfoChanged(object sender, PopupCardsInformationEventArgs e)
        {
            switch (e.EventType)
            {
                case PopupCardsInformationEventTypeEnum.Upgrade:

                    var upgradeData =
                        GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);
                    
                    if (upgradeData != null)
                    {
                        var count = (ushort) Mathf.Clamp(_cardsForAdd, 0, upgradeData.CardsCount);

                        _cardsForAdd -= count;
                        _cardsForAdd_ui += count;

                        GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_userCard.CardId, count);
                    }
                    
                    // The progress bar level-up runs only while the card is still unopened.
                    if (!IsOpened)
                    {
                        _rewardDataCard.LevelUp(_cardsForAdd);
                    }

                    SetRewardUiData();
                    
                    // With nothing pending, the upgrade info and exchange are turned off and the
                    // card counts as opened. Otherwise the upgrade info shows the next level, or
                    // hides when no further upgrading data exists.
                    if (_cardsForAdd == 0)
                    {
                        _innerCard.HideUpgradeInfo();
                        _animator.SetBool(AnimatorKeyExchange, false);
                        IsOpened = true;
                    }
                    else if (upgradeData != null)
                    {
                        _innerCard.ShowUpgradeInfo((ushort)(_userCard.Level + 1));
                    }
                    else
                    {
                        _innerCard.HideUpgradeInfo();
                    }

                    // The reward is cast to ExpeditionRewardCard, which selects the constructor
                    // that fills RewardCard and leaves Reward null.
                    OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.Upgraded, _reward as ExpeditionRewardCard));
                    
                    break;
                case PopupCardsInformationEventTypeEnum.Exchange:

                    OnButtonExchangeClick();
                    
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes both handlers when the popup closes, so the popup holds no references back
        /// to this card.
        /// </summary>
        private void OnPopupCardsInfoClosed(object sender, EventArgs e)
        {
            var popupInfo = sender as PopupCardsInformation;
            if (popupInfo != null)
            {
                popupInfo.Changed -= OnPopupCardsInfoChanged;
                popupInfo.Closed -= OnPopupCardsInfoClosed;
            }
        }
        
        /// <summary>
        /// When cards are pending and another level exists, the upgrade info for the next level is
        /// shown before the exchange. The pending count is not reduced here, so SetRewardUiData
        /// still prices the coins. Example: 4 cards at a return cost of 5 each shows 20.
        /// </summary>
        public void OnButtonExchangeClick()
        {
            if (_cardsForAdd > 0)
            {
                var data = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);

                if (data != null)
                {
                    _innerCard.ShowUpgradeInfo((ushort)(_userCard.Level + 1));
                }
            }

            GameCore.Instance.RewardCardsExchangeManager.ExchangeCard(_userCard.CardId, _cardsForAdd);

            SetRewardUiData();
            
            // Only an unopened card plays the animation that flies the coins in; IsOpened is then
            // set in OnCoinsAddedtoCard.
            if (!IsOpened)
            {
                var rectTransform = _goRewardCoins.GetComponent<RectTransform>();
                _rewardDataCard.HideExchange(rectTransform, _innerCard.gameObject.transform.localScale,
                    _textCoinsCount.fontSizeMax,
                    OnCoinsAddedtoCard);
                
                _animator.SetBool(AnimatorKeyExchange, false);
            }
        }
        /// <summary>
        /// Called when the exchanged coins reach the card. It marks the card opened, shows the
        /// coins and reports Exchanged.
        /// </summary>
        private void OnCoinsAddedtoCard()
        {
            IsOpened = true;
            
            _canvasGroupRewardCoins.alpha = 1;

            OnChanged(new RewardCardEventArgs(RewardCardEventTypeEnum.Exchanged,
                _reward as ExpeditionRewardCard));
        }
        
        /// <summary>
        /// Called when coins or premium reach the card. It marks the card opened and makes the data
        /// block and coins block fully visible.
        /// </summary>
        private void OnResourceAddedToCard()
        {
            IsOpened = true;

            _canvasGroupRewardCoins.alpha = 1;
            _canvasGroupRewardData.alpha = 1;
        }
        #endregion
        
        /// <summary>
        /// Hides the block when there is nothing to show. On first show it fades in over 0.5
        /// seconds. It shows the added card count when any cards were added, and the coin value of
        /// the pending cards when any are pending; then the layout is rebuilt so the new texts size
        /// at once.
        /// </summary>
        private void SetRewardUiData()
        {
            if (_cardsForAdd_ui == 0 && _cardsForAdd == 0)
            {
                _goRewardData.SetActive(false);
                return;
            }
            
            if (!_goRewardData.activeSelf)
            {
                _goRewardData.SetActive(true);
                
                DOTween.To(() => _canvasGroupRewardData.alpha, x => _canvasGroupRewardData.alpha = x, 1, 0.5f);
            }

            if (_cardsForAdd_ui > 0)
            {
                _goRewardCards.SetActive(true);
                _textCardsCount.text = _cardsForAdd_ui.ToString();
                _imageRewardCardIcon.sprite =
                    CardGraphicDataStorage.GetCardExchangeIconByRarity(_userCard.CardData.Rarity);
            }
            else
            {
                _goRewardCards.SetActive(false);
            }

            if (_cardsForAdd > 0)
            {
                var cost = _cardsForAdd *
                           GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_userCard.CardData.Rarity);
                
                _goRewardCoins.SetActive(true);
                _textCoinsCount.text = cost.ToString();
            }
            else
            {
                _goRewardCoins.SetActive(false);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(_goRewardData.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Values set in the inspector for one move. The default _time of -1 makes MoveCard use the
    /// clip length instead of a fixed duration.
    /// </summary>
    [Serializable]
    internal class RewardMoveProperties
    {   
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private Vector2 _position;
        [SerializeField] private AnimationClip _animationClip;
        [SerializeField] private float _time = -1;
        [SerializeField] private float _delay;
        [SerializeField] private Ease _ease;
        [SerializeField] private string _trigger;
        [SerializeField] private bool _canIncreaseSpeed;

        public RectTransform RectTransform => _rectTransform;
        public Vector2 Position => _position;
        public AnimationClip AnimationClip => _animationClip;
        public float Time => _time;
        public float Delay => _delay;
        public Ease Ease => _ease;
        public string Trigger => _trigger;
        public bool CanIncreaseSpeed => _canIncreaseSpeed;
    }

    /// <summary>
    /// Each constructor fills at most one of Reward or RewardCard. The static type of the argument
    /// decides which one, so listeners must check the property that matches the event type.
    /// </summary>
    public class RewardCardEventArgs : EventArgs
    {
        public RewardCardEventTypeEnum EventType { get; private set; }
        public ExpeditionReward Reward { get; private set; }
        public ExpeditionRewardCard RewardCard { get; private set; }
        
        public RewardCardEventArgs(RewardCardEventTypeEnum eventType)
        {
            EventType = eventType;
        }
        
        public RewardCardEventArgs(RewardCardEventTypeEnum eventType, ExpeditionReward reward)
        {
            EventType = eventType;
            Reward = reward;
        }
        
        public RewardCardEventArgs(RewardCardEventTypeEnum eventType, ExpeditionRewardCard rewardCard)
        {
            EventType = eventType;
            RewardCard = rewardCard;
        }
    }
}
