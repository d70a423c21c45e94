/*
 * Keeps the client's card catalogue, owned cards and decks in step with server messages, and
 * applies deck edits before the server replies. OnMessageReceived replaces the catalogue, owned
 * cards and decks wholesale. Deck edits and active-deck changes go through the nested
 * CardOperation: it changes the deck locally, sends a message and waits for the matching reply,
 * which either keeps the edit or rolls it back. Only one such operation can be pending, because
 * every public edit method refuses while one is in flight. Exchange-mode quantity changes and
 * upgrades are recorded on a stack and are later either committed or rolled back in reverse order.
 */
namespace Assets.Scripts.System.Cards
{
    using Assets.Scripts.Cards;
    using Assets.Scripts.Network;
    using Assets.Scripts.Network.Messages;
    using Assets.Scripts.Shared;
    using Assets.Scripts.System.Data;
    using Assets.Scripts.UI_new.Popups.Message;
    using Assets.Scripts.UI_new.Popups.UpgradeCard;
    using ClientModel;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using ZergRush;

    public class CardManager
    {
        /// <summary>
        /// Raised only through OnChanged, with arguments built by CardManagerChangedArgs factory
        /// methods; the result code is 0 for local changes and the server's code for rollbacks.
        /// </summary>
        public event EventHandler<CardManagerChangedArgs> Changed;

        /// <summary>
        /// Replaced as a whole by SetDecks, which also subscribes OnCurrentDeckUpdated to each
        /// deck's Changed event.
        /// </summary>
        private readonly List<Deck> _decks;
        /// <summary>
        /// Owned cards, rebuilt by SetUserCardData and appended to by CreatUserCard when a card is
        /// first touched.
        /// </summary>
        private readonly List<UserCard> _userCardDataSet;
        /// <summary>
        /// Card definitions keyed by id, rebuilt by SetCardData; owned cards and decks hold
        /// references to these objects.
        /// </summary>
        private readonly Dictionary<CardIdEnum, CardData> _cardDataSet;
        /// <summary>
        /// Set from server user data, set early by a ChangeDeck operation and restored if the
        /// server rejects that change.
        /// </summary>
        private byte _currentDeckIndex;

        /// <summary>
        /// Holds exchange-mode changes, newest on top, so RevertExchangeActions undoes them in
        /// reverse order.
        /// </summary>
        private readonly Stack<CardExchangeData> _cardsExchangeStack;
        /// <summary>
        /// At most one pending server-confirmed operation; OperationType None means nothing is
        /// pending.
        /// </summary>
        private CardOperation _currentCardOperation;
        public static Cell<int> cardsForUpgrade = new Cell<int>();

        public CardManager()
        {
            _decks = new List<Deck>();
            _userCardDataSet = new List<UserCard>();
            _cardDataSet = new Dictionary<CardIdEnum, CardData>();
            _currentCardOperation = new CardOperation(this);
            _cardsExchangeStack = new Stack<CardExchangeData>(16);
            // All server data reaches this manager through this subscription; nothing is loaded
            // until the matching messages arrive.
            MessageManager.Instance.MessageReceived += OnMessageReceived;
        }

        public Deck CurrentDeck
        {
            get
            {
                // The index is a byte and may point past the list; for example, with 2 decks and
                // index 2 this returns null, so callers must expect null before SetDecks runs.
                if (_decks.Count > _currentDeckIndex)
                {
                    return _decks[_currentDeckIndex];
                }
                return null;
            }
        }

        public List<UserCard> GetUserCards()
        {
            // Returns the live list, so callers that change it change the manager's state.
            return _userCardDataSet;
        }

        public List<CardData> GetUnknownCards()
        {
            // Producible cards for which HasThisCard is false, taken from the definitions.
            var resultCardsList = _cardDataSet.Where(cardData => cardData.Value.IsProducible && !cardData.Value.HasThisCard)
                                              .Select(cardData => cardData.Value);
            return resultCardsList.ToList();
        }

