/*
 * Owns the client's gateway, backend and battle connections, keeps at most one of them current,
 * and routes outgoing messages and connection events through it. Init builds the backend and
 * gateway connections and the table of startup messages. After that, an Activate call closes the
 * previous current connection, moves the Changed subscription and connects the new one. The
 * connections call back into those Activate methods themselves as the gateway hands over to the
 * backend and the backend to a battle. Queued sends drain one per update frame while the current
 * connection is not busy, and received messages are matched against the startup table until the
 * accumulated flags equal InitializationDone, which raises InitCompleted.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Boot;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Network.ServerConnections;
using Assets.Scripts.Shared;
using EventRaiser = Assets.Scripts.Shared.EventRaiser;
using UnityEngine;

namespace Assets.Scripts.Network
{
    public sealed class NetworkManager : IInitializable
    {
        /// <summary>
        /// Raised with null event args when the startup flags reach InitializationDone.
        /// </summary>
        public event EventHandler InitCompleted;

        #region Connection
        private ServerConnection _gatewayConnection;
        private ServerConnection _backendConnection;
        private ServerConnection _battleConnection;

        /// <summary>
        /// Compared by reference against the three fields above; this is the connection whose
        /// Changed event the manager listens to, and it is null before the first Activate call and
        /// after Reset or Halt.
        /// </summary>
        private ServerConnection _currentConnection;
        #endregion



        private bool _initialized;
        #region Sending data queue
        /// <summary>
        /// Outgoing messages wait here until TryToSendData hands them, in order, to the current
        /// connection.
        /// </summary>
        private Queue<SendingData> _sendingQueue;
        #endregion

        /// <summary>
        /// Maps each startup message type to its flag; _initializationMask collects these flags by
        /// bitwise OR, so a type that arrives twice changes nothing.
        /// </summary>
        private Dictionary<Type, InitMessagesTypeEnum> _initMessages;
        private InitMessagesTypeEnum _initializationMask;
        
        #region Init
        /// <summary>
        /// Reference comparison: before Init or after Reset both fields are null, so this returns
        /// true.
        /// </summary>
        public bool IsBackendConnectionActive()
        {
            return _currentConnection == _backendConnection;
        }

        /// <summary>
        /// Assumes a current connection is set.
        /// </summary>
        public ConnectionAccessoryEnum GetCurrentConnectionAccessory()
        {
            return _currentConnection.Accessory;
        }

        /// <summary>
        /// Must run before any Activate call. The gateway gets its host and port from
        /// MessageManager and a reference to the backend, so it can pass the backend address on
        /// later. The battle connection is still null here; it is created when the backend reports
        /// a found combat.
        /// </summary>
        public void Init()
        {
            _sendingQueue = new Queue<SendingData>();


            // The backend is built first because the gateway constructor takes it.
            _backendConnection = new ConnectionBackend(this, _battleConnection);
            _gatewayConnection = new ConnectionGateway(this, _backendConnection,
                MessageManager.Instance.GatewayEndpoint.Host, MessageManager.Instance.GatewayEndpoint.Port);

            // Any received message whose runtime type is a key here adds its flag; the two
            // expedition message types set the Factory flags.
            _initMessages = new Dictionary<Type, InitMessagesTypeEnum>
            {
                {typeof(MessageBackendUserData), InitMessagesTypeEnum.UserData},
                {typeof(MessageBackendIslandData), InitMessagesTypeEnum.IslandData},
                {typeof(MessageBackendCardData), InitMessagesTypeEnum.CardData},
                {typeof(MessageBackendCharacterData), InitMessagesTypeEnum.CharacterData},
                {typeof(MessageBackendUserCardData), InitMessagesTypeEnum.UserCardData},
                {typeof(MessageBackendUserDeckData), InitMessagesTypeEnum.UserDeckData},
                {typeof(MessageBackendCardUpgradeData), InitMessagesTypeEnum.CardUpgradeData},
                {typeof(MessageBackendActiveExpeditionsData), InitMessagesTypeEnum.FactoryActiveProcessData},
                {typeof(MessageBackendAvailableLoyaltyTriesData), InitMessagesTypeEnum.AvailableLoyaltyTriesData},
                {typeof(MessageBackendExpeditionsLineData), InitMessagesTypeEnum.FactoryProcessData},
                {typeof(MessageBackendExpeditionLaunchesPerPeriod), InitMessagesTypeEnum.ExpeditionLaunchesPerPeriod},
                {typeof(MessageUserIslandsData), InitMessagesTypeEnum.UserIslandsData},
                {typeof (MessageBackendAvailableInternalProductData), InitMessagesTypeEnum.InternalProducts},
                {typeof (MessageBackendPurchasableProductsData), InitMessagesTypeEnum.ExternalProducts},
                {typeof (MessageProductsPresentationData), InitMessagesTypeEnum.ProductsOrder},
                {typeof (MessageBackendPreparedActionData), InitMessagesTypeEnum.PreparedActionData},
                {typeof (MessageBackendLoyaltyTryCost), InitMessagesTypeEnum.LoyaltyTryCost}
            };
        }

        /// <summary>
        /// Args are null, so handlers must not read them.
        /// </summary>
        private void OnInitCompleted()
        {
            if (InitCompleted != null)
                InitCompleted(this, null);
        }

        #endregion

        #region Send
        /// <summary>
        /// Runs on every update frame while subscribed. It sends at most one queued message per
        /// frame, and only when the current connection is not reading. Once the queue is empty it
        /// drops its own update subscription, which AddMessageToSendingQueue renews. Example: three
        /// queued messages go out over at least three frames, then the next call finds the queue
        /// empty and unsubscribes.
        /// </summary>
        private void TryToSendData()
        {
            if(!_currentConnection.IsBusy)
            {
                if (_sendingQueue.Count > 0)
                {
                    _currentConnection.SendMsg(_sendingQueue.Dequeue());
                }
                else
                {
                    ConnectionCollection.DisconnectSafe(updateConnection);
                }
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Subscribed by each Activate call to the connection it makes current; Connected events
        /// fall through the switch unhandled.
        /// </summary>
        private void OnServerConnectionChanged(object sender, ServerConnetcionChangedEventArgs a)
        {
            if (a == null)
                return;

            switch (a.EventType)
            {
                case ServerConnectionEventTypeEnum.ConnectionWasLost:
                    MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Lost);
                    break;

                case ServerConnectionEventTypeEnum.MessageReceived:
                    // A failed parse is only logged and does not count toward initialization.
                    if (!a.Successful)
                    {
                        Debug.LogError("OnServerConnectionChanged: Can not receive a message.");
                        return;
                    }

                    // Example: after MessageBackendUserData and MessageBackendIslandData arrive,
                    // the mask holds UserData | IslandData. InitCompleted fires only when the mask
                    // equals InitializationDone exactly, and then _initialized stops further
                    // checks.
                    if (_initialized == false)
                    {
                        var type = a.ReceivedMessage.GetType();

                        if (_initMessages.ContainsKey(type))
                        {
                            _initializationMask |= _initMessages[type];

                            if (_initializationMask == InitMessagesTypeEnum.InitializationDone)
                            {
                                OnInitCompleted();
                                // The flag is set after the event is raised, so handlers run while
                                // _initialized is still false.
                                _initialized = true;
                            }
                        }
                    }
                    break;
            }
        }
        #endregion
        
        #region Ping pong settings
        /// <summary>
        /// Forwards to the current connection, where this also restarts the ping timer.
        /// </summary>
        public void SetCanPing(bool isCanPing)
        {
            _currentConnection.SetCanPing(isCanPing);
        }
        #endregion

        #region Establishing connection functions

        /// <summary>
        /// False when no connection is current; otherwise defers to the socket checks in
        /// ServerConnection.IsConnected.
        /// </summary>
        public bool IsConnected
        {
            get { return _currentConnection != null && _currentConnection.IsConnected; }
        }

        /// <summary>
        /// Does nothing if the gateway is already current. Otherwise the old connection is closed
        /// and unsubscribed before the switch, so its later events no longer reach
        /// OnServerConnectionChanged. The gateway then connects synchronously.
        /// </summary>
        public void ActivateGatewayConnection()
        {
            if (_currentConnection == _gatewayConnection)
                return;

            if (_currentConnection != null)
            {
                _currentConnection.CloseConnection();
                _currentConnection.Changed -= OnServerConnectionChanged;
            }

            _currentConnection = _gatewayConnection;
            _currentConnection.Changed += OnServerConnectionChanged;
            _currentConnection.Connect();
        }

        /// <summary>
        /// Called by the gateway connection after it has set the backend's address; it follows the
        /// same switch sequence as the gateway case.
        /// </summary>
        public void ActivateBackendConnetion()
        {
            if (_currentConnection == _backendConnection)
                return;

            if (_currentConnection != null)
            {
                _currentConnection.CloseConnection();
                _currentConnection.Changed -= OnServerConnectionChanged;
            }
            _currentConnection = _backendConnection;
            _currentConnection.Changed += OnServerConnectionChanged;
            _currentConnection.Connect();

        }

        /// <summary>
        /// Skips only when this same instance is already current; a new instance from a later
        /// combat replaces the stored one and connects.
        /// </summary>
        public void ActivateBattleConnetion(ServerConnection battleConnection)
        {
            if (_battleConnection == battleConnection && _currentConnection == _battleConnection)
                return;

            if (_currentConnection != null)
            {
                _currentConnection.CloseConnection();
                _currentConnection.Changed -= OnServerConnectionChanged;
            }
            _battleConnection = battleConnection;
            _currentConnection = _battleConnection;
            _currentConnection.Changed += OnServerConnectionChanged;
            _currentConnection.Connect();

        }

        /// <summary>
        /// Renews the update subscription on every call: the previous one goes to DisconnectSafe
        /// first, so repeated calls keep a single TryToSendData listener in updateConnection.
        /// </summary>
        public void AddMessageToSendingQueue(SendingData data)
        {
            _sendingQueue.Enqueue(data);

            ConnectionCollection.DisconnectSafe(updateConnection);
            updateConnection = EventRaiser.ApplicationEvents.update.Listen(TryToSendData);
        }

        /// <summary>
        /// Connect, Handshake and Listen forward to the current connection and assume one is set;
        /// only CloseConnection checks for null.
        /// </summary>
        public void Connect()
        {
            _currentConnection.Connect();
        }

        public void Handshake(Message message)
        {
            _currentConnection.Handshake(message);
        }

        public void CloseConnection()
        {
            if (_currentConnection != null)
                _currentConnection.CloseConnection();
        }
        #endregion

        public void Listen()
        {
            _currentConnection.Listen();
        }

        #region Destruction
        /// <summary>
        /// Stops the send loop, closes the current socket, and drops all connection objects, queued
        /// messages and the startup table. Init has to run again before any Activate call. The
        /// initialization mask and flag keep their values.
        /// </summary>
        public void Reset()
        {
            ConnectionCollection.DisconnectSafe(updateConnection);
            CloseConnection();

            _gatewayConnection = null;
            _backendConnection = null;
            _battleConnection = null;
            _currentConnection = null;
            _sendingQueue.Clear();
            _initMessages.Clear();
        }

        /// <summary>
        /// Closes and forgets the current connection only if its socket still checks as connected;
        /// the connection objects, the queue and the Changed subscription stay in place.
        /// </summary>
        public void Halt()
        {
            if (_currentConnection != null && _currentConnection.IsNotDisconnected)
            {
                _currentConnection.CloseConnection();
                _currentConnection = null;
            }
        }
        #endregion

        /// <summary>
        /// Subscription of TryToSendData to the update event; null until the first message is
        /// queued.
        /// </summary>
        private IDisposable updateConnection;
    }

    /// <summary>
    /// Pairs a connection status with the server kind it concerns; the parameterless constructor
    /// leaves both at their enum defaults.
    /// </summary>
    public class ServerStatus
    {
        public ConnectionStatusEnum Status;
        public ConnectionAccessoryEnum Accessory;

        public ServerStatus()
        {
        }

        public ServerStatus(ConnectionStatusEnum status, ConnectionAccessoryEnum accessory)
        {
            Status = status;
            Accessory = accessory;
        }
    }
}
