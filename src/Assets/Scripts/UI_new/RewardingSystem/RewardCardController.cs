/*
 * Drives one reward card in the rewarding UI. It binds a LoyaltyRewardWrapper's reward to the
 * card's UI, upgrade, exchange and effect components, moves the card between configured positions
 * with DOTween, and plays Animator states by name. Init must run before Appear, which does nothing
 * until Initialized is set. Reset returns the card to its start position and Appear state so it
 * can be initialized again. Each move stores its RewardMoveProperties so the tween's start
 * callback can play that move's state. Clicks during a move speed up the animator instead of
 * reaching listeners, and a per-frame check fades a new-card badge in or out.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.System.RewardingSystem;
using Assets.Scripts.UI_new.RewardingSystem.RewardData;
using LorbeRen;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;
using Animator = UnityEngine.Animator;

namespace Assets.Scripts.UI_new.RewardingSystem {
    public class RewardCardController : ConnectableObject {
        [Header("Components")] 
        [SerializeField] private RewardCardUi _rewardCardUi;
        [SerializeField] private RewardCardExchange _rewardCardExchange;
        [SerializeField] private RewardCardUpgrade _rewardCardUpgrade;
        [SerializeField] private RewardCardFx _rewardCardFx;

        [Header("Reward data")] 
        [SerializeField] private RewardDataCard _rewardDataCard;
        [SerializeField] private RewardDataResources _rewardDataResources;

        [Header("Audio")] 
        [SerializeField] private AudioClip _audioClipSelectCommonCard;
        [SerializeField] private AudioClip _audioClipSelectRareCard;
        [SerializeField] private AudioClip _audioClipSelectEpicCard;
        [SerializeField] private AudioClip _audioClipSelectLegendaryCard;

        [Header("Positions")] 
        [SerializeField] private Vector2 _startAnchoredPosition;
        [SerializeField] private RewardMoveProperties _appearProperties;
        [SerializeField] private RewardMoveProperties _selectProperties;
        [SerializeField] private RewardMoveProperties _openProperties;
        [SerializeField] private RewardMoveProperties _returnProperties;
        [SerializeField] private RewardMoveProperties _collectCardProperties;
        [SerializeField] private RewardMoveProperties _collectCoinsProperties;
        [SerializeField] private RewardMoveProperties _collectOilProperties;
        [SerializeField] private RewardMoveProperties _collectPremiumProperties;

        [Header("New Card Top")] 
        [SerializeField] private Image _newTop;
        [SerializeField] private RectTransform _newText;

        /// <summary>
        /// Persistent "is new" state for the current card; it stays null for non-card rewards,
        /// which keeps the badge hidden.
        /// </summary>
        private ICell<CardDiscoverState> cardIsNew = null;
        private Tweener newTopTweener;

        public enum State {
            Hidden,
            InTop,
            InTopWithButtons,
            FloatingWithOtherCards
        }

        private RectTransform _rectTransform;
        /// <summary>
        /// The most recent move, read by OnMoveStart so the state played matches the tween that
        /// just started.
        /// </summary>
        private RewardMoveProperties _currentMoveProperties;
        private Animator _animator;

        /// <summary>
        /// These strings serve as Animator state names for Play and, for Appear, as a trigger name
        /// for ResetTrigger.
        /// </summary>
        private const string AnimatorKeyAppear = "Appear";
        private const string AnimatorKeyReopen = "Reopen";
        private const string AnimatorKeyClose = "Close";
        private const string AnimatorKeySpeed = "Speed";
        private const string AnimatorKeyEmptyCollect = "EmptyCollect";
        private const float AnimatorDefaultSpeed = 1f;
        private const float AnimatorHighSpeed = 5f;

        /// <summary>
        /// Once set by a click during a move, it stays on until Reset. Later moves that allow it
        /// then run at one fifth of their time.
        /// </summary>
        private bool _speedIncreased;
        private bool _isMoving;
        private bool _canExchange;
        /// <summary>
        /// Set only when the exchange process reports completion, and cleared by Reset.
        /// </summary>
        public bool IsOpened;

        public EventStream exchangeProcessFinished = new EventStream();
        public EventStream clicked = new EventStream();

        private Cell<bool> showNew = new Cell<bool>();
        
        public bool Initialized { get; private set; }
        public bool IsAvailable => LoyaltyRewardWrapper != null && LoyaltyRewardWrapper.IsAvailable;

        public LoyaltyRewardWrapper LoyaltyRewardWrapper { get; private set; }
        public Reward Reward { get; private set; }
        public RewardType RewardType { get; private set; }
        public RewardCardType Type { get; private set; }
        public UserCard UserCard { get; private set; }

        private void Awake() {
            _rectTransform = GetComponent<RectTransform>();
            _animator = GetComponent<Animator>();
        }

        private void Start() {

        }

        /// <summary>
        /// Card-type rewards look up the player's card by the first card id and pass the wrapper's
        /// exchange data to the exchange component.
        /// </summary>
        public void Init(LoyaltyRewardWrapper loyaltyReward) {
            LoyaltyRewardWrapper = loyaltyReward;
            Init(LoyaltyRewardWrapper.LoyaltyReward.Reward, 
                LoyaltyRewardWrapper.LoyaltyReward.Type, 
                RewardCardType.Loyalty,
                LoyaltyRewardWrapper.CardExchangeData);
        }
        
        private void Init(Reward reward, RewardType rewardType, RewardCardType type, CardExchangeData cardExchangeData = null) {
            // Logs the first card id if there is one, otherwise the reward type.
            Debug.Log($"Init Called with reward: {(reward.Cards.Count > 0 ? reward.Cards[0].Id.ToString() : rewardType.ToString())}");
            
            Reward = reward;
            RewardType = rewardType;
            Type = type;
            UserCard = null;
            
            if (RewardType == RewardType.Card) {
                if (Reward.Cards.Count > 0) {
                    UserCard = GameCore.Instance.CardManager.GetUserCardDataById(Reward.Cards[0].Id);
                } else {
                    Debug.LogError($"[RewardCardUi] Reward card list is empty!");
                    return;
                }
            }
            
            // The badge image and its text start fully transparent; the showNew binding fades both
            // later.
            _newTop.color = new Color(0,0,0,0);
            var textMesh = _newText.GetComponent<TextMeshProUGUI>();
            textMesh.color = new Color(0,0,0,0);

            gameObject.SetActive(true);
            
            // The upgrade component is initialized before the badge binding, which reads its
            // activeInHierarchy to pick the text position.
            _rewardCardUi.Init(this);
            _rewardCardUpgrade.Init(this);
            _rewardCardExchange.Init(this, cardExchangeData);

            cardIsNew = null;

            if (UserCard != null) {
                // Connections from an earlier Init are dropped before the badge binding is made
                // again.
                DisconnectAll();
                
                _newTop.sprite = CardGraphicDataStorage.GetCardNewTopBackByRarity(UserCard.CardData.Rarity);

                // On each showNew value, any running fade is killed and a 0.4 s tween takes both
                // badge alphas to 1 or 0 with white color. When showing, the text goes to x = -11
                // if the upgrade component is active in the hierarchy, otherwise to x = 0.
                collect = showNew.Bind(n => {
                    if (newTopTweener != null)
                        newTopTweener.Kill();
                    
                    newTopTweener = DOTween.To(() => _newTop.color.a, val => { _newTop.color = new Color(1,1,1,val); textMesh.color = new Color(1,1,1,val); }, n ? 1 : 0, 0.4f);
                    
                    if (n)
                        _newText.anchoredPosition = !_rewardCardUpgrade.gameObject.activeInHierarchy ? _topPos : _topPosWithUpgrade;
                });
                
                cardIsNew = ClientPersistentStorage.data.BindToCardIsNew(UserCard.CardId);
            }
            
            Initialized = true;
        }

        void Update() {
            // Resource rewards have no card state, so the badge is forced off.
            if (cardIsNew == null) {
                showNew.value = false;
                return;
            }

            // The badge shows only when all of these hold: the card is undiscovered, the reward is
            // not available, the opened background is under 300 high, and the player's card has
            // level above 1 or quantity above 0.
            showNew.value = cardIsNew.value == CardDiscoverState.Undiscovered &&
                            !IsAvailable &&
                            _rewardCardUi._imageBackgroundOpened.rectTransform.sizeDelta.y < 300 && 
                            (UserCard.Level > 1 || UserCard.Quantity > 0);
        }

        /// <summary>
        /// Puts the card back into its pre-Init state so it can be reused. It clears the reward
        /// data, resets all four sub-components, moves to the start anchored position, restores the
        /// animator speed and plays Appear.
        /// </summary>
        public void Reset() {
            Initialized = false;
            IsOpened = false;

            LoyaltyRewardWrapper = null;

            _rewardCardUi.Reset();
            _rewardCardFx.Reset();
            _rewardCardExchange.Reset();
            _rewardCardUpgrade.Reset();

            _rectTransform.anchoredPosition = _startAnchoredPosition;

            _isMoving = false;
            _speedIncreased = false;
            _currentMoveProperties = null;

            Reward = null;
            UserCard = null;
            cardIsNew = null;

            _animator.SetFloat(AnimatorKeySpeed, AnimatorDefaultSpeed);
            SetState(AnimatorKeyAppear);

            DisconnectAll();
        }

        /// <summary>
        /// Reparents while keeping the old local scale under the new parent and restoring the
        /// previous world position.
        /// </summary>
        public void SetParent(RectTransform parent) {
            var localScale = _rectTransform.localScale;
            var position = _rectTransform.position;

            _rectTransform.SetParent(parent);
            _rectTransform.localScale = localScale;
            _rectTransform.position = position;
        }

        public void Appear() {
            if (!Initialized)
                return;

            _rewardCardFx.Appear();
            _rewardCardUi.ShowIcon();
            
            // Clears any pending Appear trigger before the appear move, whose start callback plays
            // that move's configured state.
            _animator.ResetTrigger(AnimatorKeyAppear);
            MoveCard(_appearProperties);
        }

        public void SetAppearState() {
            SetState(AnimatorKeyReopen);
        }

        public void Close() {
            Debug.Log("Close cards called");
            _rewardCardFx.Close();
            SetState(AnimatorKeyClose);
        }

        /// <summary>
        /// Skips Play when layer 0 is already in the named state, so repeated calls do not restart
        /// the animation.
        /// </summary>
        public void SetState(string state) {
            if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(state)) 
                return;
            _animator.Play(state);
        }

        public void Select() {
            _rewardCardExchange.Select();
            _rewardCardFx.Select();
            _rewardCardUi.StopWiggle();

            MoveCard(_selectProperties);
        }

        public void Return() {
            MoveCard(_returnProperties);
        }

        public void Reopen() {
            SetState(AnimatorKeyReopen);
        }

        /// <summary>
        /// Picks the collect destination by reward type. Other reward types, or a missing reward,
        /// leave the card where it is.
        /// </summary>
        public void Collect() {
            if (Reward == null)
                return;

            _rewardCardUi.StopWiggle();

            switch (RewardType) {
                case RewardType.Card:
                    MoveCard(_collectCardProperties);
                    break;
                case RewardType.Coins:
                    MoveCard(_collectCoinsProperties);
                    break;
                case RewardType.Oil:
                    MoveCard(_collectOilProperties);
                    break;
                case RewardType.Premium:
                    MoveCard(_collectPremiumProperties);
                    break;
            }
        }

        public void EmptyCollect() {
            SetState(AnimatorKeyEmptyCollect);
        }

        #region ICard

        /// <summary>
        /// A click during a move switches the animator to high speed and is not passed on. The
        /// running tween keeps its time, and only later moves that allow it get shorter.
        /// </summary>
        public void OnCardClick() {
            if (_isMoving) {
                IncreaseSpeed();
                return;
            }

            clicked.Send();
        }
        #endregion
        

        public void ShowIcon() {
            _rewardCardUi.ShowIcon();
        }

        public void HideIcon() {
            _rewardCardFx.Close();
            _rewardCardUi.HideIcon();
        }

        public void OpenPopupcardsInfo() {
            _rewardCardExchange.OpenPopupCardsInfo();
        }

        #region Private methods
        /// <summary>
        /// Anchored positions for the new-card text: shifted left when the upgrade element is
        /// shown.
        /// </summary>
        private static Vector2 _topPosWithUpgrade = new Vector2(-11, 129);
        private static Vector2 _topPos = new Vector2(0, 129);

        private void IncreaseSpeed() {
            _speedIncreased = true;
            _animator.SetFloat(AnimatorKeySpeed, AnimatorHighSpeed);
        }

        /// <summary>
        /// Killing every tween tagged with this gameObject without completing it means a new move
        /// replaces the old one, and the old OnMoveCompleted never fires. A Time of -1 uses the
        /// clip length. For example, a 1.2 s clip with speed increased and CanIncreaseSpeed gives
        /// 1.2 / 5 = 0.24 s. The state plays in OnStart, after the delay, and only when
        /// playAnimation is true.
        /// </summary>
        private void MoveCard(RewardMoveProperties moveProperties, bool playAnimation = true) {
            DOTween.Kill(gameObject, false);

            var time = moveProperties.Time != -1 ? moveProperties.Time : moveProperties.AnimationClip.length;

            if (_speedIncreased && moveProperties.CanIncreaseSpeed)
                time /= AnimatorHighSpeed;

            _currentMoveProperties = moveProperties;

            TweenCallback onMoveStarted = null;
            
            if (playAnimation)
                onMoveStarted = OnMoveStart;

            DOTween.To(
                    () => moveProperties.MovableTransform.position, 
                    x => moveProperties.MovableTransform.position = x, 
                    moveProperties.WorldPosition, 
                    time
                    )
                .SetId(gameObject)
                .SetDelay(moveProperties.Delay)
                .SetEase(moveProperties.Ease)
                .SetUpdate(UpdateType.Late)
                .OnStart(onMoveStarted)
                .OnComplete(OnMoveCompleted);

            _isMoving = true;
        }

        private void OnMoveStart() {
            SetState(_currentMoveProperties.Trigger);
        }

        private void OnMoveCompleted() {
            _isMoving = false;
        }

        private void OnExchangeProcessFinished() {
            IsOpened = true;
            exchangeProcessFinished.Send();
        }

        #region Anima
        private void OnAppearFinished() {
            _rewardCardUi.PlayWiggle();
        }

        public void RestoreWiggle()
        {
            _rewardCardUi.PlayWiggle();
        }

        private void OnCardSelected() {
            MoveCard(_openProperties);
        }

        private void OnCardOpenedHalf() {
            _rewardCardUi.SetResizableBack();
            ShowIcon();
        }

        public void StartExchangeProcess() {
            _rewardCardExchange.Process(OnExchangeProcessFinished);
        }

        private void OnCardReturned() {
            _rewardCardUi.PlayWiggle();
        }

        /// <summary>
        /// Credits premium, coins or oil to the user's storage from the reward's resource delta,
        /// then starts the collect effect. Card rewards get no resource credit here.
        /// </summary>
        private void OnCardReachedCollectPosition() {
            switch (RewardType) {
                case RewardType.Premium:
                    GameCore.Instance.UserStorage.UpdatePremium(Reward.ResourcesDelta.Premium);
                    break;
                case RewardType.Coins:
                    GameCore.Instance.UserStorage.UpdateCoins(Reward.ResourcesDelta.Coins);
                    break;
                case RewardType.Oil:
                    GameCore.Instance.UserStorage.AddOil((byte)Reward.ResourcesDelta.Oil);
                    break;
            }

            _rewardCardFx.PlayFxCollect();
        }

        private void OncardCollected() {
            _rewardCardFx.StopFxCollect();
        }
        #endregion

        #region Sound methods
        /// <summary>
        /// Only card rewards play a sound, and the clip is chosen by the card's rarity.
        /// </summary>
        private void PlayOpenSound() {
            if (RewardType != RewardType.Card)
                return;
            
            switch (UserCard.CardData.Rarity) {
                case CardRarityTypeEnum.Common:
                    SoundManager.PlaySound(SoundTypes.UI, _audioClipSelectCommonCard);
                    break;
                case CardRarityTypeEnum.Rare:
                    SoundManager.PlaySound(SoundTypes.UI, _audioClipSelectRareCard);
                    break;
                case CardRarityTypeEnum.Epic:
                    SoundManager.PlaySound(SoundTypes.UI, _audioClipSelectEpicCard);
                    break;
                case CardRarityTypeEnum.Legendary:
                    SoundManager.PlaySound(SoundTypes.UI, _audioClipSelectLegendaryCard);
                    break;
            }
        }
        #endregion
        #endregion
    }
}
