/*
 * Holds the user's decks, either taking the caller's list or starting with an empty one that
 * AddDeckData fills.
 */
using Assets.Scripts.Cards;
using System.Collections.Generic;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUserDeckData : Message
    {
        public List<Deck> Decks { get; private set; }

        public MessageBackendUserDeckData(Header header, List<Deck> decks)
            : base(header)
        {
            // The list is kept by reference, so later adds also change the caller's list.
            Decks = decks;
        }

        public MessageBackendUserDeckData(Header header)
            : base(header)
        {
            Decks = new List<Deck>();
        }

        public void AddDeckData(Deck userDeck)
        {
            Decks.Add(userDeck);
        }
    }
}
