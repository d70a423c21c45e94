/*
 * Network messaging contract that is also IInitializable, so callers call Init and wait for
 * InitCompleted. Outgoing messages go through SendMessage with a type and data, and incoming ones
 * are announced through MessageReceived.
 */
using System;
using Assets.Scripts.Boot;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.Network
{
    public interface IMessageManager : IInitializable
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        bool IsInitialized { get; }
        bool IsConnected { get; }

        void ProcessMessage(Message message);
        void SendMessage(MessageTypeEnum message, SendingMessageData data);

        void Listen();
        void SwitchToBackendServer();
    }
}
