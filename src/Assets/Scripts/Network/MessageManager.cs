/*
 * Owns one lazily created NetworkManager and acts as the translation layer between it and the
 * game: incoming messages are switched on their header opcode and re-raised as typed
 * MessageReceived events, and outgoing requests are packed into a header-plus-body byte array and
 * handed to the manager's sending queue. Init picks a gateway endpoint from
 * Core.Options.Server.Sockets, creates the manager, waits for its InitCompleted and then raises
 * this class's own InitCompleted. RestoreConnection resets the manager and runs Init again, moving
 * on to the next socket only if the last attempt never completed. Battle events that arrive before
 * GameCore's BattleManager is initialized are held in a queue and retried at the end of each
 * frame, so they are delivered in arrival order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Boot;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using EventRaiser = Assets.Scripts.Shared.EventRaiser;
using Eppy;
using UnityEngine;
using ZergRush;

namespace Assets.Scripts.Network
{
	/// <summary>
	/// Object that holds and maintains default network connections:
	///		"#0" it is gateway - connects on Init
	///		"#1" it is backend/game - connect manually, after #0 was established
	///	Responsibilities:
	///		Handles and interprets incoming data,
	///		Packs and adds to queue outgoing data.
	/// </summary>
	internal sealed class MessageManager : IMessageManager, IInitializable {
		/// <summary>
		/// Backing field for Instance, created on first access; the private constructor means
		/// Instance is the only way to get an object.
		/// </summary>
		private static MessageManager _instance;

		private NetworkManager _networkManager;
		/// <summary>
		/// Gates whether ConnectionStatusChanged forwards statuses to the application event; this
		/// class sets it only in OnInitCompleted, so earlier status changes are only logged.
		/// </summary>
		public bool IsCurrentConnectionStatusHandling;
		/// <summary>
		/// Filled by SetupGatewayEndpoint from the configured socket list before each
		/// NetworkManager is created.
		/// </summary>
		public ServerEndpoint GatewayEndpoint = new ServerEndpoint();
		/// <summary>
		/// Fires once for every SharedPongAny2Fe message that ProcessMessage receives.
		/// </summary>
		public readonly EventStream PingPongEventStream = new EventStream();
		
		/// <summary>
		/// Index into Core.Options.Server.Sockets of the socket the next SetupGatewayEndpoint call
		/// will use; OnInitCompleted steps it back so a successful gateway is reused.
		/// </summary>
		private int _currentGatewayNumber;

		/// <summary>
		/// Plain host and port pair; SetupGatewayEndpoint overwrites both fields in place instead
		/// of creating a new instance.
		/// </summary>
		public class ServerEndpoint {
			public string Host;
			public int Port;
		}

		private MessageManager() {
			
		}

		public static MessageManager Instance {
			get { return _instance ?? (_instance = new MessageManager()); }
		}

		/// <summary>
		/// Raised with null event args once the NetworkManager reports that its own initialization
		/// finished.
		/// </summary>
		public event EventHandler InitCompleted;

		/// <summary>
		/// The order matters: the endpoint is chosen first, the completion handler is attached
		/// before NetworkManager.Init so a completion raised during Init is not missed, and only
		/// then is the gateway connection activated.
		/// </summary>
		public void Init()
		{
			SetupGatewayEndpoint();

			_networkManager = new NetworkManager();
			_networkManager.InitCompleted += OnNetworkManagerInited;
			_networkManager.Init();

			_networkManager.ActivateGatewayConnection();
		}

		/// <summary>
		/// Marks the manager ready, enables status forwarding, and decrements the gateway index so
		/// the endpoint that just worked is chosen again. Trace with two sockets: Setup uses socket
		/// 0 and leaves the index at 1, completion puts it back to 0, so RestoreConnection
		/// reconnects to socket 0; if completion never came, the index stays 1 and the next attempt
		/// uses socket 1.
		/// </summary>
		private void OnInitCompleted()
		{
			IsInitialized = true;
			IsCurrentConnectionStatusHandling = true;
			_currentGatewayNumber--;

			// The delegate is copied to a local so the null check and the call use the same
			// subscriber list.
			var handler = InitCompleted;
			if (handler != null) {
				handler(this, null);
			}
		}

		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		public NetworkManager network {
			get { return _networkManager; }
		}

		/// <summary>
		/// Set by OnInitCompleted and cleared by ResetNetworkManager.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Reports false both before Init and after ResetNetworkManager, because the manager
		/// reference is null then.
		/// </summary>
		public bool IsConnected {
			get { return _networkManager != null && _networkManager.IsConnected; }
		}

		/// <summary>
		/// Does nothing when no NetworkManager exists, so it can be called before Init or after a
		/// reset.
		/// </summary>
		public void SetCanPing(bool isCanPing) {
			if (_networkManager != null)
				_networkManager.SetCanPing(isCanPing);
		} 

		/// <summary>
		/// Wraps the status in a ServerStatus; Accessory is filled only while a NetworkManager
		/// exists, so it stays at its default after a reset.
		/// </summary>
		public void ConnectionStatusChanged(ConnectionStatusEnum status) {
			ServerStatus info = new ServerStatus {
				Status = status,
			};
			if (_networkManager != null) {
				info.Accessory = _networkManager.GetCurrentConnectionAccessory();
			}
			Debug.LogFormat("STATUS ON " + info.Accessory + " CHANGED TO " + info.Status);
			
			// Before the first completed init, status changes are logged but not sent to the
			// application event stream.
			if (IsCurrentConnectionStatusHandling) {
				EventRaiser.ApplicationEvents.connectionStatusChanged.Send(info);	
			}
		}

		/// <summary>
		/// Raises a payload-free event for the two opcodes that are decoded outside this class; any
		/// other opcode passed here is ignored.
		/// </summary>
		public void MessageWasProcessedSeparately(OpcodeTypeEnum opcode) {
			switch (opcode) {
				case OpcodeTypeEnum.Counters_ValuesBa2Fe:
					OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CounterData));	
					break;
				case OpcodeTypeEnum.DailyTasks_CurrentTasksBa2Fe:
					OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.DailyTaskData));	
					break;
			}
		}

		/// <summary>
		/// Dispatches on the header opcode. Gateway, backend and battle handshakes all go to the
		/// same handshake handler; battle opcodes go through the deferred battle queue; the pong
		/// opcode only signals PingPongEventStream. Opcodes without a case are dropped with no
		/// event or log.
		/// </summary>
		public void ProcessMessage(Message message) {
			var header = message.Header;

			switch (header.Opcode) {
				case OpcodeTypeEnum.BackendHandshakeBe2Fe:
					ProccessMessageHandshake(message);
					break;

				case OpcodeTypeEnum.BackendUserDataBe2Fe:
					ProccessMessageBackendUserData(message);
					break;

				case OpcodeTypeEnum.BackendUserNotActiveBe2Fe:
					ProcessMessageBackendUserNotActive(message);
					break;
					
				case OpcodeTypeEnum.BackendIslandDataBe2Fe:
					ProccessMessageBackendIslandData(message);
					break;

				case OpcodeTypeEnum.BackendCardDataBe2Fe:
					ProccessMessageBackendCardData(message);
					break;

                case OpcodeTypeEnum.BackendUserCardDataBe2Fe:
                    ProccessMessageBackendUserCardData(message);
                    break;

                case OpcodeTypeEnum.BackendDeckDataBe2Fe:
                    ProccessMessageBackendDeckData(message);
                    break;

                case OpcodeTypeEnum.BackendCharacterDataBe2Fe:
                    ProccessMessageBackendCharacterData(message);
                    break;

                case OpcodeTypeEnum.BackendCombatSearchingBe2Fe:
                    ProccessMessageBackendCombatSearching(message);
                    break;

                case OpcodeTypeEnum.BackendCombatFoundBe2Fe:
                    ProccessMessageBackendCombatFound(message);
                    break;

                case OpcodeTypeEnum.BackendUpdateDeckBe2Fe:
                    ProccessMessageBackendUpdateDeckRequest(message);
                    break;

				case OpcodeTypeEnum.BackendCardUpgradeDataBe2Fe:
					ProccessMessageBackendCardUpgradeData(message);
					break;

				case OpcodeTypeEnum.BackendCardUpgradedBe2Fe:
					ProccessMessageBackendCardUpgraded(message);
					break;

				case OpcodeTypeEnum.BackendActiveExpeditionsDataBe2Fe:
					ProccessMessageBackendActiveExpeditionsData(message);
					break;

				case OpcodeTypeEnum.BackendExpeditionLaunchedBe2Fe:
					ProccessMessageBackendExpeditionLaunched(message);
					break;

				case OpcodeTypeEnum.BackendExpeditionLaunchFailedBe2Fe:
					ProccessMessageBackendExpeditionLaunchFailed(message);
					break;

				case OpcodeTypeEnum.BackendExpeditionLinesDataBe2Fe:
					ProccessMessageBackendExpeditionsData(message);
					break;

				case OpcodeTypeEnum.BackendPickExpeditionRewardBe2Fe:
					ProccessMessageBackendPickExpeditionReward(message);
					break;

                case OpcodeTypeEnum.BackendCardRarityInDeckLimitBe2Fe:
                    ProccessMessageBackendCardRarityInDeckLimit(message);
                    break;

                case OpcodeTypeEnum.BackendSetActiveDeckBe2Fe:
                    ProccessMessageBackendSetActiveDeck(message);
                    break;

                case OpcodeTypeEnum.BackendUpdateUserNameBe2Fe:
                    ProccessMessageBackendUpdateUserName(message);
                    break;

				case OpcodeTypeEnum.BackendCurrentLeaderBoardBe2Fe:
					ProccessMessageBackendCurrentLeaderBoard(message);
					break;

				case OpcodeTypeEnum.BackendUserIslandsDataBe2Fe:
					ProccessMessageBackendUserIslandsData(message);
					break;

				case OpcodeTypeEnum.BackendUserProfileBe2Fe:
					ProccessMessageBackendUserProfile(message);
					break;

				case OpcodeTypeEnum.BackendAvailableInternalProductDataBe2Fe:
					ProccessMessageBackendAvailableInternalProductData(message);
					break;

				case OpcodeTypeEnum.BackendPurchasableProductsDataBe2Fe:
					ProccessMessageBackendPurchasableProductsData(message);
					break;

				case OpcodeTypeEnum.BackendPurchaseStartBe2Fe:
					ProccessMessageBackendPurchaseStart(message);
					break;

				case OpcodeTypeEnum.BackendPurchaseDoneBe2Fe:
					ProccessMessageBackendPurchaseDone(message);
					break;

				case OpcodeTypeEnum.BackendInternalProductFetchedBe2Fe:
					ProccessMessageBackendInternalProductFetchedBe(message);
					break;

				case OpcodeTypeEnum.BackendProductsPresentationDataBe2Fe:
					ProccessMessageBackendProductsPresentationData(message);
					break;

				case OpcodeTypeEnum.BackendPreparedActionDataBe2Fe:
					ProccessMessageBackendPreparedActionData(message);
					break;

				case OpcodeTypeEnum.BackendFinalizePreparedActionBe2Fe:
					ProccessMessageBackendFinalizePreparedAction(message);
					break;

				case OpcodeTypeEnum.BackendUpdatePushNotificationTokenBe2Fe:
					ProccessMessageBackendUpdatePushNotificationToken(message);
					break;

				case OpcodeTypeEnum.BackendAvailableLoyaltyTriesDataBe2Fe:
					ProccessMessageBackendAvailableLoyaltyTriesData(message);
					break;

				case OpcodeTypeEnum.BackendPickLoyaltyItemFailedBe2Fe:
					ProccessMessageBackendPickLoyaltyItemFailed(message);
					break;

				case OpcodeTypeEnum.BackendPickLoyaltyItemSucceededBe2Fe:
					ProccessMessageBackendPickLoyaltyItemSucceeded(message);
					break;

				case OpcodeTypeEnum.BackendLoyaltyTryCostBe2Fe:
					ProccessMessageBackendLoyaltyTryCost(message);
					break;

				case OpcodeTypeEnum.BackendFactoryLaunchesPerPeriodBe2Fe:
					ProccessMessageBackendFactoryLaunchesPerPeriod(message);
					break;

                case OpcodeTypeEnum.BackendFinishFactoryProcessBe2Fe:
                    ProcessExpeditionFinishedWithPremium(message);
                    break;

                case OpcodeTypeEnum.BackendDisconnectBe2Fe:
                    ProcessMessageBackendDisconnect(message);
                    break;

                case OpcodeTypeEnum.BattleHandshakeBa2Fe:
					ProccessMessageHandshake(message);
                    break;

                case OpcodeTypeEnum.BattleCombatPrepareBa2Fe:
                    // Battle events go through _ProcessBattleMessage rather than straight to
                    // OnMessageReceived so they are not lost while no initialized BattleManager
                    // exists.
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.CombatPrepare, message);
                    break;

                case OpcodeTypeEnum.BattleCombatNotFoundBa2Fe:
                    // CombatNotFound carries no payload, so null is queued and delivered as the
                    // message.
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.CombatNotFound, null);
                    break;

                case OpcodeTypeEnum.BattleCombatStartBa2Fe:
					_ProcessBattleMessage(ReceivedMessageTypeEnum.CombatStart, message);
                    break;

				case OpcodeTypeEnum.BattleDropCardEventBa2Fe:
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.DropCardData, message);
					break;

				case OpcodeTypeEnum.BattleCombatEndedBa2Fe:
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.CombatFinished, message);
					break;
					
				case OpcodeTypeEnum.BattleShowSmileBa2Fe:
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.ShowEnemyEmotion, message);
					break;

				case OpcodeTypeEnum.BackendGCAuthDiscrepancyBe2Fe:
					// The three auth opcodes are raised directly, without a dedicated handler
					// method.
					OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.AuthDiscrepancy, message));
					break;

				case OpcodeTypeEnum.BackendGCAuthDiscrepancyResolvedBe2Fe:
					OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.AuthDiscrepancyResolved, message));
					break;

				case OpcodeTypeEnum.BackendGCAuthResetBe2Fe:
					OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.AuthResetAuth, message));
					break;

				case OpcodeTypeEnum.BattleBothPlayersReadyForFightBa2Fe:
                    // Like CombatNotFound, this event is delivered with a null message.
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.BothPlayersReadyForFight, null);
                    break;

                case OpcodeTypeEnum.BattleOpponentDisconnectedBa2Fe:
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.OpponentDisconnected, message);
                    break;

                case OpcodeTypeEnum.BattleOpponentReconnectedBa2Fe:
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.OpponentReconnected, message);
                    break;

                case OpcodeTypeEnum.BattleCombatRestoreBa2Fe:
                    _ProcessBattleMessage(ReceivedMessageTypeEnum.CombatRestore, message);
                    break;

				case OpcodeTypeEnum.GatewayMaintenanceGw2Fe:
					ProccessMessageGatewayMaintenance();
					break;

				case OpcodeTypeEnum.GatewayVersionUpdateRequiredGw2Fe:
					ProcessMessageGatewayVersionUpgradeRequired();
					break;

				case OpcodeTypeEnum.GatewayHandshakeGw2Fe:
					ProccessMessageHandshake(message);
					break;

				case OpcodeTypeEnum.SharedPongAny2Fe:
					PingPongEventStream.Send();
					break;
			}
		}

        /// <summary>
        /// Battle events held until BattleManager is initialized, kept in arrival order together
        /// with their event type.
        /// </summary>
        private Queue<Eppy.Tuple<ReceivedMessageTypeEnum, Message>> _battleMessages 
            = new Queue<Eppy.Tuple<ReceivedMessageTypeEnum, Message>>();

        /// <summary>
        /// Delivers battle events in arrival order. If BattleManager is ready, every queued event
        /// is flushed first and then the current one is raised. If it is not ready, a new event is
        /// queued and a retry is scheduled for the end of the frame. For example, A and B arrive
        /// before the battle exists: the queue holds A then B and two retries run; the first retry
        /// that finds the battle ready raises A and B, and the second finds the queue empty and
        /// raises nothing.
        /// </summary>
        private void _ProcessBattleMessage(ReceivedMessageTypeEnum type, Message message, bool isMessageInQueue = false)
        {
            // Если бой существует - работает сразу
            if (GameCore.Instance.BattleManager != null
                && GameCore.Instance.BattleManager.IsInitialized)
            {
                // очищаем всю очередь
                while (_battleMessages.Count != 0)
                {
                    var tupleMessage = _battleMessages.Dequeue();
                    OnMessageReceived(new MessageReceivedEventArgs(tupleMessage.Item1, tupleMessage.Item2));
                }
                // A retry call (isMessageInQueue true) already had its message raised by the flush
                // above, so raising it again here would deliver it twice.
                if (!isMessageInQueue)
                {
                    OnMessageReceived(new MessageReceivedEventArgs(type, message));
                }
                  
            }
            else // если нет - пробует позже
            {
                // кидаем сообщение в очередь
                if (!isMessageInQueue)
                {
                    _battleMessages.Enqueue(new Eppy.Tuple<ReceivedMessageTypeEnum, Message>(type, message));
                }
                // Each pending call starts its own coroutine on GameCore, and the retries keep
                // rescheduling themselves every frame until the battle is ready.
                GameCore.Instance.StartCoroutine(_ProcessBattleMessageLater(type, message));
            }    
        }

        /// <summary>
        /// Waits for the end of the current frame, then calls _ProcessBattleMessage again in retry
        /// mode.
        /// </summary>
        private IEnumerator _ProcessBattleMessageLater(ReceivedMessageTypeEnum type, Message message)
        {
            yield return new WaitForEndOfFrame();
            _ProcessBattleMessage(type, message, true);
        }

	    /// <summary>
	    /// Frames caller-supplied bytes: a header carrying the opcode and the body length is copied
	    /// in front of the body, giving header length plus data length bytes in total. The length
	    /// is cast to ushort, so a body must stay within 65535 bytes for the header to match it.
	    /// </summary>
	    public void SendRawMessage(OpcodeTypeEnum opCode, byte[] data, bool waitForAnswer = false)
	    {
            Debug.Log("sending raw message: " + opCode );
            var messageHeader = new Header(Header.MsgMagic, opCode, (ushort)data.Length);
            var header = messageHeader.GetBytes();
            var bytes = new byte[header.Length + data.Length];
            Array.Copy(header, bytes, header.Length);
            Array.Copy(data, 0, bytes, header.Length, data.Length);
            _networkManager.AddMessageToSendingQueue(new SendingData(bytes, waitForAnswer));
	    }

		/// <summary>
		/// Routes a request type to its packer; data is used only by the packers that read fields
		/// from it, and an unlisted type sends nothing apart from the log line.
		/// </summary>
		public void SendMessage(MessageTypeEnum message, SendingMessageData data = null) {
			Debug.Log("sending message: " + message);

			switch (message) {
				case MessageTypeEnum.CombatStart:
					SendMessageCombatStart();
					break;
                case MessageTypeEnum.TestCombatStart:
                    SendMessageTestCombatStart();
                    break;
                case MessageTypeEnum.CombatReady:
					SendMessageCombatReady();
					break;
				case MessageTypeEnum.CombatCancel:
					SendMessageCombatCancel();
					break;
				case MessageTypeEnum.DropCard :
					SendMessageSpawnUnit(data);
					break;
                case MessageTypeEnum.DeckUpdated:
                    SendMessageDeckUpdated();
                    break;
                case MessageTypeEnum.ActiveDeckChanged:
                    SendMessageActiveDeckChanged();
                    break;
                case MessageTypeEnum.UpdateUserName:
                    SendMessageUpdateUserName();
                    break;
				case MessageTypeEnum.EndCombat:
					SendMessageEndCombat(data);
					break;
				case MessageTypeEnum.ShowSmile :
					SendMessageShowSmile(data);
					break;
                case MessageTypeEnum.UpgradeCard:
                    SendMessageUpgradeCard(data);
                    break;
				case MessageTypeEnum.LaunchExpedition:
					SendMessageLaunchExpedition(data);
					break;
				case MessageTypeEnum.PickExpeditionReward:
					SendMessagePickExpeditionReward(data);
					break;
				case MessageTypeEnum.GetCurrentLeaderBoard:
					SendMessageGetCurrentLeaderBoard(data);
					break;
				case MessageTypeEnum.ExchangeCards:
					SendMessageExchangeCards(data);
					break;
				case MessageTypeEnum.GetUserProfile:
					SendMessageGetUserProfile(data);
					break;
				case MessageTypeEnum.PurchaseStart:
					SendMessagePurchaseStart(data);
					break;
				case MessageTypeEnum.PurchaseDone:
					SendMessagePurchaseDone(data);
					break;
				case MessageTypeEnum.FetchInternalProduct:
					SendMessageFetchInternalProduct(data);
					break;
				case MessageTypeEnum.FinalizePreparedAction:
					SendMessageFinalizePreparedAction(data);
					break;
				case MessageTypeEnum.UpdatePushNotificationToken:
					SendMessageUpdatePushNotificationToken(data);
					break;
				case MessageTypeEnum.PickLoyaltyItem:
					SendMessagePickLoyaltyItem();
					break;
				case MessageTypeEnum.AddPickLoyaltyItem:
					SendMessageAddPickLoyaltyItem();
					break;
				case MessageTypeEnum.GetAvailableLoyaltyItems:
					SendMessageGetAvailableLoyaltyItems();
					break;
				case MessageTypeEnum.NegativeReview:
					SendMessageNegativeReview(data);
					break;
				case MessageTypeEnum.SharedPingFe2Any:
					SendMessagePing();
					break;
			}
		}

		/// <summary>
		/// Passes through to the current NetworkManager, so Init must have run and no reset may
		/// have happened since.
		/// </summary>
		public void Listen() {
			_networkManager.Listen();
		}

		/// <summary>
		/// Switches to the backend connection; the class summary expects this only after the
		/// gateway connection is established.
		/// </summary>
		public void SwitchToBackendServer() {
			_networkManager.ActivateBackendConnetion();
		}

		/// <summary>
		/// Clears IsInitialized and drops the manager after resetting it. From then on IsConnected
		/// is false, and every packer except SendMessageTestCombatStart dereferences the null
		/// manager until Init runs again.
		/// </summary>
		public void ResetNetworkManager() {
			IsInitialized = false;
			if (_networkManager != null) {
				_networkManager.Reset();
				_networkManager = null;
			}
		}

		/// <summary>
		/// Because Init calls SetupGatewayEndpoint, the reconnect targets whichever socket the
		/// gateway index points to; see OnInitCompleted for when that stays the same.
		/// </summary>
		public void RestoreConnection() {
			ResetNetworkManager();
			Init();
		}

		/// <summary>
		/// Used for the gateway, backend and battle handshake opcodes; the NetworkManager alone
		/// decides what each handshake does.
		/// </summary>
		private void ProccessMessageHandshake(Message message) {
			Debug.Log("Processing handshake message.");

			_networkManager.Handshake(message);
		}

		/// <summary>
		/// A maintenance notice is handled as a disconnect carrying the server-unavailable message,
		/// not as a MessageReceived event.
		/// </summary>
		private void ProccessMessageGatewayMaintenance() {
			var core = GameCore.Instance;
			core.OnDisconnect (MessageConsts.ServerIsNotAvaliable);
		}

		/// <summary>
		/// Handled by GameCore directly, with no MessageReceived event raised.
		/// </summary>
		private void ProcessMessageGatewayVersionUpgradeRequired()
		{
			var core = GameCore.Instance;
			core.OnVersionUpgradeRequired();
		}

		/// <summary>
		/// The Proccess* and Process* handlers below each map one backend opcode to its
		/// ReceivedMessageTypeEnum and raise it with the raw message as payload; the mapping is the
		/// only logic they hold.
		/// </summary>
		private void ProccessMessageBackendUserData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.BackendUserData, message));
		}


		private void ProcessMessageBackendUserNotActive(Message message)
		{
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.BackendUserNotActive, message));
		}
		
		private void ProccessMessageBackendIslandData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.IslandsData, message));
		}

		private void ProccessMessageBackendCardData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CardData, message));
		}

        private void ProccessMessageBackendUserCardData(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UserCardData, message));
        }

        private void ProccessMessageBackendDeckData(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UserDeckData, message));
        }

        private void ProccessMessageBackendCharacterData(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CharactersData, message));
        }

        private void ProccessMessageBackendCombatSearching(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CombatSearching, message));
        }

        private void ProccessMessageBackendCombatFound(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CombatFound, message));
        }

        private void ProccessMessageBackendUpdateDeckRequest(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.DeckUpdated, message));
        }

		private void ProccessMessageBackendCardUpgradeData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CardUpgradeData, message));
		}

		private void ProccessMessageBackendCardUpgraded(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UpgradeCard, message));
		}

		private void ProccessMessageBackendActiveExpeditionsData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ActiveExpeditionsData, message));
		}

		private void ProccessMessageBackendExpeditionLaunched(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ExpeditionLaunched, message));
		}
		private void ProccessMessageBackendExpeditionLaunchFailed(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ExpeditionLaunchFailed, message));
		}
		private void ProccessMessageBackendExpeditionsData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ExpeditionLineData, message));
		}

		private void ProccessMessageBackendPickExpeditionReward(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ExpeditionRewardPicked, message));
		}

        private void ProccessMessageBackendCardRarityInDeckLimit(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CardRarityLimitData, message));
        }

        private void ProccessMessageBackendSetActiveDeck(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ActiveDeckChanged, message));
        }

        private void ProccessMessageBackendUpdateUserName(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UpdateUserName, message));
        }

		private void ProccessMessageBackendCurrentLeaderBoard(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.CurrentLeaderBoard, message));
		}

		private void ProccessMessageBackendUserIslandsData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UserIslandsData, message));
		}

		private void ProccessMessageBackendUserProfile(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UserProfile, message));
		}

		private void ProccessMessageBackendAvailableInternalProductData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.AvailableInternalProductData, message));
		}

		private void ProccessMessageBackendPurchasableProductsData(Message message) {
			// The purchasable-products opcode is raised as AvailableExternalProductData, which has
			// a different name from the opcode.
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.AvailableExternalProductData, message));
		}

		private void ProccessMessageBackendPurchaseStart(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.PurchaseStart, message));
		}

		private void ProccessMessageBackendPurchaseDone(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.PurchaseDone, message));
		}

		private void ProccessMessageBackendInternalProductFetchedBe(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.InternalProductFetched, message));
		}

		private void ProccessMessageBackendProductsPresentationData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ProductsPresentationData, message));
		}

		private void ProccessMessageBackendPreparedActionData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.PreparedActionData, message));
		}

		private void ProccessMessageBackendFinalizePreparedAction(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.FinalizePreparedAction, message));
		}

		private void ProccessMessageBackendUpdatePushNotificationToken(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.UpdatePushNotificationToken, message));
		}

		private void ProccessMessageBackendAvailableLoyaltyTriesData(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.AvailableLoyaltyTriesData, message));
		}

		private void ProccessMessageBackendPickLoyaltyItemFailed(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.PickLoyaltyItemFailed, message));
		}

		private void ProccessMessageBackendPickLoyaltyItemSucceeded(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.PickLoyaltyItemSucceeded, message));
		}

		private void ProccessMessageBackendLoyaltyTryCost(Message message) {
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.LoyaltyTryCost, message));
		}

		private void ProccessMessageBackendFactoryLaunchesPerPeriod(Message message) {
			// The factory launches opcode is raised as ExpeditionLaunchesPerPeriod.
			OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ExpeditionLaunchesPerPeriod, message));
		}

        /// <summary>
        /// Handles BackendFinishFactoryProcessBe2Fe, raising the expedition-finished-with-premium
        /// event.
        /// </summary>
        private void ProcessExpeditionFinishedWithPremium(Message message) {
            OnMessageReceived(new MessageReceivedEventArgs(ReceivedMessageTypeEnum.ExpeditionFinisedWithPremium, message));
        }

        /// <summary>
        /// Halts the network manager before GameCore handles the disconnect, so nothing more is
        /// processed on this connection; the message body is not read.
        /// </summary>
        private void ProcessMessageBackendDisconnect(Message message) {

            _networkManager.Halt();
            GameCore.Instance.OnDisconnect(MessageConsts.LoginFromOtherDevice);
        }

        /// <summary>
        /// Body layout: a 4-byte type, a 2-byte character count, then one byte per character of id
        /// taken from the low 8 bits of each char. For id "ab" the body is 4 + 2 + 2 = 8 bytes. The
        /// header is inserted at the front only after the body length is known.
        /// </summary>
        public void SendAuthData(MessageAuthData message)
        {
            List<byte> byteStream = new List<byte>();
            // BitConverter writes in the platform's byte order, which is little-endian on common
            // targets; every packer in this class relies on the same convention.
            byteStream.AddRange(BitConverter.GetBytes((uint)message.type));
            byteStream.AddRange(BitConverter.GetBytes((ushort)message.id.Length));
            byteStream.AddRange(message.id.Select(c => (byte)c));

            int bytesLength = byteStream.Count;

            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendGCAuthDataFe2Be, (ushort)bytesLength);
            byteStream.InsertRange(0, msgHeader.GetBytes());

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

        /// <summary>
        /// The id is cast to ushort, so only its low 16 bits are sent, in a 2-byte body.
        /// </summary>
        public void SendFinishExpedition(int internalId) {
            List<byte> byteStream = new List<byte>();
            byteStream.AddRange(BitConverter.GetBytes((ushort)internalId));

            int bytesLength = byteStream.Count;

            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendFinishFactoryProcessFe2Be, (ushort)bytesLength);
            byteStream.InsertRange(0, msgHeader.GetBytes());

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

        /// <summary>
        /// The body is the single useNewUid byte.
        /// </summary>
        public void SendAuthDiscrepancyResolve(MessageAuthResolve message) {
            List<byte> byteStream = new List<byte>();
            byteStream.Add(message.useNewUid);

            int bytesLength = byteStream.Count;

            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendGCAuthDiscrepancyResolveFe2Be, (ushort)bytesLength);
            byteStream.InsertRange(0, msgHeader.GetBytes());

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

		/// <summary>
		/// Header-only request with a zero-length body, queued with waitForAnswer set to true.
		/// </summary>
		private void SendMessageCombatStart() {
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BattleCombatStartFe2Ba, 0);
			_networkManager.AddMessageToSendingQueue(new SendingData(msgHeader.GetBytes(), true));
		}

        /// <summary>
        /// Unlike the other packers, this one silently sends nothing when no NetworkManager exists.
        /// </summary>
        private void SendMessageTestCombatStart() {
            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.TestBattleCombatStartFe2Ba, 0);
            if (_networkManager != null)
                _networkManager.AddMessageToSendingQueue(new SendingData(msgHeader.GetBytes(), true));
        }

		/// <summary>
		/// Zero-length body, queued with waitForAnswer set to true.
		/// </summary>
		private void SendMessageCombatReady() {
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BattleCombatLoadedFe2Ba, 0);
			_networkManager.AddMessageToSendingQueue(new SendingData(msgHeader.GetBytes(), true));
		}

		/// <summary>
		/// Zero-length body, queued with waitForAnswer set to true.
		/// </summary>
		private void SendMessageCombatCancel() {
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BattleCombatCancelFe2Ba, 0);
			_networkManager.AddMessageToSendingQueue(new SendingData(msgHeader.GetBytes(), true));
		}

		/// <summary>
		/// The fixed size of 9 counts the three trailing single bytes plus six bytes for CardId and
		/// Tick together, so the constant must change if either field's type changes. Unlike most
		/// packers here, the header is written before the body.
		/// </summary>
		private void SendMessageSpawnUnit(SendingMessageData data) {
			var bodySize = 9;
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BattleDropCardEventFe2Ba, (ushort)bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes(data.CardId));
			byteStream.AddRange(BitConverter.GetBytes(data.Tick));
			byteStream.Add(data.PosX);
			byteStream.Add(data.PosY);
			byteStream.Add(data.PreviewId);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

        /// <summary>
        /// The declared size is 1 + 4 + 4 * 30 = 125 bytes, which assumes the deck returns exactly
        /// 30 ids; the loop writes as many ids as GetCardsId returns, so a different count would
        /// make the body disagree with the header.
        /// </summary>
        private void SendMessageDeckUpdated()
        {
            var cardsLength = 30;
            var bodySize = 1  //chosen deck 
                + 4 //chosen island
                + 4 * cardsLength; //cards ids

            List<byte> byteStream = new List<byte>();
            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendUpdateDeckFe2Be, (ushort)bodySize);
            byteStream.AddRange(msgHeader.GetBytes());

            byteStream.Add(GameCore.Instance.CardManager.CurrentDeck.Id);
            byteStream.AddRange(BitConverter.GetBytes((uint)GameCore.Instance.CardManager.CurrentDeck.Islandid));

            var cards = GameCore.Instance.CardManager.CurrentDeck.GetCardsId(true);
            for (int i = 0; i < cards.Count; ++i)
            {
                byteStream.AddRange(BitConverter.GetBytes((uint)cards[i]));
            }

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

        /// <summary>
        /// One-byte body holding the current deck id read from CardManager.
        /// </summary>
        private void SendMessageActiveDeckChanged() {
            var bodySize = 1;  //chosen deck 
               
            List<byte> byteStream = new List<byte>();
            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendSetActiveDeckFe2Be, (ushort)bodySize);
            byteStream.AddRange(msgHeader.GetBytes());

            byteStream.Add(GameCore.Instance.CardManager.CurrentDeck.Id);

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

        /// <summary>
        /// Sends the stored user name as a 2-byte byte count followed by its UTF-8 bytes. For "Max"
        /// that is 2 + 3 = 5 body bytes; a name with multibyte characters counts bytes, not
        /// characters.
        /// </summary>
        private void SendMessageUpdateUserName() {
            var lengthSizePart = (ushort)2;
            var stringBytes = global::System.Text.Encoding.UTF8.GetBytes(GameCore.Instance.UserStorage.UserName);
            var stringLength = (ushort)stringBytes.Length;
            List<byte> byteStream = new List<byte>();
            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendUpdateUserNameFe2Be, (ushort)(lengthSizePart + stringLength));
            byteStream.AddRange(msgHeader.GetBytes());

            byteStream.AddRange(BitConverter.GetBytes(stringLength));
            byteStream.AddRange(stringBytes);

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

		/// <summary>
		/// Two one-byte fields: a 1 or 0 win flag, then the winner's tower HP as a byte.
		/// </summary>
		private void SendMessageEndCombat(SendingMessageData data) {
			var bodySize = (ushort)(1 + 1);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BattleCombatEndedFe2Ba, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.Add(data.IsWinner ? (byte)1 : (byte)0);
			byteStream.Add(data.WinnerTowerHp);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// The size of 1 + 2 counts SmileId as one byte and Tick as two.
		/// </summary>
		private void SendMessageShowSmile(SendingMessageData data) {
			var bodySize = (ushort)(1 + 2);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BattleShowSmileFe2Ba, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.Add(data.SmileId);
			byteStream.AddRange(BitConverter.GetBytes(data.Tick));
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

        /// <summary>
        /// Four-byte body holding only CardId.
        /// </summary>
        private void SendMessageUpgradeCard(SendingMessageData data) {
            var bodySize = (ushort)4;
            List<byte> byteStream = new List<byte>();
            Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendUpgradeCardFe2Be, bodySize);
            byteStream.AddRange(msgHeader.GetBytes());
            byteStream.AddRange(BitConverter.GetBytes(data.CardId));

            _networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
        }

		/// <summary>
		/// Eight bytes: LineId followed by Multiplier, four bytes each.
		/// </summary>
		private void SendMessageLaunchExpedition(SendingMessageData data) {
			var bodySize = (ushort)8;
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendLaunchExpeditionFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes(data.LineId));
			byteStream.AddRange(BitConverter.GetBytes(data.Multiplier));

			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// The size is 4 + 8 per entry, where the 4 covers InternalId and the 2-byte entry count,
		/// and each key and value pair takes 8. Three entries give 4 + 24 = 28 bytes.
		/// </summary>
		private void SendMessagePickExpeditionReward(SendingMessageData data) {
			var bodySize = (ushort)(4 + 8 * data.ExchangesDict.Count);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendPickExpeditionRewardFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes(data.InternalId));
			byteStream.AddRange(BitConverter.GetBytes((ushort)data.ExchangesDict.Count));
			// Entries are written in the dictionary's enumeration order, each key directly
			// followed by its value.
			foreach (var exchange in data.ExchangesDict) {
				byteStream.AddRange(BitConverter.GetBytes(exchange.Key));
				byteStream.AddRange(BitConverter.GetBytes(exchange.Value));
			}

			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// One-byte body carrying the IsRegional byte.
		/// </summary>
		private void SendMessageGetCurrentLeaderBoard(SendingMessageData data) {
			var bodySize = (ushort)1;
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendGetCurrentLeaderBoardFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.Add(data.IsRegional);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Four-byte body carrying Mask.
		/// </summary>
		private void SendMessageExchangeCards(SendingMessageData data)
		{
			var bodySize = (ushort)4;
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendExchangeCardsFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes(data.Mask));
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Eight-byte body carrying UserId.
		/// </summary>
		private void SendMessageGetUserProfile(SendingMessageData data) {
			var bodySize = (ushort)8;
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendGetUserProfileFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes(data.UserId));
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// productIdLength holds the UTF-8 bytes of the id itself, and its Length is the value that
		/// goes on the wire. An id of 9 ASCII characters gives a body of 2 + 9 = 11 bytes.
		/// </summary>
		private void SendMessagePurchaseStart(SendingMessageData data) {
			var productIdLength = global::System.Text.Encoding.UTF8.GetBytes(data.ExternalProductId);
			var bodySize = (ushort)(2 + productIdLength.Length);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendPurchaseStartFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes((ushort)productIdLength.Length));
			byteStream.AddRange(productIdLength);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Layout: 2-byte id length, id bytes, 4-byte RequestId, 1-byte Platform, 2-byte data
		/// length, then the purchase data. A 9-byte id with 100 bytes of data gives 2 + 9 + 4 + 1 +
		/// 2 + 100 = 118 bytes.
		/// </summary>
		private void SendMessagePurchaseDone(SendingMessageData data) {
			var productIdLength = global::System.Text.Encoding.UTF8.GetBytes(data.ExternalProductId);
			var bodySize = (ushort)(2 + productIdLength.Length + 4 + 1 + 2 + data.PurchaseData.Length);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendPurchaseDoneFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes((ushort)productIdLength.Length));
			byteStream.AddRange(productIdLength);
			byteStream.AddRange(BitConverter.GetBytes(data.RequestId));
			byteStream.Add(data.Platform);
			byteStream.AddRange(BitConverter.GetBytes((ushort)data.PurchaseData.Length));
			byteStream.AddRange(data.PurchaseData);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Eight bytes: InternalProductId and RequestId, four each.
		/// </summary>
		private void SendMessageFetchInternalProduct(SendingMessageData data) {
			var bodySize = (ushort)(4 + 4);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendFetchInternalProductFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes(data.InternalProductId));
			byteStream.AddRange(BitConverter.GetBytes(data.RequestId));
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Same entry layout as PickExpeditionReward but without an id in front, so the size is 2 +
		/// 8 per entry; two entries give 18 bytes.
		/// </summary>
		private void SendMessageFinalizePreparedAction(SendingMessageData data) {
			var bodySize = (ushort)(2 + 8 * data.ExchangesDict.Count);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendFinalizePreparedActionFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.AddRange(BitConverter.GetBytes((ushort)data.ExchangesDict.Count));
			foreach (var exchange in data.ExchangesDict) {
				byteStream.AddRange(BitConverter.GetBytes(exchange.Key));
				byteStream.AddRange(BitConverter.GetBytes(exchange.Value));
			}
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// The token is already raw bytes, sent after the platform byte and a 2-byte length, so the
		/// size is 1 + 2 + token length.
		/// </summary>
		private void SendMessageUpdatePushNotificationToken(SendingMessageData data) {
			var bodySize = (ushort)(1+ 2 + data.NotificationToken.Length);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendUpdatePushNotificationTokenFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.Add(data.Platform);
			byteStream.AddRange(BitConverter.GetBytes((ushort)data.NotificationToken.Length));
			byteStream.AddRange(data.NotificationToken);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Header only, with a zero body length; the two loyalty requests below follow the same
		/// shape.
		/// </summary>
		private void SendMessagePickLoyaltyItem() {
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendPickLoyaltyItemFe2Be, 0);
			byteStream.AddRange(msgHeader.GetBytes());
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		private void SendMessageAddPickLoyaltyItem() {
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendAddPickLoyaltyItemFe2Be, 0);
			byteStream.AddRange(msgHeader.GetBytes());
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		private void SendMessageGetAvailableLoyaltyItems() {
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendGetAvailableLoyaltyItemsFe2Be, 0);
			byteStream.AddRange(msgHeader.GetBytes());
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Rating byte, a 2-byte UTF-8 byte count, then the review text; a 10-byte review gives 1 +
		/// 2 + 10 = 13 bytes.
		/// </summary>
		private void SendMessageNegativeReview(SendingMessageData data) {
			var reviewBytes = global::System.Text.Encoding.UTF8.GetBytes(data.NegativeReview);
			var bodySize = (ushort)(1 + 2 + reviewBytes.Length);
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.BackendNegativeReviewFe2Be, bodySize);
			byteStream.AddRange(msgHeader.GetBytes());
			byteStream.Add(data.Rating);
			byteStream.AddRange(BitConverter.GetBytes((ushort)reviewBytes.Length));
			byteStream.AddRange(reviewBytes);
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// Zero-length ping; the matching pong is surfaced through PingPongEventStream in
		/// ProcessMessage.
		/// </summary>
		private void SendMessagePing() {
			List<byte> byteStream = new List<byte>();
			Header msgHeader = new Header(Header.MsgMagic, OpcodeTypeEnum.SharedPingFe2Any, 0);
			byteStream.AddRange(msgHeader.GetBytes());
			_networkManager.AddMessageToSendingQueue(new SendingData(byteStream.ToArray()));
		}

		/// <summary>
		/// With no subscribers the event is dropped and not even logged; the delegate is copied so
		/// a concurrent unsubscribe cannot null it between the check and the call.
		/// </summary>
		private void OnMessageReceived(MessageReceivedEventArgs e) {
			EventHandler<MessageReceivedEventArgs> handler = MessageReceived;
			if (handler != null) {
				Debug.Log("Processing " + e.MessageType + " message.");

				handler(this, e);
			}
		}

		/// <summary>
		/// Detaches itself first so this handler runs only once for this NetworkManager instance,
		/// then completes this class's init.
		/// </summary>
		private void OnNetworkManagerInited(object sender, EventArgs a) {
			_networkManager.InitCompleted -= OnNetworkManagerInited;

			OnInitCompleted();
		}

		/// <summary>
		/// Chooses the socket at the current index and advances the index, wrapping to the first
		/// socket once it equals the socket count. With two sockets the order is 0, 1, 0, 1 when no
		/// attempt completes. At least one socket must be configured for the index lookup to
		/// succeed.
		/// </summary>
		private void SetupGatewayEndpoint() {
			// The index can only reach Count through the increment below, so resetting on equality
			// is enough to keep it in range.
			if (_currentGatewayNumber == Core.Options.Server.Sockets.Count()) {
				_currentGatewayNumber = 0;
			}

			this.GatewayEndpoint.Host = Core.Options.Server.Sockets[_currentGatewayNumber].Item1;
			this.GatewayEndpoint.Port = Core.Options.Server.Sockets[_currentGatewayNumber].Item2;

			// Advanced after use, so the value left behind points at the socket for the next
			// attempt unless OnInitCompleted steps it back.
			_currentGatewayNumber++;
		}
	}
}
