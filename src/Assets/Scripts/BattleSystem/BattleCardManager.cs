/*
 * Runs the player's hand of cards during a battle. It shuffles the current deck with the battle
 * seed, deals five cards, and refills a slot each time a dropped card is confirmed. A drop starts
 * when a card controller reports a release with IsDropped: the controller joins DroppedCards and
 * gets a DropId from BattleDropManager, and the server's answer later comes back through ApplyDrop
 * or RevokeDrop with that same id. Replays bypass DroppedCards and use AnimateCardDropOnReplay and
 * RemoveCardFromHandOnReplay instead. Changes to cards left and the next card are published
 * through Changed, and the tutorial trainer can replace the deck as the card source.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI_new.InBattle;
using Assets.Scripts.UI_new.InBattle.Cards;
using Assets.Scripts.UI_new.InBattle.CardsLeft;
using Random = Assets.Scripts.Shared.Random;

namespace Assets.Scripts.BattleSystem
{
    public sealed class BattleCardManager
    {
        /// <summary>
        /// Raised with the count of cards left and the next card after the deck is dealt and after
        /// every drop that refills or empties a slot.
        /// </summary>
        public event EventHandler<BattleCardManagerEventArgs> Changed;

        /// <summary>
        /// Controllers that are ticked, refilled and given the global cooldown; filled from the
        /// same BattleUi call as CardControllersPlayer.
        /// </summary>
        private readonly CardController[] _cardControllersWaves;
        private readonly BattleUi UiRoot;
        private readonly CardController[] CardControllersPlayer;
        private Deck BattleDeck;
        /// <summary>
        /// Cards currently held. Dealing adds five, each applied drop subtracts one and a
        /// successful draw adds it back, so in normal battles it stays at five until the deck runs
        /// out.
        /// </summary>
        private byte CardsInHandCount;
        /// <summary>
        /// Starts at 30 in normal battles or at the trainer's total in training battles, and counts
        /// down to zero but never below.
        /// </summary>
        private int EnemyCardsLeft;
        private bool SecondDeckWasUsed;

        private ICardsLeftManager CardsLeftManager;

        /// <summary>
        /// Controllers whose drop was sent but not yet approved or denied by the server; they are
        /// matched later by DropId.
        /// </summary>
        private List<CardController> DroppedCards;


        public BattleCardManager(BattleUi uiRoot)
        {
            UiRoot = uiRoot;

            CardControllersPlayer = UiRoot.GetPlayerCardControllers();

            CardsLeftManager = new CardsLeftManager(this, UiRoot.GetCardLeftControllers(), UiRoot.PlayerCardsCount);

            // Set before the label text so the UI shows the starting enemy count at once.
            ResetEnemyCardCounter();

            UiRoot.EnemyCardsCount.text = EnemyCardsLeft.ToString();

            DroppedCards = new List<CardController>(5);

            _cardControllersWaves = UiRoot.GetPlayerCardControllers();
        }

        public void Tick()
        {
            for (var waveId = 0; waveId < _cardControllersWaves.Length; waveId++)
            {
                _cardControllersWaves[waveId].Tick();
            }
        }

        /// <summary>
        /// Must run before CombatStart and any drop handling, since they all read BattleDeck and
        /// rely on the controllers subscribed in InitHand.
        /// </summary>
        public void InitDeck()
        {
            InitBattleDeck();
            InitHand();
            
            // Same as "not training, or training with the user's deck": the deck is the card
            // source unless the trainer supplies cards. This test repeats in InitHand and
            // ApplyDrop.
            if (!TutorCombatTrainer.IsTrainingBattleRunning || (TutorCombatTrainer.IsTrainingBattleRunning && TutorCombatTrainer.UseCardsFromUserDeck))
            {
                // Reports a fixed count of 30 rather than the deck size, together with the card
                // now on top of the deck.
                OnChanged(new BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum.DeckInited, 30, BattleDeck.ShowTopCard()));
            }
            else
            {
                // Passes false to GetNextPlayerCardId to preview the next card, while dealing and
                // refilling pass true.
                OnChanged(new BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum.PlayerCardDroped, TutorCombatTrainer.CardsLeft(), GameCore.Instance.CardManager.GetCardDataById(TutorCombatTrainer.GetNextPlayerCardId(false))));
            }
        }

        public void EnemyCardIsDropped()
        {
            if (EnemyCardsLeft > 0)
            {
                EnemyCardsLeft--;
            }
            UiRoot.EnemyCardsCount.text = EnemyCardsLeft.ToString();
            UiRoot.EnemyCards.MoveCards();

            // Example: the enemy at 0 with an empty deck and an empty hand reaches ResetDecks;
            // either side still holding cards skips it.
            if (EnemyCardsLeft == 0 && (BattleDeck.CardsLeft + CardsInHandCount) == 0)
            {
                ResetDecks();
            }
        }

        public void RunAdditionalTimeActions()
        {
            if ((BattleDeck.CardsLeft + CardsInHandCount) == 0)
            {
                ResetDecks();
            }
        }

        public void DisableCardControllers()
        {
            for (var i = 0; i < CardControllersPlayer.Length; i++)
            {
                CardControllersPlayer[i].Disable();
            }
        }

        public void EnableCardControllers()
        {
            for (var i = 0; i < CardControllersPlayer.Length; i++)
            {
                CardControllersPlayer[i].Enable();
            }
        }

        public void ResetEnemyCardCounter()
        {
			if (!TutorCombatTrainer.IsThisTrainingBattle)
			{
				EnemyCardsLeft = 30;
			}
			else
			{
				EnemyCardsLeft = TutorCombatTrainer.EmenyCardsCountTotal();
			}
        }

        public void CombatFinishedActions()
        {
            ResetCards();
        }

        public void Reset()
        {
            DroppedCards.Clear();
        }

        /// <summary>
        /// Transpositions map a hand slot index to a deck index. Each pair is swapped in the deck
        /// and that slot is re-dealt from the swapped-in card, with the second SetCardData argument
        /// false when restoring. Afterwards the cards-left display starts from the current top
        /// card.
        /// </summary>
        public void CombatStart(Dictionary<int, int> transpositions = null, bool isRestored = false)
        {
            if (transpositions != null)
            {
                foreach (var transposition in transpositions)
                {
                    BattleDeck.ExchangeCards(transposition.Key, transposition.Value);
                    CardControllersPlayer[transposition.Key].SetCardData(BattleDeck.GetCardDataByIndex(transposition.Key), !isRestored);
                }
            }
            CardsLeftManager.InitCardLeftControllers(BattleDeck.ShowTopCard());
        }

        public CardData GetNextCard()
        {
        	return BattleDeck.ShowTopCard();
        }

        /// <summary>
        /// Used when saved drops are re-registered. It finds the first of the five hand slots
        /// holding that card id, tags it with the saved drop id and applies the drop at once, as if
        /// the server had approved it. Nothing happens if no slot holds the card.
        /// </summary>
        public void RestoreDrop(CardIdEnum cardId, byte dropId)
        {
            for (var i = 0; i < 5; i++)
            {
                if (CardControllersPlayer[i].CardData.Id == cardId)
                {
                    CardControllersPlayer[i].DropId = dropId;
                    DroppedCards.Add(CardControllersPlayer[i]);
                    ApplyDrop(dropId);
                    break;
                }
            }
        }

        /// <summary>
        /// Called when the server approves a drop with this id. The same controller that was
        /// dropped receives the next card. Example: 20 cards in the deck and 5 in hand; the hand
        /// count falls to 4, a draw makes deck 19 and hand 5, and the event reports 24.
        /// </summary>
        public void ApplyDrop(byte dropId)
        {
            CardController droppedCardController = null;
            foreach (var droppedCard in DroppedCards)
            {
                if (droppedCard.DropId == dropId)
                {
                    droppedCardController = droppedCard;
                    break;
                }
            }
            // An unknown id is logged and ignored, so the hand count is left unchanged.
            if (droppedCardController == null)
            {
                UnityEngine.Debug.LogError("BattleCardManager. Can not find released card by dropId: " + dropId);
                return;
            }
            CardsInHandCount--;
            {
                CardController emptyCardController = null;
                for (var i = 0; i < _cardControllersWaves.Length; i++)
                {
                    if (_cardControllersWaves[i] == droppedCardController)
                    {
                        emptyCardController = _cardControllersWaves[i];
                    }
                }
                
                if (!TutorCombatTrainer.IsTrainingBattleRunning || (TutorCombatTrainer.IsTrainingBattleRunning && TutorCombatTrainer.UseCardsFromUserDeck))
                {
                    // With an empty deck no card is set, and the hand count stays one lower, so
                    // the reported cards left keeps shrinking toward zero.
                    if (BattleDeck.CardsLeft > 0)
                    {
                        var cardData = BattleDeck.GetTopCard();
                        emptyCardController.SetCardData(cardData, false);
                        CardsInHandCount++;
                        // Each refill restarts the global cooldown on every controller, not only
                        // on the refilled one.
                        RunGlobalCoolDown();

                        GameCore.Instance.Analytics.LogPutCardToHand(GameCore.Instance.BattleManager.CombatId, cardData);
                    }
                    else if (EnemyCardsLeft == 0)
                    {
                        ResetDecks();
                    }
                }
                else
                {
                    // Passing true takes the trainer's next card; a null result leaves the slot
                    // without a new card and the hand count one lower.
                    var card = GameCore.Instance.CardManager.GetCardDataById(TutorCombatTrainer.GetNextPlayerCardId(true));
                    if (card != null)
                    {
                        emptyCardController.SetCardData(card, false);
                        CardsInHandCount++;
                        RunGlobalCoolDown();
                    }
                }
                
                // Removed only after the refill, so a later denial with the same id no longer
                // finds this controller.
                DroppedCards.Remove(droppedCardController);

                if (!TutorCombatTrainer.IsTrainingBattleRunning || (TutorCombatTrainer.IsTrainingBattleRunning && TutorCombatTrainer.UseCardsFromUserDeck))
                {
                    OnChanged(new BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum.PlayerCardDroped, (BattleDeck.CardsLeft + CardsInHandCount), BattleDeck.ShowTopCard()));
                }
                else
                {
                    OnChanged(new BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum.PlayerCardDroped, TutorCombatTrainer.CardsLeft(), GameCore.Instance.CardManager.GetCardDataById(TutorCombatTrainer.GetNextPlayerCardId(false))));
                }
            }
        }

        /// <summary>
        /// Among controllers holding the card, picks the one with the lowest DropId.
        /// RemoveCardFromHandOnReplay resets DropId to 0, so a freed copy wins over one already
        /// tagged for a pending drop. Logs a warning and returns null if no controller holds the
        /// card.
        /// </summary>
        private CardController FindCardControllerByCardId(CardIdEnum cardId)
        {
            CardController cardController = null;
            foreach (var cc in _cardControllersWaves)
            {
                if (cc.CardData.Id == cardId)
                {
                    if (cardController == null || cc.DropId < cardController.DropId)
                    {
                        cardController = cc;
                    }
                }
            }
            if (cardController == null)
            {
                UnityEngine.Debug.LogWarning("CardController having cardId=" + cardId + " not found.");
            }
            return cardController;
        }

        /// <summary>
        /// Returns the first controller with exactly this DropId, or logs a warning and returns
        /// null.
        /// </summary>
        private CardController FindCardControllerByDropId(byte dropId)
        {
            foreach (var cc in _cardControllersWaves)
            {
                if (cc.DropId == dropId)
                {
                    return cc;
                }
            }
            UnityEngine.Debug.LogWarning("CardController having dropId=" + dropId + " not found.");
            return null;
        }

        /// <summary>
        /// Replay only: tags the controller for the card with the recorded drop id so
        /// RemoveCardFromHandOnReplay can find the same slot later.
        /// </summary>
        public void AnimateCardDropOnReplay(CardIdEnum cardId, int posX, int posY, byte dropId)
        {
            var cardController = FindCardControllerByCardId(cardId);
            if (cardController != null)
            {
                cardController.DropId = dropId;
                cardController.AnimateCardDropOnReplay(posX, posY);
            }
        }

        /// <summary>
        /// Replay counterpart of ApplyDrop. It looks up by drop id first and falls back to card id,
        /// clears the DropId, then draws a replacement from the deck. The event is raised even when
        /// no controller was found.
        /// </summary>
        public void RemoveCardFromHandOnReplay(CardIdEnum cardId, byte dropId)
        {
            CardsInHandCount--;

            var cardController = FindCardControllerByDropId(dropId);
            if (cardController == null)
            {
                cardController = FindCardControllerByCardId(cardId);
            }
            if (cardController != null)
            {
                cardController.DropId = 0;
                cardController.RemoveCardFromHandOnReplay();
            }
            
            if (BattleDeck.CardsLeft > 0 && cardController != null)
            {
                var cardData = BattleDeck.GetTopCard();
                cardController.SetCardData(cardData, false);
                CardsInHandCount++;
                RunGlobalCoolDown();
            }
            else if (EnemyCardsLeft == 0)
            {
                ResetDecks();
            }
            
            OnChanged(new BattleCardManagerEventArgs(BattleCardManagerEventTypeEnum.PlayerCardDroped, (BattleDeck.CardsLeft + CardsInHandCount), BattleDeck.ShowTopCard())); 
        }

        /// <summary>
        /// Called when the server denies a drop. The controller gets its own card data applied
        /// again and leaves DroppedCards, and the hand count is not touched. With duplicate ids the
        /// last match in the list is used, while ApplyDrop takes the first.
        /// </summary>
        public void RevokeDrop(byte dropId)
        {
            CardController droppedCardController = null;
            foreach (var droppedCard in DroppedCards)
            {
                if (droppedCard.DropId == dropId)
                {
                    droppedCardController = droppedCard;
                }
            }
            if (droppedCardController == null)
            {
                UnityEngine.Debug.LogError("BattleCardManagerWaves. Can not find released card by dropId: " + dropId);
                return;
            }
            droppedCardController.SetCardData(droppedCardController.CardData, false);
            DroppedCards.Remove(droppedCardController);
        }

        private void InitBattleDeck()
        {
            // Copies the current deck's cards into a new list so the shuffle does not reorder the
            // source.
            var cardList = new List<CardData>(GameCore.Instance.CardManager.CurrentDeck.Cards);
            BattleDeck = new Deck();
            Shuffle(cardList, BattleDeck);
        }

        /// <summary>
        /// Fisher–Yates shuffle: walking i from the last index down to 1, position i swaps with an
        /// index drawn by GetRandom(0, i + 1), and the cards then go into the deck in that order.
        /// Example with 3 cards: i = 2 swaps with one of the first three, then i = 1 with one of
        /// the first two. An empty list adds nothing to the deck.
        /// </summary>
        private void Shuffle(List<CardData> cardList, Deck deck)
        {
            if(cardList.Count == 0)
                return;

            // A new generator is seeded from BattleManager.Seed on each call.
            var rnd = new Random(GameCore.Instance.BattleManager.Seed);

            for (var i = cardList.Count - 1; i > 0; i--)
            {
                var rndNumder = (int)rnd.GetRandom(0, (uint)(i + 1));
                Swap(cardList, i, rndNumder);
            }

            for (var i = 0; i < cardList.Count; ++i)
            {
                deck.AddCard(cardList[i]);
            }
        }

        public static void Swap(List<CardData> cardList, int indexA, int indexB)
        {
            var buffer = cardList[indexA];
            cardList[indexA] = cardList[indexB];
            cardList[indexB] = buffer;
        }

        /// <summary>
        /// Deals five cards, one per slot, and subscribes to each controller's Changed event. The
        /// hand count rises by five even when the trainer returns no card for a slot.
        /// </summary>
        private void InitHand()
        {
            for (var i = 0; i < 5; ++ i)
            {
                CardControllersPlayer[i].Init(GameCore.Instance.BattleManager);
                if (!TutorCombatTrainer.IsTrainingBattleRunning || (TutorCombatTrainer.IsTrainingBattleRunning && TutorCombatTrainer.UseCardsFromUserDeck))
                {
                    CardControllersPlayer[i].SetCardData(BattleDeck.GetTopCard(), false);
                }
                else
                {
                    var card = GameCore.Instance.CardManager.GetCardDataById(TutorCombatTrainer.GetNextPlayerCardId(true));
                    if (card != null)
                    {
                        CardControllersPlayer[i].SetCardData(card, false);
                    }
                }
                CardControllersPlayer[i].Changed += OnCardControllerChanged;
                CardsInHandCount++;
            }
        }

        /// <summary>
        /// Only a release that ended as a drop starts the drop flow; clicks are ignored, as are
        /// senders that are not a CardController.
        /// </summary>
        private void OnCardControllerChanged(object sender, CardControllerEventArgs e)
        {
            var cardController = sender as CardController;
            if (cardController == null)
            {
                return;
            }
            switch (e.EventType)
            {
                case CardControllerEventType.Clicked:
                break;
                case CardControllerEventType.Released:
                if (e.IsDropped)
                {
                    CardDropped(cardController, e);
                }
                break;
            }
        }

        private void ResetCards()
        {
            for (var i = 0; i < CardControllersPlayer.Length; i++)
            {
                CardControllersPlayer[i].Reset();
            }
        }

        private void ResetDecks()
        {
            if (!SecondDeckWasUsed)
                return;
        }

        /// <summary>
        /// The card is listed before the server is asked, and the returned id links the later
        /// approval or denial to this controller.
        /// </summary>
        private void CardDropped(CardController card, CardControllerEventArgs e)
        {
            DroppedCards.Add(card);
            card.DropId = BattleDropManager.SendCardDropToServer(card.CardData, e.PosX, e.PosY, card.PreviewObjects);
        }
        
        /// <summary>
        /// Copies the handler to a local so that a subscriber removed between the check and the
        /// call cannot cause a call on null.
        /// </summary>
        private void OnChanged(BattleCardManagerEventArgs e)
        {
            var handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RunGlobalCoolDown()
        {
            for (var waveId = 0; waveId < _cardControllersWaves.Length; waveId++)
            {
                _cardControllersWaves[waveId].StartGlobalCoolDown();
            }
        }
    }
}