        public List<CardData> GetAllProducibleCards()
        {
            return _cardDataSet.Where(cardData => cardData.Value.IsProducible)
                .Select(cardData => cardData.Value)
                .ToList();
        }

        public List<CardData> GetCardsDataByLeague(byte league)
        {
            // Exact league match, unlike GetAvailableCardsCountByLeague, which counts cards from
            // every league up to the given one.
            var resultCardsList = _cardDataSet.Where(cardData => cardData.Value.IsProducible && cardData.Value.MinimumLeague == league)
                                              .Select(cardData => cardData.Value);
            return resultCardsList.ToList();
        }

        public int GetAvailableCardsCountByLeague(byte league)
        {
            // For league 2, counts producible cards whose MinimumLeague is 0, 1 or 2.
            return _cardDataSet.Where(card => card.Value.IsProducible && card.Value.MinimumLeague <= league).Count();
        }

        public UserCard GetUserCardDataById(CardIdEnum id)
        {
            // Linear search; returns the first owned card with this id, or null.
            for (var i = 0; i < _userCardDataSet.Count; i++)
            {
                if (_userCardDataSet[i].CardId == id) return _userCardDataSet[i];
            }
            return null;
        }

        public UserCard GetUserCardDataByIdSoft(CardIdEnum id)
        {
            UserCard res = GetUserCardDataById(id);
            if (res != null) return res;
            // Adds a level 1 owned card with quantity 0 to the set; returns null if no definition
            // exists for the id.
            res = CreatUserCard(id);
            return res;
        }

        public CardData GetCardDataById(CardIdEnum id)
        {
            if (_cardDataSet.ContainsKey(id))
            {
                return _cardDataSet[id];
            }
            return null;
        }

        public void SetActiveDeck(byte index)
        {
            // Ignored without any signal while another operation is pending.
            if (_currentCardOperation.OperationType != CardOperationsTypeEnum.None) return;
            _currentCardOperation.RunOperationChangeDeck(_currentDeckIndex, index);
        }

        public void AddCardQuantity(CardIdEnum cardId, ushort quantity, bool exchangeMode = false)
        {
            // May create a new owned card, which ApplyExchangeActions removes later if it ends up
            // empty at level 1.
            var cardData = GetUserCardDataByIdSoft(cardId);
            if (cardData == null) { return; }

            cardData.UpdateQuantity(quantity);

            if (exchangeMode)
            {
                // Only exchange mode records the change, so plain additions cannot be rolled back
                // by RevertExchangeActions.
                _cardsExchangeStack.Push(new CardExchangeData(cardId, ExchangeAction.AddCards, quantity));
            }
        }

        /// <summary>
        /// Applies the upgrade locally and records it for rollback; no server message is sent here.
        /// </summary>
        public void UpgradeCardInExchangeMode(CardIdEnum cardId)
        {
            var userCardData = GetUserCardDataById(cardId);
            CardUpgradingData upgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(userCardData.Level, userCardData.CardData.Rarity);

            // The number of copies needed comes from DataStorage and depends on the current level
            // and rarity; with fewer copies nothing happens.
            if (userCardData.Quantity >= upgradingData.CardsCount)
            {
                // The popup is created before Upgrade runs.
                var popup = GameCore.Instance.PopupManager.CreatePopup<PopupUpgradeCard>(new PopupUpgradeCardInitArgs(userCardData.CardId));

                userCardData.Upgrade();
                _cardsExchangeStack.Push(new CardExchangeData(cardId, ExchangeAction.Upgrade, 0));
                OnChanged(CardManagerChangedArgs.CreateArgsCardUpgraded(userCardData.CardData));
            }
        }

        /// <summary>
        /// Commits exchange changes: nothing is undone, and cards left with zero quantity at level
        /// 1 or below are dropped from the owned set.
        /// </summary>
        public void ApplyExchangeActions()
        {
            while (_cardsExchangeStack.Count > 0)
            {
                var data = _cardsExchangeStack.Pop();
                var card = GetUserCardDataById(data.CardId);
                // Each popped record checks its card only once, so a card with several records is
                // checked several times; a card that is already removed is returned as null and
                // skipped.
                if (card != null && card.Quantity == 0 && card.Level <= 1)
                {
                    _userCardDataSet.Remove(card);
                }
            }
            _cardsExchangeStack.Clear();
            // Tells listeners to redraw the deck even when the stack was empty.
            RiseEventDeckUpdated();
        }

