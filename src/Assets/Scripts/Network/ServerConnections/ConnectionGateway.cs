/*
 * Gateway server connection, whose address comes from the constructor. It sends a handshake with
 * the hashed handshake text and a packed client version. When the gateway answers with backend
 * address data, it configures the shared backend connection and asks the network manager to switch
 * to it.
 */
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Network.ServerConnections
{
    public class ConnectionGateway : ServerConnection
    {
        private const ushort HandshakeOpcode = 2;

        private ServerConnection _connectionBackend;
        private bool _canDohandshake = true;

        public ConnectionGateway(NetworkManager networkManager, ServerConnection connectionBackend, string address, int port)
            : base(networkManager)
        {
            SetConnectionParams(address, port);
            _connectionBackend = connectionBackend;
            Accessory = ConnectionAccessoryEnum.Gateway;
        }

        #region Parse response
        /// <summary>
        /// Maintenance and version-update messages take no action here; like every parsed message,
        /// they still go on to MessageManager.ProcessMessage. The backend switch closes this
        /// gateway connection from inside its own read.
        /// </summary>
        protected override void AfterReadResponse(Message message)
        {
            switch (message.Header.Opcode)
            {
                case OpcodeTypeEnum.GatewayBackendDataGw2Fe:
                    var backendMessage = message as MessageGatewayBackendData;
                    if (backendMessage == null)
                        return;

                    _connectionBackend.SetConnectionParams(backendMessage.IpAddress, backendMessage.Port);
                    NetworkManager.ActivateBackendConnetion();
                    break;
                case OpcodeTypeEnum.GatewayMaintenanceGw2Fe:
                    break;
                case OpcodeTypeEnum.GatewayVersionUpdateRequiredGw2Fe:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Payload: the Helper.GetMd5Bytes result followed by the 8-byte client version from
        /// BitConverter, in the machine's byte order. The header's length field holds the payload
        /// size, and a message of another type is only logged.
        /// </summary>
        public override void Handshake(Message message)
        {
            if (_canDohandshake)
            {
                var gatewayHandshake = message as MessageGatewayHandshake;
                if (gatewayHandshake != null)
                {
                    var hashedJson = Helper.GetMd5Bytes(gatewayHandshake.Message, false);

                    // The three constants sum to 281474976710656 + 21474836480 + 171 =
                    // 281496451547307, which is sent unchanged.
                    Int64 clientVersion = 0;
                    clientVersion += 281474976710656;
                    clientVersion += 21474836480;
                    clientVersion += 171;

                    var postfix = new List<byte>();
                    postfix.AddRange(hashedJson);
                    postfix.AddRange(BitConverter.GetBytes(clientVersion));

                    var header = new Header(Header.MsgMagic,
                        (OpcodeTypeEnum)HandshakeOpcode, (ushort)postfix.Count);

                    var data = new List<byte>();
                    data.AddRange(header.GetBytes());
                    data.AddRange(postfix);

                    SendMsg(new SendingData(data.ToArray(), true));
                    OnChanged(new ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum.Connected, true));
                }
                else
                {
                    UnityEngine.Debug.LogError("GatewayHandshake is failed");
                }
            }
        }
    }
}
