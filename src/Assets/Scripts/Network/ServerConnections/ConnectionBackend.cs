/*
 * Backend server connection. It answers the backend handshake with a key built from the hashed
 * handshake text and the user id. When the backend reports a found combat, it builds a battle
 * connection for that combat and makes the network manager switch to it.
 */
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using System.Collections.Generic;

namespace Assets.Scripts.Network.ServerConnections
{
    public class ConnectionBackend : ServerConnection
    {
        private const ushort HandshakeOpcode = 10101;

        private ServerConnection _connectionBattle;

        public ConnectionBackend(NetworkManager networkManager, ServerConnection connectionBattle)
            : base(networkManager)
        {
            _connectionBattle = connectionBattle;
            Accessory = ConnectionAccessoryEnum.Backend;
        }

        #region Parse response
        /// <summary>
        /// Runs before MessageManager processes the message. A combat-found message creates a new
        /// battle connection from the message's combat id, address and port. Activating it closes
        /// this backend connection and moves the manager's subscription, so the MessageReceived
        /// event raised afterwards for this message no longer reaches the manager.
        /// </summary>
        protected override void AfterReadResponse(Message message)
        {
            switch (message.Header.Opcode)
            {
                case OpcodeTypeEnum.BackendCombatFoundBe2Fe:
                    var messageBackendCombatFound = message as MessageBackendCombatFound;
                    if (messageBackendCombatFound == null)
                        return;

                    _connectionBattle = new ConnectionBattle(NetworkManager, this, messageBackendCombatFound.CombatId);
                    _connectionBattle.SetConnectionParams(messageBackendCombatFound.IpAddress, messageBackendCombatFound.Port);
                    NetworkManager.ActivateBattleConnetion(_connectionBattle);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Frame: a header with the handshake opcode and the key length, then the key, which is the
        /// Helper.GetMd5Bytes result followed by the 16-byte user Guid. WaitForAnswer is false, so
        /// SendMsg does not renew the read subscription. A message of another type is only logged
        /// and nothing is sent.
        /// </summary>
        public override void Handshake(Message message)
        {
            var messageBackendHandshake = message as MessageBackendHandshake;
            if (messageBackendHandshake != null)
            {
                var key = new List<byte>();
                var hashedJson = Helper.GetMd5Bytes(messageBackendHandshake.Message, false);
                key.AddRange(hashedJson);
                key.AddRange(GameCore.Instance.UserStorage.UserId.ToByteArray());

                var data = new List<byte>();
                var header = new Header(Header.MsgMagic,
                    (OpcodeTypeEnum)HandshakeOpcode, (ushort)key.Count);
                data.AddRange(header.GetBytes());
                data.AddRange(key);

                SendMsg(new SendingData(data.ToArray(), false));
                OnChanged(new ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum.Connected, true));
            }
            else
            {
                UnityEngine.Debug.LogError("BackendHandshake is failed");
            }
        }
    }
}
