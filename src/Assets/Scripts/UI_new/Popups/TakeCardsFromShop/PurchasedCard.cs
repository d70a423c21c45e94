/*
 * Shows one card bought in the shop as it flies in, sits on display and is collected. It also
 * splits the bought copies between copies the player keeps and leftover copies that pay out as
 * coins. Init places the card, looks up its user card data and runs UpdateReceiveCards and then
 * UpdateRewardUiData. MoveCardToPresentationPivot (or IncreaseSpeed to hurry it) and
 * MoveCardToCollectPivot drive the DOTween animations, and their completion callbacks set State.
 * Every tween uses the game object as its id, so IncreaseSpeed can kill them all at once. The card
 * info popup's Changed event reruns the split and the UI refresh.
 */
using System;
using Assets.Scripts.Cards;
using Assets.Scripts.System.Data;
using Assets.Scripts.UI_new.Popups.CardInfo;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Utils;

namespace Assets.Scripts.UI_new.Popups.TakeCardsFromShop
{
    public class PurchasedCard : MonoBehaviour
    {
        [Header("UI")] [SerializeField] private Image _icon;
        [SerializeField] private Image _background;

        [Header("Reward data")] 
        [SerializeField] private GameObject _cardsGroup;
        [SerializeField] private TextMeshProUGUI _textCardsCount;
        [SerializeField] private Image _imageCard;

        [Space(7)] [SerializeField] private GameObject _coinsGroup;
        [SerializeField] private TextMeshProUGUI _textCoinsCount;

        [Header("Upgrade")]
        [SerializeField] private GameObject _goUpgrade;
        [SerializeField] private TextMeshProUGUI _textUpgrade;

        [Header("New Card Top")] 
        [SerializeField] private Image _newTop;
        [SerializeField] private RectTransform _newText;
        /// <summary>
        /// Anchored positions for the new-card label: _topPosWithUpgrade is used while the upgrade
        /// indicator is active in the hierarchy, and _topPos is used otherwise.
        /// </summary>
        [SerializeField] private Vector2 _topPosWithUpgrade;
        [SerializeField] private Vector2 _topPos;

        private RectTransform _rectTransform;
        private RectTransform _presentationPivot;
        private RectTransform _collectPivot;
        /// <summary>
        /// World position copied once in Init; the flying coins clone tweens toward it.
        /// </summary>
        private Vector3 _coinsCollectPosition;

        /// <summary>
        /// Set only from tween completion callbacks: StayingOnPresentationPivot after the
        /// presentation move, and Collected after the collect move, which runs only when some
        /// copies are received.
        /// </summary>
        public PurchasedCardStateEnum State { get; private set; }
        
        private Animator _animator;
        private const string AnimatorKeyShow = "Show";

        private const float _defaultMoveTime = 0.7f;
        private const float _smallMoveTime = 0.05f;

        private UserCard _userCard;
        /// <summary>
        /// _extraCards starts as the bought count; after UpdateReceiveCards it holds only the
        /// copies beyond what the next upgrade needs, while _cardsThatUserWillReceive accumulates
        /// the copies that are kept.
        /// </summary>
        private uint _extraCards;
        private uint _cardsThatUserWillReceive;
        private uint _cardId;
        private RectTransform _flyingCoins;
        /// <summary>
        /// Binding to the card's new-state, kept so it can be disconnected before rebinding and on
        /// destroy.
        /// </summary>
        private IDisposable isNewSubscription;

        /// <summary>
        /// Unpacks a StartPivotData into a position and a size for the main overload.
        /// </summary>
        public void Init(PurchasedCardData purchasedCardData, StartPivotData startPivot, RectTransform presentationPivot, RectTransform collectPivot, RectTransform coinsCollectPivot)
        {
            Init(purchasedCardData, startPivot.Position, startPivot.SizeDelta, presentationPivot, collectPivot, coinsCollectPivot);
        }

        public void Init(PurchasedCardData purchasedCardData, Vector3 startPosition, Vector2 startSize, RectTransform presentationPivot, RectTransform collectPivot, RectTransform coinsCollectPivot)
        {
            _rectTransform = gameObject.GetComponent<RectTransform>();
            _animator = gameObject.GetComponent<Animator>();    
            
            _presentationPivot = presentationPivot;
            _collectPivot = collectPivot;
            _coinsCollectPosition = coinsCollectPivot.position;
            
            _rectTransform.position = startPosition;
            _rectTransform.sizeDelta = startSize;
            _cardId = purchasedCardData.CardId;
            _userCard = GameCore.Instance.CardManager.GetUserCardDataById((CardIdEnum)purchasedCardData.CardId);
            // If the player has no record of this card, the code adds a quantity of zero and looks
            // the card up again; the lines below then dereference _userCard.
            if (_userCard == null)
            {
                GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity((CardIdEnum)purchasedCardData.CardId, 0);
                _userCard = GameCore.Instance.CardManager.GetUserCardDataById((CardIdEnum)purchasedCardData.CardId);
            }

            _extraCards = purchasedCardData.CardsCount;

            _icon.sprite = CardGraphicDataStorage.GetCardIconByCardId(_userCard.CardId);
            _background.sprite = GameCore.Instance.ExpeditionManager.GetCardRewardBackgroundByRarity(_userCard.CardData.Rarity);
            _newTop.sprite = CardGraphicDataStorage.GetCardNewTopBackByRarity(_userCard.CardData.Rarity);
            
            // Order matters: the split must run first, because the UI refresh reads the counts it
            // produces.
            UpdateReceiveCards();
            UpdateRewardUiData();
        }

