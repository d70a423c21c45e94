/*
 * Shows one card in a card menu by borrowing a rendered image from the shared card cache instead
 * of drawing it itself. UpdateCard copies the card's state and asks MenuCardManager.cardCache to
 * render a MenuCardControllerShort for the card id, then points the RawImage's uvRect at that id's
 * region of the shared texture. Init and Reactivate set the card data, look up the user's owned
 * card, subscribe to the card's discover state and re-render. If Init runs before Start, it shows
 * the cache's region 0, and Start does the first real render. Moves are DOTween tweens tagged with
 * the gameObject, and they report through movementFinished.
 */
using System;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Data;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Cards;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZergRush;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards {
    public class MenuCardControllerFlat : ConnectableObject {
        /// <summary>
        /// Raised by OnCardClicked in both of its branches.
        /// </summary>
        public EventStream click = new EventStream();
        /// <summary>
        /// Raised by OnPointerDown, and only for pointer events.
        /// </summary>
        public EventStream pointerDown = new EventStream();
        /// <summary>
        /// Raised when a tween finishes, when LerpMoveTo is already at its target, and by
        /// StopMoving.
        /// </summary>
        public EventStream movementFinished = new EventStream();

        [Header("UI")]
        [SerializeField]
        public RawImage _img;

        [SerializeField]
        TutorMarkedObject _tutorObj;

        /// <summary>
        /// Time.time in seconds, recorded only for clicks while the card is not selected.
        /// </summary>
        public float lastCardClickTime;

        [Header("Animations")]
        [SerializeField]
        Animator _animator;

        /// <summary>
        /// Awake sets both fields to the same component: AnchoredPosition reads RectTransform,
        /// while tweens and moves write _rectTransform.
        /// </summary>
        public RectTransform RectTransform;
        public RectTransform _rectTransform;
        /// <summary>
        /// Chooses between the two branches of OnCardClicked.
        /// </summary>
        bool _selected = false;

        public CardData CardData { get; private set; }
        public UserCard UserCard { get; private set; }
        public bool CardInBattleDeck { get; set; }
        public Vector2 AnchoredPosition { get { return RectTransform.anchoredPosition; } }
        public byte CardsCount { get; private set; }

        /// <summary>
        /// Helper timestamp in seconds, written on unselected clicks.
        /// </summary>
        long _lastClickTime;
        const float DoubleClickTime = 0.5f;

        /// <summary>
        /// Set once by Start, and read by Init to decide whether UpdateCard can run yet.
        /// </summary>
        bool started = false;
        /// <summary>
        /// Passed to the cached short view as its isNew flag.
        /// </summary>
        bool newTopVisible;

        void Awake() {
            RectTransform = _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// A card that got Init before Start is rendered here; a card without CardData stays
        /// unrendered.
        /// </summary>
        void Start() {
            if (started) return;

            started = true;

            if (CardData == null) return;
            UpdateCard();
        }

        /// <summary>
        /// Fields are copied into locals so the cache callback renders this call's values, whenever
        /// the cache invokes it. CardData must be set, since its Id keys the cache.
        /// </summary>
        public void UpdateCard() {
            var cardDataCopy = CardData;
            var cardInDeckCopy = CardInBattleDeck;
            var cardCountCopy = CardsCount;
            var newTopCopy = newTopVisible;

            MenuCardManager.cardCache.Cache(view => {
                var menuCard = view.GetComponent<MenuCardControllerShort>();

                menuCard.Init(cardDataCopy, cardInDeckCopy, cardCountCopy, newTopCopy);
            }, (int) cardDataCopy.Id);

            // Guards against an unassigned or destroyed image; Init uses _img without this check.
            if (_img) {
                _img.uvRect = MenuCardManager.cardCache.TextureRectForId((int) cardDataCopy.Id);
            }
        }

        void ReleaseCachedImage() {
        }

        /// <summary>
        /// Drops the discover-state subscription so its callback can no longer call UpdateCard on
        /// this object.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            ReleaseCachedImage();
            discoverStateConnection.DisconnectSafe();
        }

        /// <summary>
        /// Replaced on each InitDiscoverStateConnection call, which first disconnects the previous
        /// one.
        /// </summary>
        IDisposable discoverStateConnection;

        /// <summary>
        /// CardData must be assigned before the UserCard lookup and the discover subscription,
        /// which both read CardData.Id. The subscription must run before UpdateCard so
        /// newTopVisible is current.
        /// </summary>
        public void Init(CardData cardData, bool inBattleDeck, byte count) {
            ReleaseCachedImage();
            CardData = cardData;
            CardsCount = count;
            UserCard = GameCore.Instance.CardManager.GetUserCardDataById(CardData.Id);
            CardInBattleDeck = inBattleDeck;
            InitDiscoverStateConnection();
            if (started)
                UpdateCard();
            else
                _img.uvRect = MenuCardManager.cardCache.TextureRect(0);

            SetUiVisibilityState();
            _img.texture = MenuCardManager.cardCache.texture;

            SetUniqueTutorName();
        }

        /// <summary>
        /// Reuses the CardData from an earlier Init, so Init must have run first. UserCard is
        /// looked up again because the user's ownership may have changed, and the same state is
        /// forwarded to superviser when one is set.
        /// </summary>
        public void Reactivate(bool inBattleDeck, byte count) {
            UserCard = GameCore.Instance.CardManager.GetUserCardDataById(CardData.Id);
            Utils.SetActiveSafe(gameObject, true);
            CardInBattleDeck = inBattleDeck;
            CardsCount = count;
            InitDiscoverStateConnection();
            UpdateCard();
            SetUiVisibilityState();

            SetUniqueTutorName();

            if (superviser != null)
                superviser.Reactivate(inBattleDeck, count);
        }

        /// <summary>
        /// Clears the flag and the old subscription first, so a card the user does not own never
        /// shows the new marker.
        /// </summary>
        public void InitDiscoverStateConnection() {
            newTopVisible = false;
            discoverStateConnection.DisconnectSafe();
            if (UserCard == null)
                return;

            var discoverState = ClientPersistentStorage.data.BindToCardIsNew(CardData.Id);
            newTopVisible = discoverState.value == CardDiscoverState.New;

            // Values held in a StaticCell never change, so no listener is attached for them; for
            // the others, the marker is hidden and the card re-rendered once the state becomes
            // Known.
            if (!(discoverState is StaticCell<CardDiscoverState>)) {
                discoverStateConnection = discoverState.ListenUpdates(s => {
                    if (s == CardDiscoverState.Known) {
                        newTopVisible = false;
                        UpdateCard();
                    }
                });
            }
        }

        public void Deactivate() {
            // Returns early if the object is already inactive, so the release step is skipped.
            if (!gameObject.activeSelf) return;

            gameObject.SetActive(false);
            ReleaseCachedImage();
        }

        /// <summary>
        /// Changing the anchors shifts where anchoredPosition lands, so the world position is saved
        /// and restored to keep the card still on screen.
        /// </summary>
        public void SetAnchors(Vector2 min, Vector2 max) {
            var pos = _rectTransform.position;
            _rectTransform.anchorMin = min;
            _rectTransform.anchorMax = max;
            _rectTransform.position = pos;
        }

        /// <summary>
        /// Stops any tween tagged with this gameObject, completing it first if asked. The z of the
        /// Vector3 is dropped, and no movementFinished is sent.
        /// </summary>
        public void MoveTo(Vector3 position, bool completePreviousTween = false) {
            DOTween.Kill(gameObject, completePreviousTween);
            _rectTransform.anchoredPosition = position;
        }

        public void LerpMoveTo(Vector2 position, bool completePreviousTween = false) {
            DOTween.Kill(gameObject, completePreviousTween);
            // A move of zero distance finishes at once, so listeners still get movementFinished.
            if (_rectTransform.anchoredPosition == position) {
                OnMoveCompleted();
                return;
            }

            // Duration is random between 0.4 and 0.6 s, so cards sent together arrive at slightly
            // different times.
            DOTween.To(() => _rectTransform.anchoredPosition, x => _rectTransform.anchoredPosition = x, position, UnityEngine.Random.Range(0.4f, 0.6f))
                   .SetEase(Ease.InSine)
                   .OnComplete(OnMoveCompleted)
                   .SetId(gameObject);
        }

        /// <summary>
        /// Without the equality shortcut, a zero-distance move still waits the full time before
        /// movementFinished.
        /// </summary>
        public void LerpMoveTo(Vector2 position, float time, bool completePreviousTween = false) {
            DOTween.Kill(gameObject, completePreviousTween);

            DOTween.To(() => _rectTransform.anchoredPosition, x => _rectTransform.anchoredPosition = x, position, time)
                   .SetEase(Ease.InSine)
                   .OnComplete(OnMoveCompleted)
                   .SetId(gameObject);
        }

        /// <summary>
        /// The count is set to 2 here and to 1 in RemoveCard; the short view only tells one card
        /// from more than one.
        /// </summary>
        public void AddCard() {
            CardsCount = 2;
            UpdateCard();
        }

        public void RemoveCard() {
            CardsCount = 1;
            UpdateCard();
        }

        public void OnCardClicked() {
            // Both branches notify the tutor, raise click and log analytics; only an unselected
            // click records the click times.
            if (!_selected) {
                if (Tutor.Tutor.isTutorActive)
                    Tutor.Tutor.instance.SendTutorCustomMessage("menu_card_clicked");
                lastCardClickTime = Time.time;
                click.Send();
                GameCore.Instance.Analytics.LogCardClick(CardData, CardInBattleDeck);
                _lastClickTime = Helper.GetTimeStampInSeconds();
            }
            else {
                if (Tutor.Tutor.isTutorActive)
                    Tutor.Tutor.instance.SendTutorCustomMessage("menu_card_clicked");
                click.Send();
                GameCore.Instance.Analytics.LogCardClick(CardData, CardInBattleDeck);
            }
        }

        public void SetUniqueTutorName() {
            if (Tutor.Tutor.isTutorActive) {
                var cardId = CardData.Id;
                // For example, card id 7 in the battle deck gets the name
                // "menu_battledeck_card_7".
                string objName = CardInBattleDeck ? "menu_battledeck_card_" : "menu_collection_card_";

                objName += cardId;
                _tutorObj.SetName(objName);
            }
        }

        public void OnPointerDown(BaseEventData e) {
            var pointerEvent = e as PointerEventData;
            if (pointerEvent == null)
                return;

            pointerDown.Send();
        }

        void SetUiVisibilityState() {
            // Cards the user does not own are greyed through the shared grayscale material; null
            // restores the default UI material.
            if (UserCard == null) {
                _img.material = PersistentRefs.instance.grayScaleMat;
            }
            else {
                _img.material = null;
            }
        }

        void OnMoveCompleted() {
            movementFinished.Send();
        }

        /// <summary>
        /// Unlike MoveTo, always raises movementFinished after killing the tween.
        /// </summary>
        void StopMoving(bool completePreviousTween) {
            DOTween.Kill(gameObject, completePreviousTween);
            movementFinished.Send();
        }

        public MenuCardController superviser;

        /// <summary>
        /// Only clears the animator's "Activated" bool.
        /// </summary>
        public void PlayDeselectAnimation() {
            _animator.SetBool("Activated", false);
        }
    }
}
