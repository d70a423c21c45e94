/*
 * Maps a byte rarity key to its CardRarityData and starts with an empty dictionary.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Data;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCardRarityInDeckLimit : Message
    {
        public Dictionary<byte, CardRarityData> CardRarityInDeckLimit;

        public MessageBackendCardRarityInDeckLimit(Header header)
            : base(header)
        {
            CardRarityInDeckLimit = new Dictionary<byte, CardRarityData>(4);
        }

        public void AddCardRarityData(byte cardRarity, CardRarityData data)
        {
            // Dictionary.Add throws ArgumentException when the rarity is already a key, so each
            // rarity can be added only once per message.
            CardRarityInDeckLimit.Add(cardRarity, data);
        }
    }
}
