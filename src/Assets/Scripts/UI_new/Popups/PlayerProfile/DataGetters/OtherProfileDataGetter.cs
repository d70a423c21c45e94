/*
 * Fetches another player's profile over the network. The constructor subscribes to
 * MessageManager.MessageReceived, and GetPlayerProfileData sends a GetUserProfile request carrying
 * _playerId. OnMessageReceived turns a UserProfile message into Changed and ignores every other
 * message type. Dispose must be called to remove the subscription from the MessageManager
 * singleton.
 */
using System;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters
{
    public class OtherProfileDataGetter : BaseProfileDataGetter
    {
        private string _userName;
        private UInt16 _rank;
        private ulong _playerId;
        public OtherProfileDataGetter(ulong playerId, string userName, ushort rank)
        {
            _userName = userName;
            _rank = rank;
            _playerId = playerId;
            MessageManager.Instance.MessageReceived += OnMessageReceived;
        }

        public override void Dispose()
        {
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
        }

        public override void GetPlayerProfileData()
        {
            var sendingMessageData = new SendingMessageData(_playerId);
            MessageManager.Instance.SendMessage(MessageTypeEnum.GetUserProfile, sendingMessageData);
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var messageType = e.MessageType;
            switch (messageType)
            {
                case ReceivedMessageTypeEnum.UserProfile:
                    var message = e.Message as MessageBackendUserProfile;

                    if (message != null)
                    {
                        // The profile's name and rank are overwritten with the values given to the
                        // constructor.
                        message.PlayerProfile.Name = _userName;
                        message.PlayerProfile.Rank = _rank;
                        OnChanged(new ProfileDataGetterEventArgs(ProfileDataGetterEventTypeEnum.SuccessfulDataObtaining, message.PlayerProfile));
                    }
                    else
                    {
                        // A UserProfile message of an unexpected class is reported through the
                        // failure constructor, so PlayerProfile stays null.
                        OnChanged(new ProfileDataGetterEventArgs());
                    }

                    break;
                default:
                    break;
            }
        }
    }
}
