/*
 * Maps card ids to JSONObject character data, either taking the caller's dictionary or starting
 * with an empty one.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCharacterData : Message
    {
        public Dictionary<CardIdEnum, JSONObject> CharactersData { get; private set; }

        public MessageBackendCharacterData(Header header, Dictionary<CardIdEnum, JSONObject> characteersData)
            : base(header)
        {
            // The dictionary is stored by reference, so AddCharacteerData writes into the caller's
            // instance.
            CharactersData = characteersData;
        }

        public MessageBackendCharacterData(Header header)
            : base(header)
        {
            CharactersData = new Dictionary<CardIdEnum, JSONObject>();
        }

        public void AddCharacteerData(CardIdEnum cardId, JSONObject characteerData)
        {
            // Add throws ArgumentException when the card id is already present.
            CharactersData.Add(cardId, characteerData);
        }
    }
}
