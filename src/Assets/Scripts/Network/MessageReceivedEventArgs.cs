/*
 * Event arguments that pair a received message type with an optional decoded message; when the
 * constructor gets only the type, Message stays null.
 */
using System;
using Assets.Scripts.Network.Messages;

namespace Assets.Scripts.Network
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(ReceivedMessageTypeEnum messageType, Message message = null)
        {
            MessageType = messageType;
            Message = message;
        }

        public ReceivedMessageTypeEnum MessageType { get; private set; }
        public Message Message { get; private set; }
    }
}