        public void MoveCardToPresentationPivot()
        {
            // Tweens localPosition to zero, the parent's origin, after a 0.1 s delay with an
            // InOutBack ease, and sets State on arrival; the size tween and the Show trigger start
            // at the same moment.
            Move(_rectTransform, Vector3.zero, _defaultMoveTime, 0.1f, ReachedPresentationPivot,Ease.InOutBack);
            Resize(new Vector3(250, 320, 0), _defaultMoveTime);
            _animator.SetTrigger(AnimatorKeyShow);
        }

        public void IncreaseSpeed()
        {
            // Kills every tween tagged with this game object, including the running move and
            // resize. It then restarts them from the current values with 0.05 s and no delay, and
            // sets the animator's Speed to 3.
            DOTween.Kill(gameObject);
            Move(_rectTransform, Vector3.zero, _smallMoveTime,0, ReachedPresentationPivot, Ease.Linear);
            Resize(new Vector3(250, 320, 0), _smallMoveTime);
            _animator.SetFloat("Speed", 3);
        }

        public void MoveCardToCollectPivot()
        {
            // Only a card that grants copies flies to the collect pivot, so State becomes
            // Collected only in that case; the shrink to zero scale below runs either way.
            if (_cardsThatUserWillReceive > 0)
            {
                DOTween.To(() => _rectTransform.position, x => { _rectTransform.position = x; }, _collectPivot.position,
                        _defaultMoveTime)
                    .SetId(gameObject)
                    .OnComplete(ReachedCollectPivot);
            }

            DOTween.To(()=> _rectTransform.localScale, x=> { _rectTransform.localScale = x; }, Vector3.zero,_defaultMoveTime)
                .SetId(gameObject);

            if (_extraCards > 0)
            {
                // The coins group is cloned onto the popup root canvas, found by tag, with its
                // scale, size and position copied, so the clone starts where the original sits but
                // no longer shrinks with the card; the original is then hidden.
                var root = GameObject.FindWithTag("CanvasRootPopup");
                var rootRt = root.GetComponent<RectTransform>();
                var rt = _coinsGroup.GetComponent<RectTransform>();
                
                _flyingCoins =  Instantiate(_coinsGroup, rootRt).GetComponent<RectTransform>();
                _flyingCoins.localScale =  rt.localScale;
                _flyingCoins.sizeDelta = rt.sizeDelta;
                _flyingCoins.position = rt.position;
                _coinsGroup.SetActive(false);

                // The clone moves to the coins collect position and shrinks over 0.65 s;
                // OnCoinsFlew destroys it when the move finishes.
                DOTween.To(()=> _flyingCoins.position, x=> { _flyingCoins.position = x; },_coinsCollectPosition,0.65f)
                    .SetId(gameObject)
                    .OnComplete(OnCoinsFlew);
                
                DOTween.To(()=> _flyingCoins.localScale, x=> { _flyingCoins.localScale = x; }, Vector3.zero,0.65f)
                    .SetId(gameObject)
                    .SetEase(Ease.InSine);
            }
        }

        public void ExchangeCards()
        {
            // Exchanges only the leftover copies, not those kept toward the upgrade; the count is
            // cast to ushort.
            if (_extraCards > 0)
            {
                GameCore.Instance.RewardCardsExchangeManager.ExchangeCard(_userCard.CardId, (ushort)_extraCards);
            }
        }

        public void OpenPopupCardsInfo()
        {
            GameCore.Instance.Analytics.SetCallPlace("PurchasedCards");

            // The popup shows the owned quantity plus the leftover copies. Changed reruns the
            // split and the UI refresh, and Closed removes both handlers.
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(_userCard.CardData, true, 3, cardLevel: _userCard.Level, cardQuantity: (ushort)(_userCard.Quantity + _extraCards)));
            popup.Changed += OnPopupCardsInfoChanged;
            popup.Closed += OnPopupCardsInfoClosed;
        }

        private void OnCoinsFlew()
        {
            if (_flyingCoins != null)
            {
                DestroyImmediate(_flyingCoins.gameObject);
            }
        }

        private void OnPopupCardsInfoChanged(object sender, PopupCardsInformationEventArgs e)
        {
            UpdateReceiveCards();
            UpdateRewardUiData();
        }