        /// <summary>
        /// Undoes the recorded changes newest first. For example, after adding 5 copies and then
        /// upgrading, the upgrade is degraded first and then the 5 copies are subtracted.
        /// </summary>
        public void RevertExchangeActions()
        {
            while (_cardsExchangeStack.Count > 0)
            {
                var data = _cardsExchangeStack.Pop();
                var card = GetUserCardDataById(data.CardId);
                // Records whose card is no longer owned are dropped.
                if (card == null) { continue; }
                switch (data.Action)
                {
                    case ExchangeAction.AddCards:
                        // The ushort quantity is negated as an int, so UpdateQuantity receives a
                        // negative delta.
                        card.UpdateQuantity(-data.Quantity);
                        // A card left at level 1 with no copies is removed, as if it had never
                        // been added.
                        if (card.Level == 1 && card.Quantity == 0)
                        {
                            _userCardDataSet.Remove(card);
                        }
                        break;
                    case ExchangeAction.Upgrade:
                        card.Degrade();
                        break;
                }
            }
            RiseEventDeckUpdated();
        }

        /// <summary>
        /// Skips the pending-operation guard. If the server rejects the DeckUpdated message and no
        /// operation is pending, CheckServerResult has nothing to revert, so the island change
        /// stays in effect locally.
        /// </summary>
        public void ChangeIslandInCurrentDeck(IslandIdEnum islandId)
        {
            CurrentDeck.Islandid = islandId;
            GameCore.Instance.IslandManager.SetCurrentIslandByIslandId(CurrentDeck.Islandid);
            MessageManager.Instance.SendMessage(MessageTypeEnum.DeckUpdated);
        }

        public bool AddCardInCurrentDeck(CardData cardData)
        {
            // Needs a non-null CurrentDeck; the deck decides with CanAddCard whether the card
            // fits.
            if (_currentCardOperation.OperationType != CardOperationsTypeEnum.None || !CurrentDeck.CanAddCard(cardData)) return false;
            _currentCardOperation.RunOperationAdd(cardData);
            return true;
        }

        public bool SwapCardsInCurrentDeck(CardData cardDataOld, CardData cardDataNew)
        {
            if (_currentCardOperation.OperationType != CardOperationsTypeEnum.None ||
                !CurrentDeck.CanAddCard(cardDataNew) ||
                !CurrentDeck.CanRemoveCard(cardDataOld))
            {
                return false;
            }
            // Argument order is new card first, old card second.
            _currentCardOperation.RunOperationSwap(cardDataNew, cardDataOld);
            return true;
        }

        public bool RemoveCardFromCurrentDeck(CardData cardData)
        {
            if ((_currentCardOperation.OperationType != CardOperationsTypeEnum.None) || !CurrentDeck.CanRemoveCard(cardData))
            {
                return false;
            }
            _currentCardOperation.RunOperationRemove(cardData);
            return true;
        }

        public bool ClearCurrentDeck()
        {
            if (_currentCardOperation.OperationType != CardOperationsTypeEnum.None)
            {
                return false;
            }
            _currentCardOperation.RunOperationClearDeck();
            return true;
        }

        public void RiseEventDeckUpdated()
        {
            // Result code 0 and no card: a plain request to refresh the current deck.
            OnChanged(CardManagerChangedArgs.CreateArgsDeckUpdated(0, _currentDeckIndex, null));
        }

        public void ResetState()
        {
            // Drops recorded exchange changes without rolling them back.
            _cardsExchangeStack.Clear();
            if (_currentCardOperation.OperationType != CardOperationsTypeEnum.None)
            {
                // Drops a pending operation, so a reply that arrives later finds None and rolls
                // nothing back.
                _currentCardOperation = new CardOperation(this);
            }
        }

