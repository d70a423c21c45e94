/*
 * Holds an ordered list of card slots for one deck, where a null entry is an empty slot, plus a
 * draw cursor for taking cards off the top in order. Editing methods change the list and raise
 * Changed with arguments that describe the edit, except UpdateCard, ExchangeCards and LoadData,
 * which raise nothing. The draw cursor (CurrentCard, CardsLeft) is separate from the list: it
 * starts at 0 and 30, advances only through GetTopCard and goes back to that start through Reset.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Cards;
using UnityEngine;

namespace Assets.Scripts.Cards
{
    public class Deck
    {
        /// <summary>
        /// Sets the list's starting allocation, the draws available after Reset and the number of
        /// positions GetCardsId reports; the list itself can grow past it through AddCard or
        /// InsertCard.
        /// </summary>
        private const int DeckCapacity = 30;

        public Deck()
        {
            Islandid = IslandIdEnum.Unknown;
            Cards = new List<CardData>(DeckCapacity);
            
            CurrentCard = 0;
            CardsLeft = DeckCapacity;
        }

        public event EventHandler<CurrentDeckChangedEventArgs> Changed;

        public byte Id { get; set; }
        public IslandIdEnum Islandid { get; set; }

        public List<CardData> Cards { get; private set; }
        
        /// <summary>
        /// Shallow copy: the new list holds the same CardData references, while the draw cursor
        /// starts fresh and Changed subscribers are not carried over.
        /// </summary>
        public Deck Copy()
        {
	        var deck = new Deck();
	        deck.Id = Id;
	        deck.Islandid = Islandid;

	        foreach (var card in Cards)
	        {
		        deck.Cards.Add(card);
	        }

	        return deck;
        }
        
		/// <summary>
		/// Refills the existing list in place, so code holding the Cards list sees the new
		/// contents; Changed is not raised and the draw cursor is left as is.
		/// </summary>
		public void LoadData(Deck deck)
        {
			Id = deck.Id;
			Islandid = deck.Islandid;
			
			Cards.Clear();
			foreach (var doc in deck.Cards)
				Cards.Add(doc);
		}
        
        public List<CardData> ActiveCards
        {
            get
            {
                var activeCards = new List<CardData>();
                for (int i = 0; i < Cards.Count; i++)
                {
                    if (Cards[i] != null)
                        activeCards.Add(Cards[i]);
                }

                return activeCards;
            }
        }

        public int CurrentCard { get; private set; }
        public int CardsLeft { get; private set; }

        /// <summary>
        /// Reuses the first empty slot before appending: [A, null, B] plus C gives [A, C, B].
        /// </summary>
        public void AddCard(CardData userCard)
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                if (Cards[i] == null)
                {
                    Cards[i] = userCard;
                    OnChanged(CurrentDeckChangedEventArgs.CreateArgsCardAdded(userCard));
                    return;
                }
            }

            Cards.Add(userCard);
            OnChanged(CurrentDeckChangedEventArgs.CreateArgsCardAdded(userCard));
        }

        /// <summary>
        /// Matches by Id rather than by reference and replaces every slot with that Id.
        /// </summary>
        public void UpdateCard(CardData cardData)
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                if (Cards[i] != null && Cards[i].Id == cardData.Id)
                    Cards[i] = cardData;
            }
        }

        public void InsertCard(CardData insertingCard, CardData targetCard)
        {
            // IndexOf returns -1 when the target is absent, and List.Insert then throws, so the
            // target must already be in the deck.
            Cards.Insert(Cards.IndexOf(targetCard), insertingCard);
            OnChanged(CurrentDeckChangedEventArgs.CreateArgsCardInserted(insertingCard));
        }

        public void RemoveCard(CardData cardDara)
        {
	        if (!Cards.Contains(cardDara))
		        return;
	        
            // Walks from the end, so the last matching slot is removed; the slot goes away and
            // later cards shift down, unlike Clear.
            for (int i = Cards.Count - 1; i >= 0; i--)
            {
                if (Cards[i] == null || cardDara != Cards[i])
                    continue;

                Cards.RemoveAt(i);
                OnChanged(CurrentDeckChangedEventArgs.CreateArgsCardRemoved(cardDara));
                break;
            }
        }

        public void SwapCards(CardData cardDataOld, CardData cardDataNew)
        {
            for (int i = Cards.Count - 1; i >= 0; i--)
            {
                if (Cards[i] != cardDataOld)
                    continue;

                Cards[i] = cardDataNew;
                OnChanged(CurrentDeckChangedEventArgs.CreateArgsCardsSwapped(cardDataOld, cardDataNew));
                break;
            }
        }

        public void ExchangeCards(int cardIndex1, int cardIndex2)
        {
            CardData card1 = GetCardByIndex(cardIndex1);
            CardData card2 = GetCardByIndex(cardIndex2);

            // Refuses when either index is out of range or points at an empty slot.
            if (card1 == null || card2 == null)
            {
                Debug.LogError("Deck. Can not exchange cards.");
                return;
            }

            Cards[cardIndex1] = card2;
            Cards[cardIndex2] = card1;
        }

        /// <summary>
        /// Counts copies with the same Id against the rarity limit: with a limit of 2, one copy
        /// present gives true and two give false.
        /// </summary>
        public bool CanAddCard(CardData cardData)
        {
            byte totalCount = 0;
            byte limitCount = GameCore.Instance.DataStorage.GetCardLimitInDeckByRarity(cardData.Rarity);
            for (int i = 0; i < Cards.Count; i++)
            {
                if (Cards[i] == null || Cards[i].Id != cardData.Id)
                    continue;

                totalCount++;
                if (totalCount >= limitCount)
                    return false;
            }
            
            return true;
        }
        
        public bool CanRemoveCard(CardData cardData)
        {
	        return Cards.Contains(cardData);
        }
        
        /// <summary>
        /// Draws in list order without shuffling; an empty slot comes back as null yet still uses a
        /// draw, and the list needs at least DeckCapacity slots for all draws to stay in range.
        /// </summary>
        public CardData GetTopCard()
        {
            if (CardsLeft == 0)
                return null;

            CardData topCard = Cards[CurrentCard];
            CurrentCard++;
            CardsLeft--;
            return topCard;
        }

        public CardData ShowTopCard()
        {
	        if (CardsLeft == 0)
		        return null;
	        
	        return Cards[CurrentCard];
        }

        /// <summary>
        /// Nulls slots instead of removing them, so the deck keeps its size and AddCard refills
        /// them from the front; the draw cursor is not reset.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                Cards[i] = null;
            }

            OnChanged(CurrentDeckChangedEventArgs.CreateArgsCleared());
        }

        public void Reset()
        {
            CurrentCard = 0;
            CardsLeft = DeckCapacity;
        }

        /// <summary>
        /// Walks exactly DeckCapacity positions: for [A, null, B] it returns [A, B], or with
        /// withEmptyCards A, Unknown, B and 27 more Unknown entries.
        /// </summary>
        public List<CardIdEnum> GetCardsId(bool withEmptyCards = false)
        {
            List<CardIdEnum> cardIds = new List<CardIdEnum>();

            for (int i = 0; i < DeckCapacity; i++)
            {
                if (i < Cards.Count && Cards[i] != null)
                {
                    cardIds.Add(Cards[i].Id);
                }
                else if(withEmptyCards)
                {
                    cardIds.Add(CardIdEnum.Unknown);
                }
            }
            return cardIds;
        }

        /// <summary>
        /// A null result means either an out-of-range index, which is logged, or an empty slot,
        /// which is not.
        /// </summary>
        public CardData GetCardDataByIndex(int index)
        {
            if (index < 0 || index >= Cards.Count)
            {
                Debug.LogError("Deck. Can not get card by index: index is out of range.");
                return null;
            }

            return Cards[index];
        }
        
        private void OnChanged(CurrentDeckChangedEventArgs e)
        {
            // Copying the delegate first keeps a handler that unsubscribes between the null check
            // and the call from causing a null reference.
            EventHandler<CurrentDeckChangedEventArgs> eh = Changed;
            if (eh != null)
                eh(this, e);
        }

        private CardData GetCardByIndex(int index)
        {
            if (index < 0 || index >= Cards.Count)
            {
                Debug.LogError("Deck. Can not get card by index: index is out of range!");
                return null;
            }

            return Cards[index];
        }
    }
}
