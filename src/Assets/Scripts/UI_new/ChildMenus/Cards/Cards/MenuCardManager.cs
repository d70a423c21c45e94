/*
 * Keeps the deck-editing screen's card views in step with a CardManager: one list of on-screen
 * controllers for the battle deck and one for the collection, each backed by a dictionary of copy
 * counts per CardData. User input (card clicks, overlay buttons, info-popup actions) is turned
 * into CardManager calls through PerformManagerAction, which sets the Blocked state. The
 * CardManager's Changed event then comes back into OnCardManagerChanged. That handler either
 * rebuilds both decks from scratch or moves a single card between the lists, raises this class's
 * own Changed event, and returns the state to WaitingForCommand. Controllers come from and go back
 * to a pool, so each list entry must be released before it is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.System.Cards;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Cards.CardButtons;
using Assets.Scripts.UI_new.Extensions.Buttons;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.CardInfo;
using UnityEngine;
using UnityEngine.EventSystems;
using ZergRush;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    public class MenuCardManager
    {
        /// <summary>
        /// Fires when a card becomes the selected one, both from SelectCard and when a swap starts.
        /// </summary>
        public EventStream<MenuCardControllerFlat> cardSelected = new EventStream<MenuCardControllerFlat>();
        
        public event EventHandler<MenuCardManagerEventArgs> Changed;

        private MenuCardFactory _menuCardFactory;
        private MenuCardPool _menuCardPool;
        private CardManager _cardManager;

        private List<MenuCardControllerFlat> _battleCardsOnScene;
        private List<MenuCardControllerFlat> _collectionCardsOnScene;

        /// <summary>
        /// Number of copies of each CardData shown in the battle deck; paired with
        /// _battleCardsOnScene, which holds one controller per key.
        /// </summary>
        private Dictionary<CardData, byte> _battleCardData;
        /// <summary>
        /// Number of copies of each CardData still available for the collection view; a key is
        /// absent when no copies remain there.
        /// </summary>
        private Dictionary<CardData, byte> _collectionCardData;

        private RectTransform _сardsRoot;
        /// <summary>
        /// Separate controller drawn over the chosen card to show its buttons; its button clicks
        /// arrive in OnMenuCardButtonsClicked.
        /// </summary>
        private MenuCardController _selectedOverlay;
        /// <summary>
        /// The flat card under the overlay, or the card being moved during a swap; null when
        /// nothing is selected.
        /// </summary>
        private MenuCardControllerFlat _selectedCard;

        private MenuCardManagerState _state;
        /// <summary>
        /// Static and shared by every instance: each constructor replaces it and Clean destroys it
        /// and sets it to null, so FullUpdate must not run after Clean.
        /// </summary>
        public static VisualCacher cardCache;
        
        private MenuCardManagerState _currentState
        {
            get { return _state; }
            // Every transition is logged, and leaving Blocked is logged as well, which helps trace
            // the card manager round trip.
            set
            {
                Debug.Log("state changed from: " + _state + " to state: " + value);
                if (_state == MenuCardManagerState.Blocked) Debug.Log("unblock");
                _state = value;
            }
        }

        #region init

        public MenuCardManager(RectTransform сardsRoot, MenuCardController selectionCard, VisualCacheGameObject visualcache, CardManager cardManager)
        {
            _сardsRoot = сardsRoot;
            cardCache = new VisualCacher(visualcache, 1, 40, 10);
            _selectedOverlay = selectionCard;
            _selectedOverlay.CardButtonClicked += OnMenuCardButtonsClicked;

            _cardManager = cardManager;
            _cardManager.Changed += OnCardManagerChanged;

            _menuCardFactory = new MenuCardFactory();
            _menuCardPool = new MenuCardPool(_menuCardFactory);

            _battleCardsOnScene = new List<MenuCardControllerFlat>(100);
            _collectionCardsOnScene = new List<MenuCardControllerFlat>(100);
            _battleCardData = new Dictionary<CardData, byte>(100);
            _collectionCardData = new Dictionary<CardData, byte>(100);
      
            _currentState = MenuCardManagerState.WaitingForCommand;
            CardGraphicDataStorage.CreateInstance();
        }

        /// <summary>
        /// Detaches from the card manager and drops all listeners of Changed, then empties both
        /// decks' lists and counts without releasing the controllers to the pool.
        /// </summary>
        public void Clean()
        {
            Changed = null;
            _cardManager.Changed -= OnCardManagerChanged;

            _battleCardsOnScene.Clear();
            _collectionCardsOnScene.Clear();

            _battleCardData.Clear();
            _collectionCardData.Clear();
            cardCache.Destroy();
            cardCache = null;
        }

        #endregion

        #region public

        /// <summary>
        /// Drops the selection and any Blocked or SwapRunning state, so the next click is handled
        /// as a fresh command.
        /// </summary>
        public void Reset()
        {
            DeselectCard();
            _currentState = MenuCardManagerState.WaitingForCommand;
        }

        /// <summary>
        /// Rebuilds both decks from the card manager. Controllers are released to the pool first
        /// and taken again by FillDecks, and only then does the pool deactivate what is pooled. The
        /// battle deck must be filled before the collection, because collection counts are derived
        /// from battle counts.
        /// </summary>
        public void FullUpdate()
        {
            cardCache.ClearRenderQueue();
            CleanDecks();
            FillDecks();
            _menuCardPool.DeactivatePooledObjects();

            var eventArgs = new MenuCardManagerEventArgs();
            {
                eventArgs.EventType = MenuCardManagerEventTypeEnum.DeckChanged;
                eventArgs.BattleCardsOnScene = _battleCardsOnScene;
                eventArgs.CollectionCardsOnScene = _collectionCardsOnScene;
                // DeckIndex is only filled for DeckChanged; the other event types leave it at
                // zero.
                eventArgs.DeckIndex = _cardManager.CurrentDeck.Id;
            }
            OnChanged(eventArgs);
        }

        /// <summary>
        /// Reselecting the same card does nothing; a null source only clears the current selection.
        /// The caller sets the state, since this method does not change it.
        /// </summary>
        public void SelectCard(MenuCardControllerFlat source)
        {
            if (_selectedCard == source)
            {
                return;
            }

            if (_selectedCard != null)
            {
                DeselectCard();
            }

            if (source == null)
            {
                return;
            }

            Debug.Log("selecting card : " + source.CardData.Id);
            _selectedCard = source;
            // The overlay copies the card's data, deck side and count, and keeps a reference to
            // the flat card so its buttons act on that card.
            _selectedOverlay.Init(source.CardData, source.CardInBattleDeck, source.CardsCount);
            _selectedOverlay.underlying = source;
            
            if (Tutor.Tutor.isTutorActive)
            {
                Tutor.Tutor.instance.SendTutorCustomMessage("menu_card_clicked");
            }
            
            _selectedOverlay.Select();
            _selectedOverlay.GetComponent<ButtonClickAnimator>().OnClick();
            cardSelected.Send(source);
        }

        private void DeselectCard()
        {
            if (_selectedCard != null)
            {
                Debug.Log("deselecting card : " + _selectedCard.CardData.Id);
                _selectedOverlay.Deselect();
                _selectedCard = null;
            }
        }

        /// <summary>
        /// Hides the overlay but keeps _selectedCard, unlike DeselectCard, so button handlers can
        /// still read the card.
        /// </summary>
        public void HideSelectedCard()
        {
            _selectedOverlay.Deselect();
        }

        /// <summary>
        /// Listeners are cut before the controller returns to the pool, so a reused controller
        /// cannot still call back for its previous card.
        /// </summary>
        public void RemoveMenuCardControllerFlat(MenuCardControllerFlat menuCard)
        {
            menuCard.DisconnectAll();
            _menuCardPool.ReleaseObject(menuCard);
            _menuCardPool.DeactivatePooledObjects();
        }

        /// <summary>
        /// Does nothing on an empty deck; otherwise the view is updated later, when
        /// OnCardManagerChanged receives CurrentDeckCleared.
        /// </summary>
        public void ClearBattleDeck()
        {
            if (_cardManager.CurrentDeck.ActiveCards.Count > 0)
            {
                _cardManager.ClearCurrentDeck();
            }
        }
        
        #endregion

        #region public response to screen events

        /// <summary>
        /// Only matters in CardClicked: a press whose hovered objects do not include the selected
        /// card clears the selection, while the state stays CardClicked.
        /// </summary>
        public void RunPointerDownActions(PointerEventData e)
        {
            switch (_currentState)
            {
                case MenuCardManagerState.CardClicked:
                    if (_selectedCard!= null && !e.hovered.Contains(_selectedCard.gameObject))
                    {
                        DeselectCard();
                    }
                    break;
            }
        }

        /// <summary>
        /// During a swap, a click that lands on any card is left to OnMenuCartClicked. A click
        /// anywhere else cancels the swap and raises StopSwap; the swapping card stays in
        /// _selectedCard until the next deselect.
        /// </summary>
        public void RunPointerClickActions(PointerEventData e)
        {
            switch (_currentState)
            {
                case MenuCardManagerState.SwapRunning:
                    foreach (var go in e.hovered)
                    {
                        var item = go.GetComponent<MenuCardControllerFlat>();
                        if (item != null)
                        {
                            return;
                        }
                    }

                    _currentState = MenuCardManagerState.WaitingForCommand;
                    var eventArgs = new MenuCardManagerEventArgs();
                    {
                        eventArgs.EventType = MenuCardManagerEventTypeEnum.StopSwap;
                    }
                    OnChanged(eventArgs);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Moves one copy, or all copies when moveAllCards is set, of a card between the view's
        /// decks. Example with a rarity limit of 2 and two copies in the collection: the first move
        /// lowers the collection count to 1 and spawns a new battle controller at the collection
        /// card's position. The second move removes the collection entry, raises the battle count
        /// to 2, puts the moving controller into the old battle controller's slot, and releases
        /// that old controller.
        /// </summary>
        private void MoveCardBetweenDecks(CardData cardData, bool moveInBattleDeck, bool moveAllCards, bool instantlyRemoveCard = false)
        {
            Dictionary<CardData, byte> sourceDataList, targetDataList;
            List<MenuCardControllerFlat> sourceCardsOnSceneList, targetCardsOnSceneList;
            if (moveInBattleDeck)
            {
                sourceDataList = _collectionCardData;
                targetDataList = _battleCardData;
                sourceCardsOnSceneList = _collectionCardsOnScene;
                targetCardsOnSceneList = _battleCardsOnScene;
            }
            else
            {
                sourceDataList = _battleCardData;
                targetDataList = _collectionCardData;
                sourceCardsOnSceneList = _battleCardsOnScene;
                targetCardsOnSceneList = _collectionCardsOnScene;
            }

            var sourceCardController = FindMenuCardControllerFlatByCardData(sourceCardsOnSceneList, cardData);
            // Per-rarity copy limit; it decides how many copies a full move adds and whether a
            // partial move needs a second controller.
            var cardMaxCountInDeckForRarity = GameCore.Instance.DataStorage.GetCardLimitInDeckByRarity(cardData.Rarity);

            if (sourceDataList.ContainsKey(cardData))
            {
                // The last copy, or a move of all copies, takes the entry and its controller out
                // of the source list. The controller itself is not released here, because the
                // target branch below reuses it.
                if (moveAllCards || sourceDataList[cardData] == 1)
                {
                    sourceDataList.Remove(cardData);
                    sourceCardsOnSceneList.Remove(sourceCardController);

                }
                else
                {
                    // Counts here are treated as at most 2, so leaving one copy means setting the
                    // count to 1 rather than decrementing.
                    sourceDataList[cardData] = 1;
                    sourceCardController.RemoveCard();
                }

            }

            if (targetDataList.ContainsKey(cardData))
            {
                // The target already held one copy, so it now holds two; the moving controller
                // shows the extra copy and takes over the existing target slot.
                targetDataList[cardData] = 2;
                sourceCardController.AddCard();

                var targetCardController = FindMenuCardControllerFlatByCardData(targetCardsOnSceneList, cardData);
                if (targetCardController != null) //алгоритм анимации перемещения в заранее выделенное место
                {
                    var index = targetCardsOnSceneList.IndexOf(targetCardController);
                    targetCardsOnSceneList[index] = sourceCardController;
                    sourceCardController.CardInBattleDeck = moveInBattleDeck;

                    if (instantlyRemoveCard)
                    {
                        // Swaps pass instantlyRemoveCard so the replaced controller goes back to
                        // the pool at once; otherwise it stays for half a second while the moving
                        // card animates over it.
                        RemoveMenuCardControllerFlat(targetCardController);
                    }
                    else
                    {
                        GameCore.Instance.StartCoroutine(RemoveMenuCardControllerFlatWithDelay(targetCardController));
                    }
                }
            }
            else
            {
                // A full move adds as many copies as the rarity limit allows, for example 2; a
                // single move adds 1.
                targetDataList.Add(cardData, moveAllCards ? cardMaxCountInDeckForRarity : (byte) 1);

                if (!moveAllCards && cardMaxCountInDeckForRarity > 1) //алгоритм когда существует закрытая открытая карта, при перемещении создается объект на сцене
                {
                    // A fresh controller with count 1 starts at the source card's anchors and
                    // position and is drawn on top, so it can animate into the target deck.
                    var cardController = _menuCardPool.GetObject(_сardsRoot, cardData, moveInBattleDeck, 1);
                    cardController.collect = cardController.click.Listen(() => this.OnMenuCartClicked(cardController));
                    cardController.collect = cardController.pointerDown.Listen(() => this.OnMenuCardPointerDown(cardController));
                    cardController.SetAnchors(sourceCardController.RectTransform.anchorMin, sourceCardController.RectTransform.anchorMax);
                    cardController.MoveTo(sourceCardController.AnchoredPosition, false);
                    cardController.RectTransform.SetAsLastSibling();
                    if (moveInBattleDeck)
                    {
                        // Battle deck cards are appended at the end, while cards returned to the
                        // collection are put first.
                        targetCardsOnSceneList.Add(cardController);
                    }
                    else
                    {
                        targetCardsOnSceneList.Insert(0, cardController);
                    }
                }
                else
                {
                    // With no second controller needed, the source controller itself changes lists
                    // and is drawn above its siblings while it moves.
                    sourceCardController.RectTransform.SetAsLastSibling();
                    if (moveInBattleDeck)
                    {
                        targetCardsOnSceneList.Add(sourceCardController);
                    }
                    else
                    {
                        targetCardsOnSceneList.Insert(0, sourceCardController);
                    }
                    sourceCardController.CardInBattleDeck = moveInBattleDeck;
                }

            }
        }

        /// <summary>
        /// Takes one copy of cardDataBattle out of the battle deck and puts one copy of
        /// cardDataCollection in its place, at the same list index. It relies on _selectedCard
        /// being the swapping controller set when the Swap button started the swap.
        /// </summary>
        private void SwapCards(CardData cardDataBattle, CardData cardDataCollection)
        {
            var cardControllerBattle = FindMenuCardControllerFlatByCardData(_battleCardsOnScene, cardDataBattle);
            var cardControllerCollection = FindMenuCardControllerFlatByCardData(_collectionCardsOnScene, cardDataCollection);
            // The index is read before the battle card is moved out, so the incoming card lands
            // where the outgoing one was.
            var index = _battleCardsOnScene.IndexOf(cardControllerBattle);

            // The outgoing controller is released at once rather than after a delay, so the list
            // is settled before the incoming card is inserted.
            MoveCardBetweenDecks(cardDataBattle, false, false, true);

            if (_battleCardData.ContainsKey(cardDataCollection))
            {
                // If the battle deck already holds a copy of the incoming card, the normal move
                // raises that entry to two copies.
                MoveCardBetweenDecks(cardDataCollection, true, false, true);
            }
            else
            {
                if (_collectionCardData.ContainsKey(cardDataCollection))
                {
                    // Otherwise the collection side is reduced by hand: the last copy removes the
                    // entry together with the swapping controller, and two copies drop to one.
                    if (_collectionCardData[cardDataCollection] == 1)
                    {
                        _collectionCardData.Remove(cardDataCollection);
                        _collectionCardsOnScene.Remove(_selectedCard);
                    }
                    else
                    {
                        _collectionCardData[cardDataCollection] = 1;
                        _selectedCard.RemoveCard();
                    }
                }

                cardControllerCollection.RemoveCard();
                _selectedCard.CardInBattleDeck = true;
                _battleCardData.Add(cardDataCollection, 1);
                _battleCardsOnScene.Insert(index, _selectedCard);
            }
        }

        private IEnumerator RemoveMenuCardControllerFlatWithDelay(MenuCardControllerFlat menuCard)
        {
            yield return new WaitForSeconds(0.5f);
            RemoveMenuCardControllerFlat(menuCard);
        }

        /// <summary>
        /// Linear search that returns the first controller whose CardData equals the given one, or
        /// null when there is none.
        /// </summary>
        private MenuCardControllerFlat FindMenuCardControllerFlatByCardData(List<MenuCardControllerFlat> cards, CardData cardData)
        {
            for (var i = 0; i < cards.Count; i++)
            {
                if (cards[i].CardData == cardData)
                {
                    return cards[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Controllers go back to the pool before the counts are cleared, so no controller stays
        /// out of the pool once its entry is gone.
        /// </summary>
        private void CleanDecks()
        {
            ResetCardsCollection(_battleCardsOnScene);
            _battleCardData.Clear();

            ResetCardsCollection(_collectionCardsOnScene);
            _collectionCardData.Clear();
        }

        private void FillDecks()
        {
            FillBattleCardData();
            CreateMenuCardControllerFlats(_battleCardData, _battleCardsOnScene, true);

            FillCollectionCardData();
            CreateMenuCardControllerFlats(_collectionCardData, _collectionCardsOnScene, false);
        }

        /// <summary>
        /// Takes one pooled controller per dictionary entry, passing the copy count, and wires its
        /// click and press to this manager. The subscriptions are kept in collect so that
        /// DisconnectAll can undo them.
        /// </summary>
        private void CreateMenuCardControllerFlats(Dictionary<CardData, byte> cardData, List<MenuCardControllerFlat> cardsOnSceneList, bool cardInBattleDeck)
        {
            foreach (var pair in cardData)
            {
                MenuCardControllerFlat cardController = _menuCardPool.GetObject(_сardsRoot, pair.Key, cardInBattleDeck, pair.Value);
                cardController.collect = cardController.click.Listen(() => this.OnMenuCartClicked(cardController));
                cardController.collect = cardController.pointerDown.Listen(() => this.OnMenuCardPointerDown(cardController));
                cardsOnSceneList.Add(cardController);
            }
        }

        /// <summary>
        /// Releases every controller in the list to the pool with its listeners cut, then empties
        /// the list.
        /// </summary>
        private void ResetCardsCollection(List<MenuCardControllerFlat> list)
        {
            for (var i = 0; i < list.Count; i++)
            {
                list[i].DisconnectAll();
                _menuCardPool.ReleaseObject(list[i]);
            }
            list.Clear();
        }

        /// <summary>
        /// Counts repeated cards in the current deck; for example, ActiveCards [A, A, B] gives A:2
        /// and B:1.
        /// </summary>
        private void FillBattleCardData()
        {
            foreach (var card in _cardManager.CurrentDeck.ActiveCards)
            {
                if (_battleCardData.ContainsKey(card))
                {
                    _battleCardData[card] += 1;
                }
                else
                {
                    _battleCardData.Add(card, 1);
                }
            }
        }

        /// <summary>
        /// Owned cards with no CardData, or that fail IsValid, are skipped. Each remaining card
        /// shows its rarity limit minus the copies already in the battle deck. For example, with a
        /// limit of 2 and one copy in battle, 1 is shown; with two in battle, the result is 0 and
        /// the card is left out. Dictionary.Add throws if the same CardData comes up twice.
        /// </summary>
        private void FillCollectionCardData()
        {
            var userCards = _cardManager.GetUserCards();
            foreach (var userCard in userCards)
            {
                if (userCard.CardData == null)
                {
                    continue;
                }

                if (!userCard.IsValid())
                {
                    continue;
                }

                var cardMaxCountInDeckForRarity = GameCore.Instance.DataStorage.GetCardLimitInDeckByRarity(userCard.CardData.Rarity);
                if (_battleCardData.ContainsKey(userCard.CardData))
                {
                    // The limit and the stored count are bytes, so the subtraction is done in int
                    // and can go negative; it is cast back to byte only after the check.
                    var cardsInCollection = cardMaxCountInDeckForRarity - _battleCardData[userCard.CardData];
                    if (cardsInCollection > 0)
                    {
                        _collectionCardData.Add(userCard.CardData, (byte) cardsInCollection);
                    }
                }
                else
                {
                    _collectionCardData.Add(userCard.CardData, cardMaxCountInDeckForRarity);
                }
            }

            var unknownCards = _cardManager.GetUnknownCards();
            foreach (var unknownCard in unknownCards)
            {
                // Cards the user does not own are listed once each in the collection.
                _collectionCardData.Add(unknownCard, 1);
            }
        }

        #region on managers event

        private void OnCurrentDeckCleared()
        {
            // The keys are copied first because MoveCardBetweenDecks changes _battleCardData, and
            // changing a dictionary while enumerating it would throw.
            var keys = new List<CardData>(_battleCardData.Count);
            foreach (var pair in _battleCardData) keys.Add(pair.Key);
            while (keys.Count > 0)
            {
                // Moves all copies of each card, so the battle deck ends up empty and its
                // controllers are merged into the collection.
                MoveCardBetweenDecks(keys[0], false, true);
                keys.RemoveAt(0);
            }
            _menuCardPool.DeactivatePooledObjects();
            var eventArgs = new MenuCardManagerEventArgs();
            {
                eventArgs.EventType = MenuCardManagerEventTypeEnum.BattleDeckCleared;
                eventArgs.BattleCardsOnScene = _battleCardsOnScene;
                eventArgs.CollectionCardsOnScene = _collectionCardsOnScene;
            }
            OnChanged(eventArgs);
        }

        /// <summary>
        /// Whatever the event type, including unhandled ones, the selection is cleared and the
        /// state goes back to WaitingForCommand afterwards. This is what ends the Blocked state set
        /// by PerformManagerAction.
        /// </summary>
        private void OnCardManagerChanged(object sender, CardManagerChangedArgs args)
        {
            Debug.Log("card manager changed: " + args.EventType);
            switch (args.EventType)
            {
                case CardManagerEventTypeEnum.CurrentDeckUpdated:
                    FullUpdate();
                    break;
                case CardManagerEventTypeEnum.CurrentDeckChanged:
                    FullUpdate();
                    break;
                case CardManagerEventTypeEnum.CurrentDeckCleared:
                    OnCurrentDeckCleared();
                    break;
                case CardManagerEventTypeEnum.CardAddedInCurrentDeck:
                    // Single-card changes are mirrored by moving one copy, without a full rebuild,
                    // so the moving controller can animate.
                    MoveCardBetweenDecks(args.Card1, true, false);
                    var addedArgs = new MenuCardManagerEventArgs();
                    {
                        addedArgs.EventType = MenuCardManagerEventTypeEnum.CardAddedInBattleDeck;
                        addedArgs.BattleCardsOnScene = _battleCardsOnScene;
                        addedArgs.CollectionCardsOnScene = _collectionCardsOnScene;
                    }
                    OnChanged(addedArgs);
                    break;
                case CardManagerEventTypeEnum.CardRemovedFromCurrentDeck:
                    MoveCardBetweenDecks(args.Card1, false, false);
                    var removedArgs = new MenuCardManagerEventArgs();
                    {
                        removedArgs.EventType = MenuCardManagerEventTypeEnum.CardRemovedFromBattleDeck;
                        removedArgs.BattleCardsOnScene = _battleCardsOnScene;
                        removedArgs.CollectionCardsOnScene = _collectionCardsOnScene;
                    }
                    OnChanged(removedArgs);
                    break;
                case CardManagerEventTypeEnum.CardsSwappedInCurrentDeck:
                    SwapCards(args.Card1, args.Card2);
                    var swappedArgs = new MenuCardManagerEventArgs();
                    {
                        swappedArgs.EventType = MenuCardManagerEventTypeEnum.CardsSwapped;
                        swappedArgs.BattleCardsOnScene = _battleCardsOnScene;
                        swappedArgs.CollectionCardsOnScene = _collectionCardsOnScene;
                    }
                    OnChanged(swappedArgs);
                    break;
                case CardManagerEventTypeEnum.CardUpgraded:
                    FullUpdate();
                    break;
            }

            DeselectCard();
            _currentState = MenuCardManagerState.WaitingForCommand;
        }

        /// <summary>
        /// Pressing on a different card clears the selection, except during a swap, where the
        /// swapping card must stay selected.
        /// </summary>
        private void OnMenuCardPointerDown(MenuCardControllerFlat view)
        { 
            if (_currentState == MenuCardManagerState.SwapRunning)
            {
                return;
            }

            if (_selectedCard != view)
            {
                DeselectCard();
            }
        }

        /// <summary>
        /// Opens a read-only info popup (not interactable, no action button) for cards the user
        /// does not own.
        /// </summary>
        private void ShowCardInfoPopup(CardData data)
        {
            GameCore.Instance.Analytics.SetCallPlace("MenuCards");
            var args = new PopupCardInformationInitArgs(data, interactable: false, actionButtonIndex: -1);

            var cardsInformation = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(args);

            cardsInformation.Closed += OnPopupCardinfoClosed;
            cardsInformation.Changed += OnPopupCardInfoChanged;
        }

        /// <summary>
        /// Blocked ignores clicks. In WaitingForCommand or CardClicked, an owned card toggles
        /// selection and an unowned one opens the info popup. In SwapRunning, the swap is only
        /// requested for a different card that is in the battle deck, owned, and not the same
        /// CardData as the swapping card.
        /// </summary>
        private void OnMenuCartClicked(MenuCardControllerFlat card)
        {
            switch (_currentState)
            {
                case MenuCardManagerState.Blocked:
                    break;
                case MenuCardManagerState.WaitingForCommand:
                case MenuCardManagerState.CardClicked:
                    if (card.CardData.HasThisCard)
                    {
                        if (_selectedCard == card)
                        {
                            DeselectCard();
                            _currentState = MenuCardManagerState.WaitingForCommand;
                        }
                        else
                        {
                            _currentState = MenuCardManagerState.CardClicked;
                            SelectCard(card);
                        }
                    }
                    else
                    {
                        ShowCardInfoPopup(card.CardData);
                    }
                    break;
                case MenuCardManagerState.SwapRunning:
                    if (_selectedCard == card)
                    {
                        break;
                    }
                    if (!card.CardInBattleDeck)
                    {
                        break;
                    }
                    if (_selectedCard.CardData == card.CardData)
                    {
                        break;
                    }
                    if (!card.CardData.HasThisCard)
                    {
                        break;
                    }
                    // The clicked battle card comes first and the swapping card second.
                    PerformManagerAction(() => _cardManager.SwapCardsInCurrentDeck(card.CardData, _selectedCard.CardData));
                    break;
            }
        }

        /// <summary>
        /// Blocks input while the card manager handles the request. A false result unblocks at
        /// once; a true result stays Blocked until OnCardManagerChanged or Reset sets the state
        /// back.
        /// </summary>
        private void PerformManagerAction(Func<bool> managerAction)
        {
            _currentState = MenuCardManagerState.Blocked;
            if (!managerAction())
            {
                _currentState = MenuCardManagerState.WaitingForCommand;
            }
        }

        private void OnMenuCardButtonsClicked(object sender, MenuCardButtonsEventArgs e)
        {
            var buttonsMenu = sender as MenuCardButtons;
            switch (e.EventType)
            {
                case MenuCardButtonsEventTypeEnum.Drop:
                    PerformManagerAction(() => _cardManager.RemoveCardFromCurrentDeck(e.menuCardControllerFlat.CardData));
                    break;
                case MenuCardButtonsEventTypeEnum.Pick:
                    PerformManagerAction(() => _cardManager.AddCardInCurrentDeck(e.menuCardControllerFlat.CardData));
                    break;
                case MenuCardButtonsEventTypeEnum.Swap:
                    // The state is set before DeselectCard so that pointer handlers already see
                    // the swap as running.
                    _currentState = MenuCardManagerState.SwapRunning;

                    DeselectCard();
                    MenuCardControllerFlat swappingCard;
                    // With two copies, a separate one-copy controller is spawned over the original
                    // to act as the moving card, so the original stays in place showing the rest.
                    if (e.menuCardControllerFlat.CardsCount == 2)
                    {
                        swappingCard = _menuCardPool.GetObject(_сardsRoot, e.menuCardControllerFlat.CardData, false, 1);
                        swappingCard.collect = swappingCard.click.Listen(() => this.OnMenuCartClicked(swappingCard));
                        swappingCard.collect = swappingCard.pointerDown.Listen(() => this.OnMenuCardPointerDown(swappingCard));
                        swappingCard.SetAnchors(e.menuCardControllerFlat.RectTransform.anchorMin, e.menuCardControllerFlat.RectTransform.anchorMax);
                        swappingCard.MoveTo(e.menuCardControllerFlat.AnchoredPosition, false);
                        swappingCard.RectTransform.SetAsLastSibling();
                    }
                    else
                    {
                        swappingCard = e.menuCardControllerFlat;
                    }

                    // The swapping card is set straight into _selectedCard without showing the
                    // overlay; SwapCards later reads it from there.
                    _selectedCard = swappingCard;
                    cardSelected.Send(_selectedCard);
                    var eventArgs = new MenuCardManagerEventArgs();
                    {
                        eventArgs.EventType = MenuCardManagerEventTypeEnum.StartSwap;
                        eventArgs.MenuCard = e.menuCardControllerFlat;
                        eventArgs.SwappingCard = swappingCard;
                        // Listeners are told to destroy the swapping copy if the swap is
                        // cancelled, whenever the source card holds more than one copy.
                        eventArgs.DestroyIfSwapCanceled = e.menuCardControllerFlat.CardsCount > 1;
                    }
                    OnChanged(eventArgs);
                    break;
                case MenuCardButtonsEventTypeEnum.Info:
                    OnSelectedCardUpgradeOrInfoClick(_selectedCard);
                    break;
                case MenuCardButtonsEventTypeEnum.Upgrade:
                    if (Tutor.Tutor.isTutorActive)
                    {
                        Tutor.Tutor.instance.SendTutorCustomMessage("menu_cardbutton_bottom_clicked");
                    }
                    // Upgrade and Info open the same popup; Upgrade only adds the tutorial
                    // message.
                    OnSelectedCardUpgradeOrInfoClick(_selectedCard);
                    break;
            }
        }

        private void OnSelectedCardUpgradeOrInfoClick(MenuCardControllerFlat card)
        {
            GameCore.Instance.Analytics.SetCallPlace("MenuCards");
            // Unlike the read-only popup, this one is interactive, and its action button index is
            // derived from the card's extracted attributes.
            var args = new PopupCardInformationInitArgs(card.CardData, interactable: true, actionButtonIndex: MenuCardButtons.GetActionButtonIndex(MenuCardButtons.ExtractAttributes(card)), MenuCardControllerFlat: card);

            var cardsInformation = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(args);
            cardsInformation.Closed += OnPopupCardinfoClosed;
            cardsInformation.Changed += OnPopupCardInfoChanged;
        }

        /// <summary>
        /// Drop, Pick and Swap chosen in the popup are wrapped as overlay button events, so they
        /// follow the same path as the overlay buttons; other popup events are ignored.
        /// </summary>
        private void OnPopupCardInfoChanged(object sender, PopupCardsInformationEventArgs e)
        {
            MenuCardButtonsEventArgs args = null;
            switch (e.EventType)
            {
                case PopupCardsInformationEventTypeEnum.Drop:
                    args = new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Drop, e.menuCardControllerShort);
                    break;
                case PopupCardsInformationEventTypeEnum.Pick:
                    args = new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Pick, e.menuCardControllerShort);
                    break;
                case PopupCardsInformationEventTypeEnum.Swap:
                    args = new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Swap, e.menuCardControllerShort);
                    break;
            }

            if (args == null)
            {
                return;
            }

            OnMenuCardButtonsClicked(sender, args);
        }

        /// <summary>
        /// Both popup handlers are removed on close, so a closed popup no longer calls into this
        /// manager.
        /// </summary>
        private void OnPopupCardinfoClosed(object sender, EventArgs e)
        {
            var popup = sender as PopupCardsInformation;
            if (popup != null)
            {
                popup.Closed -= OnPopupCardinfoClosed;
                popup.Changed -= OnPopupCardInfoChanged;
            }
        }
        #endregion

        private void OnChanged(MenuCardManagerEventArgs e)
        {
            // The delegate is copied to a local first, so an unsubscription between the null check
            // and the call cannot lead to invoking null.
            var handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// Which fields are set depends on EventType: the two lists for deck changes, MenuCard,
    /// SwappingCard and DestroyIfSwapCanceled for StartSwap, and DeckIndex only for DeckChanged.
    /// The lists are the manager's own live lists, not copies, so later moves change what a
    /// listener holds.
    /// </summary>
    public class MenuCardManagerEventArgs : EventArgs
    {
        public MenuCardManagerEventTypeEnum EventType;
        public List<MenuCardControllerFlat> BattleCardsOnScene;
        public List<MenuCardControllerFlat> CollectionCardsOnScene;
        public MenuCardControllerFlat MenuCard;
        public MenuCardControllerFlat SwappingCard;
        public byte DeckIndex;
        public bool DestroyIfSwapCanceled;
    }
}