        public void RemoveAllExtraCards()
        {
            foreach (var userCardData in _userCardDataSet)
            {
                userCardData.Extra = 0;
            }
        }

        /// <summary>
        /// Subscribed on every deck in SetDecks, so edits to any deck arrive here, each reported
        /// with result 0.
        /// </summary>
        private void OnCurrentDeckUpdated(object sender, CurrentDeckChangedEventArgs e)
        {
            CardManagerChangedArgs args = null;
            // An event type not listed here leaves args null, and subscribers receive null.
            switch (e.EventType)
            {
                case CurrentDeckChangedEventTypeEnum.Cleared:
                    args = CardManagerChangedArgs.CreateArgsDeckCleared(0);
                    break;
                case CurrentDeckChangedEventTypeEnum.CardAdded:
                    args = CardManagerChangedArgs.CreateArgsCardAddedInCurrentDeck(0, e.Card1);
                    break;
                case CurrentDeckChangedEventTypeEnum.CardInserted:
                    args = CardManagerChangedArgs.CreateArgsCardInsertedInCurrentDeck(0, e.Card1);
                    break;
                case CurrentDeckChangedEventTypeEnum.CardRemoved:
                    args = CardManagerChangedArgs.CreateArgsCardRemovedFromCurrentDeck(0, e.Card1);
                    break;
                case CurrentDeckChangedEventTypeEnum.CardSwapped:
                    args = CardManagerChangedArgs.CreateArgsCardsSwappedInCurrentDeck(0, e.Card1, e.Card2);
                    break;
            }
            OnChanged(args);
        }

        private void OnChanged(CardManagerChangedArgs args)
        {
            // Copying the delegate first avoids calling a handler list that became null after the
            // check.
            var handler = Changed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private UserCard CreatUserCard(CardIdEnum cardId)
        {
            CardData cardData = GetCardDataById(cardId);

            if (cardData == null)
            {
                UnityEngine.Debug.LogError("Can not create new user card data. Card data is not found. Card id: " + cardId);
                return null;
            }

            // A new owned card starts at level 1 with quantity 0.
            var userCardData = new UserCard(cardId, cardData, 1, 0);
            _userCardDataSet.Add(userCardData);
            return userCardData;
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Message types not listed here are ignored, as are messages whose object is not of
            // the expected class.
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.UserData:
                    var messageBackendUserData = e.Message as MessageBackendUserData;
                    if (messageBackendUserData != null)
                    {
                        SetActiveDeckData(messageBackendUserData);
                    }
                    break;
                case ReceivedMessageTypeEnum.CardData:
                    var messageBackendCardData = e.Message as MessageBackendCardData;
                    if (messageBackendCardData != null)
                    {
                        SetCardData(messageBackendCardData);
                    }
                    break;
                case ReceivedMessageTypeEnum.UserCardData:
                    var messageBackendUserCardData = e.Message as MessageBackendUserCardData;
                    if (messageBackendUserCardData != null)
                    {
                        SetUserCardData(messageBackendUserCardData);
                    }
                    break;
                case ReceivedMessageTypeEnum.UserDeckData:
                    var messageBackendUserDeckData = e.Message as MessageBackendUserDeckData;
                    if (messageBackendUserDeckData != null)
                    {
                        SetDecks(messageBackendUserDeckData);
                    }
                    break;
                case ReceivedMessageTypeEnum.DeckUpdated:
                    var messageBackendUpdateDeck = e.Message as MessageBackendUpdateDeck;
                    if (messageBackendUpdateDeck != null)
                    {
                        HandleMessageDeckUpdated(messageBackendUpdateDeck);
                    }
                    break;
                case ReceivedMessageTypeEnum.ActiveDeckChanged:
                    var messageBackendSetActiveDeck = e.Message as MessageBackendSetActiveDeck;
                    if (messageBackendSetActiveDeck != null)
                    {
                        HandleMessageActiveDeckChanged(messageBackendSetActiveDeck);
                    }
                    break;
                case ReceivedMessageTypeEnum.UpgradeCard:
                    var messageBackendCardUpgraded = e.Message as MessageBackendCardUpgraded;
                    if (messageBackendCardUpgraded != null)
                    {
                        UpgradeCard(messageBackendCardUpgraded);
                    }
                    break;
            }
        }