        private void OnPopupCardsInfoClosed(object sender, EventArgs e)
        {
            // Handlers are removed only when the sender really is a PopupCardsInformation.
            var popup = sender as PopupCardsInformation;
            if (popup != null)
            {
                popup.Changed -= OnPopupCardsInfoChanged;
                popup.Closed -= OnPopupCardsInfoClosed;
            }
        }
        
        /// <summary>
        /// Moves copies from _extraCards into _cardsThatUserWillReceive, up to the number still
        /// needed for the next level, and credits them through AddCardQuantity. The leftover is
        /// stored in _userCard.Extra. Example: required 10, owned 7 and bought 5 give a want of 3,
        /// so 3 are kept and 2 stay extra. Without upgrading data for the level and rarity, nothing
        /// changes.
        /// </summary>
        private void UpdateReceiveCards()
        {
            var cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);
            if (cardUpgradingData != null)
            {
                // The Max with zero keeps the result non-negative when the player already owns
                // enough: required 10 and owned 12 give 0, so every bought copy stays extra.
                uint cardsThatUserWant = (uint)Mathf.Max(0, (int)cardUpgradingData.CardsCount - _userCard.Quantity);
                var cardsToCollect = _extraCards <= cardsThatUserWant ? _extraCards : cardsThatUserWant;
                _extraCards -= cardsToCollect;
                _cardsThatUserWillReceive += cardsToCollect;
                _userCard.Extra = (int)_extraCards;
                GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_userCard.CardId, (ushort)cardsToCollect);
            }
        }

        /// <summary>
        /// Shows the kept count on the cards badge. The coins text is the leftover copies times the
        /// rarity's return cost, so 2 copies at a cost of 50 show 100. Both groups are hidden when
        /// their count is zero.
        /// </summary>
        private void UpdateRewardUiData()
        {
            if (_cardsThatUserWillReceive > 0)
            {
                _textCardsCount.text = _cardsThatUserWillReceive.ToString();
                _cardsGroup.SetActive(true);
            }
            else
            {
                _cardsGroup.SetActive(false);
            }
            
            if (_extraCards > 0)
            {
                var cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity); 
                if (cardUpgradingData != null)
                {
                    // The upgrade indicator shows the next level number, so level 4 shows 5.
                    _textUpgrade.text = (_userCard.Level + 1).ToString();
                    _textCoinsCount.text = (_extraCards * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_userCard.CardData.Rarity)).ToString();
                    _goUpgrade.SetActive(true);
                }
                else
                {
                    _goUpgrade.SetActive(false);
                }
                
                _coinsGroup.SetActive(true);
            }
            else
            {
                _goUpgrade.SetActive(false);
                _coinsGroup.SetActive(false);
            }

            // Disconnects any earlier binding first, so repeated refreshes, such as those from the
            // info popup, keep only one callback.
            ConnectionCollection.DisconnectSafe(isNewSubscription);
            isNewSubscription = ClientPersistentStorage.data.BindToCardIsNew((CardIdEnum)_cardId).Bind(value =>
            {
                var isActive = value == CardDiscoverState.New;
                SetActiveSafe(_newTop, isActive);
                SetActiveSafe(_newText, isActive);
                if (isActive)
                {
                    // Reads the upgrade indicator state set above, so this binding has to stay
                    // after the upgrade branch.
                    _newText.anchoredPosition = !_goUpgrade.activeInHierarchy ? _topPos : _topPosWithUpgrade;
                }
            });
        }

        private void OnDestroy()
        {
            // Disconnects the binding so its callback stops touching this card's UI once the card
            // is destroyed.
            ConnectionCollection.DisconnectSafe(isNewSubscription);
        }

        private void Move(RectTransform rectTransform, Vector3 position, float time, float delay,
            TweenCallback callBackAction, Ease ease)
        {
            // The tween runs on localPosition, so the target is relative to the parent.
            DOTween.To(() => rectTransform.localPosition, x => { rectTransform.localPosition = x; }, position,
                    time).SetId(gameObject)
                .OnComplete(callBackAction)
                .SetDelay(delay)
                .SetEase(ease);
        }

        private void Resize(Vector3 targetSize, float time)
        {
            // sizeDelta is tweened as a Vector3 and written back as a Vector2, so the target's z
            // is dropped; OutBounce gives the landing bounce.
            DOTween.To(()=> (Vector3)_rectTransform.sizeDelta, x=> { _rectTransform.sizeDelta = x; }, targetSize,time)
                .SetId(gameObject)
                .SetEase(Ease.OutBounce);
        }

        private void ReachedPresentationPivot()
        {
            State = PurchasedCardStateEnum.StayingOnPresentationPivot;
        }

        private void ReachedCollectPivot()
        {
            State = PurchasedCardStateEnum.Collected;
        }
    }

    /// <summary>
    /// Start position and size that the first Init overload passes through.
    /// </summary>
    public class StartPivotData
    {
        public Vector3 Position;
        public Vector2 SizeDelta;

        public StartPivotData(Vector3 position, Vector2 sizeDelta)
        {
            Position = position;
            SizeDelta = sizeDelta;
        }
    }
}
