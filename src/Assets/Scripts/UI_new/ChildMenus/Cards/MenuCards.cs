/*
 * Runs the cards menu, which stacks a battle deck above the card collection inside one scrollable
 * content rect. SelfInit wires the island view, both deck controllers, a MenuCardManager and the
 * swap panel. The manager's Changed event is then routed through OnMenuCardManagerChanged, which
 * re-lays out both decks and opens or closes the swap panel. Each frame, Update grows the content
 * height until the deck heights settle, and plays a swipe sound when the content scrolls fast.
 * Selecting a card scrolls the view so that card stays on screen, and a language change triggers a
 * full rebuild.
 */
using System.Collections.Generic;
using Assets.Scripts.Islands;
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;
using Assets.Scripts.UI_new.ChildMenus.Cards.Decks;
using Assets.Scripts.UI_new.ChildMenus.Cards.Miniland;
using Assets.Scripts.UI_new.ChildMenus.Cards.Swap;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.MenuMain;
using LorbeRen;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI_new.ChildMenus.Cards
{
    public class MenuCards : MenuChild
    {
        public VisualCacheGameObject visualCacheObj;

        [Header("Decks")]
        [SerializeField] BattleDeckController _battleDeck;
        [SerializeField] CollectionDeckController _collectionDeck;
        [SerializeField] RectTransform _cardsRoot;
        [SerializeField] MenuCardController _cardSelectionOverlay;

        [Header("Miniland")]
        [SerializeField] IslandController _islandController;

        [SerializeField] private float _resizingSpeed;

        [Header("Size")]
        [SerializeField] private float _contentWidth = 1080f; //width
        [SerializeField] private float _topShift = 720f; //height of top
        [SerializeField] private float _shiftBetweenDecks = 50f;

        [Header("Swap")]
        [SerializeField] SwapPanel _SwapPanel;

        [Header("Audio")]
        [SerializeField] AudioClip _audioClipSwipeUp;
        [SerializeField] AudioClip _audioClipSwipeDown;

        [Header("Scrolling")]
        [SerializeField] ScrollToChild _scrollToChild;

        /// <summary>
        /// Set from the serialized deck fields in SelfInit, and used for all deck layout calls
        /// afterwards.
        /// </summary>
        Decks.BattleDeckController _battleDeckController;
        Decks.DeckController _collectionDeckController;
        System.Cards.CardManager _cardManager;
        MenuCardManager _menuCardManager;

        SwapPanel _swapPanel;

        /// <summary>
        /// Content y from the previous frame, used to measure scroll speed for the swipe sound.
        /// </summary>
        private float lastY;
        /// <summary>
        /// Seconds left before another swipe sound may play; it counts down every frame once scroll
        /// params exist.
        /// </summary>
        private float currSoundCooldown;

        private Connections connections = new Connections();
        
        /// <summary>
        /// Cleared by UpdateDecks so Update resumes resizing the content; set again once both deck
        /// heights reach their targets.
        /// </summary>
        private bool _resizingFinished;

        private const int targetScreenDistanceFromCenter = 400;

        /// <summary>
        /// The decks are initialised before the manager is built. Changed is subscribed before
        /// FullUpdate, so the handler sees any event that FullUpdate raises while it runs.
        /// </summary>
        protected override void SelfInit()
        {
            base.SelfInit();

            _cardManager = GameCore.Instance.CardManager;

            _islandController.Init();

            // set decks
            _battleDeckController = _battleDeck;
            _collectionDeckController = _collectionDeck;

            _battleDeckController.Init(_resizingSpeed);
            _collectionDeckController.Init(_resizingSpeed);

            // init manager
            _menuCardManager = new MenuCardManager(_cardsRoot, _cardSelectionOverlay, visualCacheObj, _cardManager);
            _menuCardManager.Changed += OnMenuCardManagerChanged;

            _menuCardManager.FullUpdate();

            // Stored in connections so OnDestroy can disconnect the card-selected listener.
            connections.collect = _menuCardManager.cardSelected.Listen(ScrollCoCard);

            // init swap panel
            _swapPanel = _SwapPanel;
            _swapPanel.Init(_menuCardManager);

            // Removed again in OnDestroy; otherwise the singleton would keep calling into this
            // menu after it is destroyed.
            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
        }

        private void OnLanguageChanged(LanguageManager manager)
        {
            _menuCardManager.FullUpdate();
        }

        /// <summary>
        /// Closes any open swap as canceled and resets the card manager. The null checks cover a
        /// call that comes before SelfInit has assigned these fields.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();

            if (_swapPanel != null)
            {
                _swapPanel.Close(false);
            }

            if (_menuCardManager != null)
            {
                _menuCardManager.Reset();
            }
        }

        protected override void OnPointerDownActions(PointerEventData e)
        {
            _menuCardManager.RunPointerDownActions(e);
        }

        protected override void OnPointerClickActions(PointerEventData e)
        {
            _menuCardManager.RunPointerClickActions(e);
        }

        /// <summary>
        /// Puts the scroll content back at its origin, so the menu reopens at the top.
        /// </summary>
        protected override void ResetState()
        {
            ContentRectTransform.anchoredPosition = Vector2.zero;
        }

        #region Monobehaviour methods

        private void Update()
        {
            // Resizing waits for initialisation, because it reads the deck controllers assigned in
            // SelfInit.
            if (IsInitialized)
            {
                UpdateContentSize();
            }

            if (_scrollToChild._params == null)
                return;

            currSoundCooldown -= Time.deltaTime;

            var y = _scrollToChild._params.Content.anchoredPosition.y;


            // The sound plays only when no mouse button 0 is held, the cooldown has run out and
            // the speed exceeds 5000 units per second. For example, 100 units in a 0.016 s frame
            // gives 6250/s, which plays it and blocks another for 0.5 s.
            if (currSoundCooldown <= 0
                && !Input.GetMouseButton(0)
                && Mathf.Abs(lastY - y) / Time.deltaTime > 5000)
            {
                SoundManager.PlaySound(SoundTypes.BattleDeck,
                    lastY > y
                        ? _audioClipSwipeUp
                        : _audioClipSwipeDown);
                currSoundCooldown = 0.5f;
            }

            lastY = y;
        }

        void OnDestroy()
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;

            ConnectionCollection.DisconnectAll(connections);

            if (_menuCardManager != null)
            {
                _menuCardManager.Clean();
                _menuCardManager = null;
            }
        }

        #endregion

        /// <summary>
        /// The battle deck is placed at _topShift, and the collection deck starts below it. For
        /// example, PosY -720, Height 600 and a gap of 50 give 720 + 300 + 50 = 1070. With lerp
        /// false the cards are placed without animation.
        /// </summary>
        private void UpdateDecks(List<MenuCardControllerFlat> battleCardsOnScene, List<MenuCardControllerFlat> collectionCardsOnScene, bool lerp)
        {
            _battleDeckController.UpdateSizeAndPos(_topShift, battleCardsOnScene);
            _collectionDeckController.UpdateSizeAndPos(Mathf.Abs(_battleDeckController.PosY) + _battleDeckController.Height / 2 +  + _shiftBetweenDecks, collectionCardsOnScene);

            _resizingFinished = false;

            _battleDeckController.LocateCards(battleCardsOnScene, lerp);
            _collectionDeckController.LocateCards(collectionCardsOnScene, lerp);

            // The count is read from CardManager's current deck, not from the cards on scene.
            _battleDeckController.EditTextCardsInDeck(GameCore.Instance.CardManager.CurrentDeck.ActiveCards.Count);
        }

        /// <summary>
        /// Content height is |battle PosY| + both deck heights + 70. For example, 720 + 600 + 900 +
        /// 70 = 2290. When CanResizeContent turns false, the flag is set but the size is still
        /// applied once more this frame, so the settled heights are used.
        /// </summary>
        private void UpdateContentSize()
        {
			if (_resizingFinished)
				return;

            if (!CanResizeContent())
            {
                if (_resizingFinished)
					return;

                _resizingFinished = true;
			}

            float y = 0;

            // During the tutorial the target sizes are used directly, and resizing stops after
            // this single pass.
            if(Tutor.Tutor.isTutorActive)
            {
                y = Mathf.Abs(_battleDeckController.PosY)  + _battleDeckController.NewRectTransformSize + _collectionDeckController.NewRectTransformSize;
                y = y + 70;
                _resizingFinished = true;
            }
            else
            {
                y = Mathf.Abs(_battleDeckController.PosY) + _battleDeckController.Height + _collectionDeckController.Height;

                y = y + 70;
            }


            

            ContentRectTransform.sizeDelta = new Vector2(_contentWidth, y);
        }


        /// <summary>
        /// Returns false only when both decks are within 1 unit of their target size. Any larger
        /// gap on either deck keeps resizing going.
        /// </summary>
        private bool CanResizeContent()
        {
			if (Mathf.Abs(_battleDeckController.Height - _battleDeckController.NewRectTransformSize) < 1 && Mathf.Abs(_collectionDeckController.Height - _collectionDeckController.NewRectTransformSize) < 1)
				return false;

            return true;
        }

        private void StopSwap()
        {
            _swapPanel.Close(false);
        }

        private void FinishSwap()
        {
            _swapPanel.Close(true);
        }

        #region Miniland

        public void ChangeIsland()
        {
            GameCore.Instance.PopupManager.OpenSingletonPopup<Popups.SelectIsland.PopupSelectIsland>();
        }

        /// <summary>
        /// Ignored during the tutorial. After clearing, any open swap is closed as canceled.
        /// </summary>
        public void ClearBattleDeck()
        {
            if (Tutor.Tutor.isTutorActive)
                return;

            _menuCardManager.ClearBattleDeck();
            _swapPanel.Close(false);
        }

        public void OpenIslandInfo()
        {
        }

        public void OnIslandButtonClicked()
        {
            ChangeIsland();
            GameCore.Instance.Analytics.LogIslandButtonClick();
        }

        public void OnIslandImageClicked()
        {
            ChangeIsland();
            GameCore.Instance.Analytics.LogIslandImageClick();
        }

        #endregion

        /// <summary>
        /// Events that are not pointer events are ignored, because the manager needs
        /// PointerEventData.
        /// </summary>
        public void OnButtonsPointerDown(BaseEventData e)
        {
            if (!(e is PointerEventData pointerEvent))
                return;

            _menuCardManager.RunPointerDownActions(pointerEvent);
        }

        /// <summary>
        /// Scales the rect size by lossyScale and treats the world position as the rect's centre.
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            var size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            return new Rect((Vector2)transform.position - size * 0.5f, size);
        }

        /// <summary>
        /// Skipped during the tutorial. The card's offset from this transform is divided by the
        /// card's lossy y scale to turn world units into canvas units.
        /// </summary>
        public void ScrollCoCard(MenuCardControllerFlat card)
        {
            if (Tutor.Tutor.isTutorActive)
            {
                return;
            }

            float relativeDelta;

            var localPos = card.RectTransform.position - transform.position;
            relativeDelta = localPos.y / card.RectTransform.lossyScale.y;

            // need to scroll
            if (Mathf.Abs(relativeDelta) > 0.65 * MenuController.CanvasHeight / 2)
            {
                var newPos = ContentRectTransform.anchoredPosition.y;

                //scroll to needed pos
                newPos += -relativeDelta + MenuController.CanvasHeight / 2;

                //plus little shift, to upper region
                if (relativeDelta > 0)
                {
                    newPos += targetScreenDistanceFromCenter;
                }
                else //minus little shift, to lower region
                {
                    newPos -= targetScreenDistanceFromCenter;
                }

                _scrollToChild.ScrollToPosition(new Vector3(0, newPos), Ease.OutCubic, 1f, false);
            }
        }


        /// <summary>
        /// DeckChanged and FullUpdate first call Deactivate to cancel any swap, then snap the
        /// layout. The per-card events animate it instead.
        /// </summary>
        private void OnMenuCardManagerChanged(object sender, MenuCardManagerEventArgs e)
        {
            switch (e.EventType)
            {
                #region DeckChanged

                case MenuCardManagerEventTypeEnum.DeckChanged:
                    Deactivate();
                    _battleDeckController.ChangeDeckButtonState(e.DeckIndex);
                    UpdateDecks(e.BattleCardsOnScene, e.CollectionCardsOnScene, false);
                    GameCore.Instance.Analytics.LogChangeDeck(e.DeckIndex, _cardManager.CurrentDeck.Islandid, _cardManager.CurrentDeck.GetCardsId());
                    break;

                #endregion

                #region FullUpdate

                case MenuCardManagerEventTypeEnum.FullUpdate:
                    Deactivate();
                    UpdateDecks(e.BattleCardsOnScene, e.CollectionCardsOnScene, false);
                    break;

                #endregion

                #region BattleDeckCleared
                    
                case MenuCardManagerEventTypeEnum.BattleDeckCleared:
                    UpdateDecks(e.BattleCardsOnScene, e.CollectionCardsOnScene, true);
                    GameCore.Instance.Analytics.LogClearDeck(e.DeckIndex);
                    break;

                #endregion

                #region CardAddedInBattleDeck

                case MenuCardManagerEventTypeEnum.CardAddedInBattleDeck:
                    UpdateDecks(e.BattleCardsOnScene, e.CollectionCardsOnScene, true);
                    break;

                #endregion

                #region CardRemovedFromBattleDeck

                case MenuCardManagerEventTypeEnum.CardRemovedFromBattleDeck:
                    UpdateDecks(e.BattleCardsOnScene, e.CollectionCardsOnScene, true);
                    break;

                #endregion

                #region CardsSwapped

                case MenuCardManagerEventTypeEnum.CardsSwapped:
                    // The panel is closed with swapped true, so the card is not moved back or
                    // destroyed before the decks re-lay out.
                    FinishSwap();
                    UpdateDecks(e.BattleCardsOnScene, e.CollectionCardsOnScene, true);
                    break;

                #endregion

                #region StartSwap

                case MenuCardManagerEventTypeEnum.StartSwap:
                    _swapPanel.Open(e.MenuCard, e.SwappingCard, e.DestroyIfSwapCanceled);
                    // Scrolls to the bottom of the battle deck minus 381, so the deck stays in
                    // view beside the swap panel.
                    _scrollToChild.ScrollToPosition(new Vector3(0, Mathf.Abs(_battleDeckController.PosY) + _battleDeckController.Height - 381f)); // scroll to top of content
                    break;

                #endregion

                #region StopSwap

                case MenuCardManagerEventTypeEnum.StopSwap:
                    StopSwap();
                    break;

                #endregion
            }
        }
    }
}