        private void SetActiveDeckData(MessageBackendUserData message)
        {
            // User data can arrive before the decks. In that case CurrentDeck is null, and
            // SetDecks syncs the island later.
            _currentDeckIndex = message.ActiveDeck;
            if (CurrentDeck != null)
            {
                GameCore.Instance.IslandManager.SetCurrentIslandByIslandId(CurrentDeck.Islandid);
            }
        }

        private void SetCardData(MessageBackendCardData message)
        {
            // A full replacement: Add throws if the message lists the same id twice.
            _cardDataSet.Clear();
            for (int i = 0; i < message.CardsData.Count; i++)
            {
                var currentCardData = message.CardsData[i];
                _cardDataSet.Add(currentCardData.Id, currentCardData);
                for (var j = 0; j < _decks.Count; j++)
                {
                    // Decks and owned cards are given the new definition objects so they do not
                    // keep the ones just dropped.
                    _decks[j].UpdateCard(currentCardData);
                }
                var usersCardById = GetUserCardDataById(currentCardData.Id);
                if (usersCardById != null)
                {
                    usersCardById.SetCardData(currentCardData);
                }
            }
        }

        private void SetUserCardData(MessageBackendUserCardData message)
        {
            // Old cards are reset before they are discarded.
            foreach (var userCard in _userCardDataSet)
            {
                userCard.ResetUpgradableState();
            }
            _userCardDataSet.Clear();
            for (int i = 0; i < message.UserCardsData.Count; i++)
            {
                // If definitions have not arrived yet, GetCardDataById returns null here, and
                // SetCardData later fills it in through SetCardData on each owned card.
                _userCardDataSet.Add(new UserCard(message.UserCardsData[i].CardId,
                                                  GetCardDataById(message.UserCardsData[i].CardId),
                                                  message.UserCardsData[i].Level,
                                                  (uint)message.UserCardsData[i].Quantity));
            }
        }

        private void SetDecks(MessageBackendUserDeckData message)
        {
            _decks.Clear();
            for (int i = 0; i < message.Decks.Count; i++)
            {
                // The manager adopts the message's Deck objects directly.
                _decks.Add(message.Decks[i]);
                message.Decks[i].Changed += OnCurrentDeckUpdated;
            }
            if (CurrentDeck != null)
            {
                GameCore.Instance.IslandManager.SetCurrentIslandByIslandId(CurrentDeck.Islandid);
            }
            // DeckChanged is raised with the current index, which may still be out of range if
            // user data has not set it.
            OnChanged(CardManagerChangedArgs.CreateArgsDeckChanged(0, _currentDeckIndex));
            UnityEngine.Debug.Log("Inited decks");
        }

        /// <summary>
        /// The server's reply to a card upgrade: an error only shows a popup; success upgrades
        /// locally.
        /// </summary>
        private void UpgradeCard(MessageBackendCardUpgraded message)
        {
            if (message.Result != (byte)ServerMessageGameErrorTypeEnum.None)
            {
                GameCore.Instance.PopupManager.
                    CreatePopup<PopupMessage>(new PopupMessageInitArgs(message.Result, MessageConsts.Button_Ok, null, false, false, true));
                return;
            }

            var userCardData = GetUserCardDataById(message.CardId);
            CardUpgradingData upgradingData =
                GameCore.Instance.DataStorage.GetCardUpgradingData(userCardData.Level, userCardData.CardData.Rarity);

            // The copy count is checked again against local data, so if the local quantity is too
            // low the server's success is not reflected.
            if (userCardData.Quantity >= upgradingData.CardsCount)
            {
                GameCore.Instance.PopupManager.CreatePopup<PopupUpgradeCard>(new PopupUpgradeCardInitArgs(userCardData.CardId));

                userCardData.Upgrade();
                OnChanged(CardManagerChangedArgs.CreateArgsCardUpgraded(userCardData.CardData));
            }
        }

