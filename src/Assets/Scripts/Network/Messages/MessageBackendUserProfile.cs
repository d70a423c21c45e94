/*
 * The profile message starts with a PlayerProfileData built from a null argument, to be filled in
 * later.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.UI_new.Popups.PlayerProfile;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendUserProfile : Message
    {
        public PlayerProfileData PlayerProfile;

        public MessageBackendUserProfile(Header header)
            : base(header)
        {
            PlayerProfile = new PlayerProfileData(null);
        }
    }

    /// <summary>
    /// Groups a card's data with a byte count and a byte level.
    /// </summary>
    public class ProfileCardData
    {
        public CardData CardData;
        public byte Count;
        public byte Level;
    }
}
