/*
 * Battle server connection for a single combat: it holds the combat id, handshakes with a key that
 * also carries that id, and drops its own read and quit subscriptions when the combat-prepare
 * message arrives.
 */
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Network.ServerConnections
{
    public class ConnectionBattle : ServerConnection
    {
        private const ushort HandshakeOpcode = 20000;

        private ServerConnection _connectionBackend;
        public Guid CombatId;

        public ConnectionBattle(NetworkManager networkManager, ServerConnection connectionBackend, Guid combatId)
            : base(networkManager)
        {
            _connectionBackend = connectionBackend;
            CombatId = combatId;
            Accessory = ConnectionAccessoryEnum.Battle;
        }

        #region Parse response
        /// <summary>
        /// The combat-prepare message drops both the fixedUpdate read subscription and the
        /// application-quit subscription, so Listen stops polling every physics step; the next
        /// SendMsg with WaitForAnswer set renews only the read subscription.
        /// </summary>
        protected override void AfterReadResponse(Message message)
        {
            switch (message.Header.Opcode)
            {
                case OpcodeTypeEnum.BattleCombatPrepareBa2Fe:
                    ClearUpdateEventConnection();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The key is the Helper.GetMd5Bytes result, the 16-byte user Guid and the 16-byte combat
        /// Guid, preceded by a header with the handshake opcode and key length. WaitForAnswer is
        /// true, so reading resumes after the send.
        /// </summary>
        public override void Handshake(Message message)
        {
            var messageBackendHandshake = message as MessageBattleHandshake;
            if (messageBackendHandshake != null)
            {
                var key = new List<byte>();
                var hashedJson = Helper.GetMd5Bytes(messageBackendHandshake.Message, false);
                key.AddRange(hashedJson);
                key.AddRange(GameCore.Instance.UserStorage.UserId.ToByteArray());
                key.AddRange(CombatId.ToByteArray());

                var data = new List<byte>();
                var header = new Header(Header.MsgMagic,
                    (OpcodeTypeEnum)HandshakeOpcode, (ushort)key.Count);
                data.AddRange(header.GetBytes());
                data.AddRange(key);

                SendMsg(new SendingData(data.ToArray(), true));
                OnChanged(new ServerConnetcionChangedEventArgs(ServerConnectionEventTypeEnum.Connected, true));
            }
            else
            {
                UnityEngine.Debug.LogError("BattleHandshake is failed");
            }
        }
    }
}