        public void DiscoverCurrentDeck()
        {
            // Indexes _decks directly instead of going through the null-safe CurrentDeck.
            var deck = _decks[_currentDeckIndex].Cards;
            for (int i = 0; i < deck.Count; i++)
            {
                // Empty deck slots hold null and are skipped.
                if (deck[i] == null)
                {
                    continue;
                }
                ClientPersistentStorage.data.DiscoverCard(deck[i].Id);
            }
        }

        public void DiscoverWholeCollection()
        {
            foreach (var card in _userCardDataSet)
            {
                ClientPersistentStorage.data.DiscoverCard(card.CardId);
            }
        }

        private void HandleMessageDeckUpdated(MessageBackendUpdateDeck message)
        {
            // Deck edit replies and active-deck replies both go to the single pending operation,
            // which decides what to roll back from its own type.
            _currentCardOperation.CheckServerResult(message.Result);
        }

        private void HandleMessageActiveDeckChanged(MessageBackendSetActiveDeck message)
        {
            _currentCardOperation.CheckServerResult(message.Result);
        }

        /// <summary>
        /// Lives as a struct field in CardManager, so its methods change that field in place. Each
        /// RunOperation method applies the change at once and sends a message. CheckServerResult
        /// then rolls back on error and always returns to None.
        /// </summary>
        private struct CardOperation
        {
            public CardOperation(CardManager manager)
                :this()
            {
                _manager = manager;
            }

            public CardOperationsTypeEnum OperationType { get; private set; }

            public void RunOperationNone()
            {
                // _manager is kept, and _savedDeck is not cleared here.
                OperationType = CardOperationsTypeEnum.None;
                _processingCard = null;
                _oldCard = null;
                _currentDeck = null;
                _processingDeckIndex = 0;
                _oldDeckIndex = 0;
            }

            public void RunOperationAdd(CardData newCard)
            {
                OperationType = CardOperationsTypeEnum.Add;
                _processingCard = newCard;
                _currentDeck = _manager.CurrentDeck;
                // The deck is changed before the message is sent, so the UI shows the edit at
                // once.
                _currentDeck.AddCard(_processingCard);

                MessageManager.Instance.SendMessage(MessageTypeEnum.DeckUpdated);

                if (Tutor.Tutor.isTutorActive)
                {
                    Tutor.Tutor.instance.SendTutorCustomMessage("card_added_to_deck");
                }
            }

            public void RunOperationSwap(CardData newCard, CardData oldCard)
            {
                OperationType = CardOperationsTypeEnum.Swap;
                _processingCard = newCard;
                _oldCard = oldCard;
                _currentDeck = _manager.CurrentDeck;
                // SwapCards takes the card being replaced first; RevertOperationSwap calls it with
                // the arguments reversed.
                _currentDeck.SwapCards(_oldCard, _processingCard);

                MessageManager.Instance.SendMessage(MessageTypeEnum.DeckUpdated);
            }

            public void RunOperationRemove(CardData removingCard)
            {
                OperationType = CardOperationsTypeEnum.Remove;
                _processingCard = removingCard;
                _currentDeck = _manager.CurrentDeck;
                _currentDeck.RemoveCard(_processingCard);

                MessageManager.Instance.SendMessage(MessageTypeEnum.DeckUpdated);
            }

            public void RunOperationChangeDeck(byte oldDeckIndex, byte newDeckIndex)
            {
                OperationType = CardOperationsTypeEnum.ChangeDeck;
                _processingDeckIndex = newDeckIndex;
                _oldDeckIndex = oldDeckIndex;
                // The manager's index changes at once, and DeckChanged is raised before the server
                // replies.
                _manager._currentDeckIndex = newDeckIndex;
                // Throws if the new index has no deck, because CurrentDeck then returns null.
                GameCore.Instance.IslandManager.SetCurrentIslandByIslandId(_manager.CurrentDeck.Islandid);

                MessageManager.Instance.SendMessage(MessageTypeEnum.ActiveDeckChanged);
                _manager.OnChanged(CardManagerChangedArgs.CreateArgsDeckChanged(0, newDeckIndex));
            }

            public void RunOperationClearDeck()
            {
                OperationType = CardOperationsTypeEnum.CleareDeck;
                _currentDeck = _manager.CurrentDeck;
                // A copy is kept so that a rejected clear can restore the cards with LoadData.
                _savedDeck = _currentDeck.Copy();
                _currentDeck.Clear();

                MessageManager.Instance.SendMessage(MessageTypeEnum.DeckUpdated);
            }

            public void CheckServerResult(byte result)
            {
                // Any result other than None counts as a rejection of the pending operation.
                if (result != (byte)ServerMessageGameErrorTypeEnum.None)
                {
                    switch (OperationType)
                    {
                        // With nothing pending there is nothing to roll back, but the popup and
                        // event below still follow.
                        case CardOperationsTypeEnum.None:
                            { }
                            break;
                        case CardOperationsTypeEnum.Add:
                            RevertOperationAdd();
                            break;
                        case CardOperationsTypeEnum.Swap:
                            RevertOperationSwap();
                            break;
                        case CardOperationsTypeEnum.Remove:
                            RevertOperationRemove();
                            break;
                        case CardOperationsTypeEnum.ChangeDeck:
                            RevertOperationChangeDeck(result);
                            break;
                        case CardOperationsTypeEnum.CleareDeck:
                            RevertOperationClearDeck();
                            break;
                    }
                    GameCore.Instance.PopupManager.
                        CreatePopup<PopupMessage>(new PopupMessageInitArgs(result, MessageConsts.Button_Ok, null, false, false, true));
                    // Sent after the rollback, with the error code and the card involved, so
                    // listeners can redraw the restored deck.
                    _manager.OnChanged(CardManagerChangedArgs.CreateArgsDeckUpdated(result, _manager._currentDeckIndex, _processingCard));
                }

                // Runs on success and on failure, which frees the manager to accept the next
                // operation.
                RunOperationNone();
            }

            private void RevertOperationAdd()
            {
                // Undoes an Add by removing the same card object from the deck it was added to.
                _currentDeck.RemoveCard(_processingCard);
            }

            private void RevertOperationSwap()
            {
                _currentDeck.SwapCards(_processingCard, _oldCard);
            }

            private void RevertOperationRemove()
            {
                // Undoes a Remove by adding the card back.
                _currentDeck.AddCard(_processingCard);
            }

            private void RevertOperationChangeDeck(byte result)
            {
                // Restores the index saved when the change started.
                _manager._currentDeckIndex = _oldDeckIndex;
                // Reads _decks by index; this throws if the old index is out of range.
                GameCore.Instance.IslandManager.SetCurrentIslandByIslandId(_manager._decks[_manager._currentDeckIndex].Islandid);
                _manager.OnChanged(CardManagerChangedArgs.CreateArgsDeckChanged(result, _manager._currentDeckIndex));
            }

            private void RevertOperationClearDeck()
            {
                // Restores the copy taken before the deck was cleared.
                _currentDeck.LoadData(_savedDeck);
            }

            private readonly CardManager _manager;

            /// <summary>
            /// The card added, removed, or swapped in by the pending operation.
            /// </summary>
            private CardData _processingCard;
            /// <summary>
            /// The card replaced by a swap.
            /// </summary>
            private CardData _oldCard;

            /// <summary>
            /// The deck being edited, kept so the rollback targets it even if the active deck
            /// changes.
            /// </summary>
            private Deck _currentDeck;
            private Deck _savedDeck;

            /// <summary>
            /// The target deck index of a ChangeDeck; the rollback uses _oldDeckIndex.
            /// </summary>
            private byte _processingDeckIndex;
            private byte _oldDeckIndex;
        }
    }
}
