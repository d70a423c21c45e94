/*
 * Tracks the player's expeditions on the client. The server pushes the active set, launches,
 * per-line launch counts and pick results through MessageManager; the manager keeps them in a list
 * and reports each change through Changed. A once-per-second tick recomputes each launched
 * expedition's remaining time, marks it finished at zero and counts down the period timer that
 * clears the launch counts. Picking a reward takes three steps in order: StartPickExpeditionReward
 * stores the premium cost, FinishPickExpeditionReward sends the request, and
 * OnExpeditionRewardPicked applies or reverts the result using that stored cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData;
using Assets.Scripts.UI_new.Popups.ExpeditionIsLaunched;
using Assets.Scripts.UI_new.Popups.SingleShop;
using ZergRush;
using UnityEngine;

namespace Assets.Scripts.System.Expeditions
{
	public class ExpeditionManager
	{
		/// <summary>
		/// Raised for every state change, from timer ticks to pick results; listeners tell the
		/// cases apart by ExpeditionManagerEventArgs.EventType.
		/// </summary>
		public event EventHandler<ExpeditionManagerEventArgs> Changed;

		private List<ActiveExpeditionData> _activeExpeditionDataSet = null;

		/// <summary>
		/// Returns the live list, not a copy, so callers see later changes; after Reset they keep
		/// the old list, because OnInit replaces it with a new one.
		/// </summary>
		public List<ActiveExpeditionData> GetActiveExpeditionDataSet()
		{
			return _activeExpeditionDataSet;
		}

		/// <summary>
		/// Seconds until the per-period launch counts reset. It is set from the server's
		/// launch-count message and lowered by the elapsed seconds on each tick, never below 0.
		/// </summary>
		public Cell<uint> expeditionsTimeLeft = new Cell<uint>();

		/// <summary>
		/// Mirrors the Finished flag of the activeExpeditionData field, not of the whole set;
		/// UpdateFinishedState copies it over after each step that may change it.
		/// </summary>
		public Cell<bool> hasFinishedExpedition = new Cell<bool>();

		/// <summary>
		/// Launches used in the current period, keyed by line id. It stays null until the first
		/// ExpeditionLaunchesPerPeriod message arrives, which is why readers check for null.
		/// </summary>
		private Dictionary<uint, uint> _expeditionLaunchesPerPeriod;

		private IExpeditionUiDataStorage _expeditionDataStorage;

		private const string ExpeditionDataStoragePrefabPath = "Prefabs/UI_new/MenuExpeditions/ExpeditionDataStorage";

		public ExpeditionManager()
		{
			// The list must exist before the subscriptions below, since their handlers read it.
			// appEventConnections is not null here, because field initializers run before the
			// constructor body.
			OnInit();

			appEventConnections.Add(ApplicationEvents.secondsPassed.Listen(TickExpeditionTimer));
			CreateExpeditionDataStorage();

			MessageManager.Instance.MessageReceived += OnMessageReceived;
			GameCore.Instance.LevelLoader.LevelChanged += OnSceneChanged;
		}

		/// <summary>
		/// Сбрасывает активную экспедицию
		/// </summary>
		public void Reset()
		{
			// Clears the expedition the pick and speed-up steps work on. The next
			// UpdateFinishedState then reads a default value, whose Finished flag is false.
			activeExpeditionData = default(ActiveExpeditionData);
			hasFinishedExpedition.value = false;
			OnInit();
		}

		/// <summary>
		/// Проверяет, есть ли запущенная экспедиция
		/// </summary>
		public bool HasExpeditionLaunched()
		{
			// Throws if the list is null; the constructor and Reset always create it, so it is
			// never null after construction.
			return _activeExpeditionDataSet.Any(exp => exp.Launched);
		}

		public bool IsInstantExpeditionsFullyCharged()
		{
			// Checks only the counter stored under key 1. The result is true when no counts have
			// arrived, when that key is missing, or when its count is zero.
			return _expeditionLaunchesPerPeriod == null ||
				   !_expeditionLaunchesPerPeriod.ContainsKey(1) ||
				   _expeditionLaunchesPerPeriod[1] == 0;
		}

		/// <summary>
		/// Проверяет, есть ли завершенная запущенная экспедиция
		/// </summary>
		public bool HasAvailableExpeditionReward()
		{
			// Looks only at the first stored expedition, so a finished expedition further down the
			// list does not count here.
			return _activeExpeditionDataSet.Count > 0 &&
				   _activeExpeditionDataSet[0].Finished;
		}

		/// <summary>
		/// Возвращает активную запущенную экспедицию
		/// </summary>
		public ActiveExpeditionData CurrentExpedition()
		{
			// Returns default when no expedition is launched; callers then see Launched as false.
			return _activeExpeditionDataSet.FirstOrDefault(exp => exp.Launched);
		}

		/// <summary>
		/// Matches by LineId and returns the first hit. The private overload below matches by
		/// InternalId instead, and a ushort argument selects that one.
		/// </summary>
		public ActiveExpeditionData GetActiveExpeditionData(uint lineId)
		{
			for (int i = 0; i < _activeExpeditionDataSet.Count; i++)
			{
				ActiveExpeditionData activeExpeditionData = _activeExpeditionDataSet[i];
				if (activeExpeditionData.LineId == lineId)
				{
					return _activeExpeditionDataSet[i];
				}
			}
			return default(ActiveExpeditionData);
		}

        /// <summary>
        /// Возвращают законченные экспедиции
        /// </summary>
        public List<ActiveExpeditionData> GetFinishedExpeditionDataSet()
		{
			// Selects by the Finished flag only, whether or not the expedition is still marked
			// Launched.
			var retList = new List<ActiveExpeditionData>(4);
			for(var i = 0; i < _activeExpeditionDataSet.Count; i++)
            {
				if(_activeExpeditionDataSet[i].Finished)
                {
					retList.Add(_activeExpeditionDataSet[i]);
                }
            }

            return retList;
        }

		/// <summary>
		/// возвращает запущенные экспедиции, готовые к сбору
		/// </summary>
		public List<ActiveExpeditionData> GetReadyForPickupExpeditionDataSet()
		{
			var retList = new List<ActiveExpeditionData>();
			for (var i = 0; i < _activeExpeditionDataSet.Count; i++)
			{
				var exping = _activeExpeditionDataSet[i];
				if (exping.Launched)
				{
					// Uses the FinishesIn value stored from the server, not the remaining time
					// computed from the receive timestamp, so it differs from
					// CalculateTotalTimeLeft.
					if (_activeExpeditionDataSet[i].FinishesIn == 0)
					{
						retList.Add(_activeExpeditionDataSet[i]);
					}
				}
			}

			return retList;
		}


		/// <summary>
		/// True for any stored entry on the line, whether or not its Launched flag is set.
		/// </summary>
		public bool IsProcessLaunched(uint lineId)
		{
			for (int i = 0; i < _activeExpeditionDataSet.Count; i++)
			{
				if (_activeExpeditionDataSet[i].LineId == lineId)
				{
					return true;
				}
			}
			return false;
		}

		public long CalculateTotalTimeLeft(uint lineId)
		{
			ActiveExpeditionData activeExpeditionData = GetActiveExpeditionData(lineId);
			return CalculateTotalTimeLeft(activeExpeditionData);
		}

		public long CalculateTotalTimeLeft(ActiveExpeditionData activeExpeditionData)
		{
			if (activeExpeditionData.Launched)
			{
				// Elapsed seconds since the data arrived. For example, FinishesIn 3600 received
				// 100 seconds ago gives 3500 seconds left; anything past the deadline clamps to 0.
				long currentTime = Helper.GetTimeStampInSeconds() - activeExpeditionData.ReceivedTimeStamp;
				long timeLeft = activeExpeditionData.FinishesIn - currentTime;
				return timeLeft >= 0 ? timeLeft : 0;
			}
			else
			{
				return 0;
			}
		}

		public string CalculateTotalTimeLeftString(uint lineId)
		{
			ActiveExpeditionData activeExpeditionData = GetActiveExpeditionData(lineId);
			return CalculateTotalTimeLeftString(activeExpeditionData);
		}

		public string CalculateTotalTimeLeftString(ActiveExpeditionData activeExpeditionData)
		{
			if (!activeExpeditionData.Launched)
			{
				return Helper.GetStringPresentationOfTime(0);
			}
			return Helper.GetStringPresentationOfTime(CalculateTotalTimeLeft(activeExpeditionData));
		}

		public uint CalculatePremiumCost(ActiveExpeditionData activeExpeditionData)
		{
			if (!activeExpeditionData.Launched)
			{
				return 0;
			}
			else
			{
				// The cost rounds up per 600 seconds left, scaled by PremiumCost's float value.
				// For example, 1500 seconds with a value of 2 gives 2.5 × 2 = 5, and 1000 seconds
				// with a value of 1 gives ceil(1.67) = 2.
				return (uint)Math.Ceiling(CalculateTotalTimeLeft(activeExpeditionData) / 600d * activeExpeditionData.PremiumCost.ToFloat());
			}
		}

		public IExpeditionUiData GetExpeditionUiData(uint lineId)
		{
			return _expeditionDataStorage.GetExpeditionDataById(lineId);
		}

		public Sprite GetCardRewardBackgroundByRarity(CardRarityTypeEnum rarity)
		{
			return _expeditionDataStorage.GetCardRewardBackgroundByRarity(rarity);
		}

		public Sprite GetCoinsIcon()
		{
			return _expeditionDataStorage.GetCoinsIcon();
		}
		public Sprite GetCoinsBackground()
		{
			return _expeditionDataStorage.GetCoinsBackground();
		}
		public Sprite GetPremiumIcon()
		{
			return _expeditionDataStorage.GetPremiumIcon();
		}
		public Sprite GetPremiumBackground()
		{
			return _expeditionDataStorage.GetPremiumBackground();
		}

        /// <summary>
        /// Возвращает количество экспедиций, доступных в данный момент
        /// </summary>
		public uint GetExpeditionLaunchesLeft(uint lineId, ushort league)
		{
			// A line missing for this league/line pair yields 0 launches.
			ExpeditionLineData line = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(league, lineId);
			if (line == null)
			{
				return 0;
			}

            var maxLaunches = line.MaxCountPerPeriod;

			// Per-period counting applies only to multi-expedition lines that already have a
			// counter. For example, a MaxCountPerPeriod of 3 with 1 launch used returns 2.
			if(_expeditionLaunchesPerPeriod != null && _expeditionLaunchesPerPeriod.ContainsKey(lineId) && line.MultiExpedition)
			{
				if (_expeditionLaunchesPerPeriod[lineId] > maxLaunches)
				{
					// A count above the maximum is logged and treated as no launches left, instead
					// of wrapping around in the unsigned subtraction.
					Debug.LogError("expedition launches error");
					return 0;
				}
				return  (uint)(maxLaunches - _expeditionLaunchesPerPeriod[lineId]);
			}
			// Without a counter the full maximum is available; a maximum of -1 is reported as 1.
			return (uint) ((maxLaunches != -1) ? maxLaunches : 1);
		}

		/// <summary>
		/// Ускоряет запущенную экспедицию
		/// </summary>
		public bool SpeedUpExpedition(ushort internalId)
		{
			// internalId is a ushort, so this calls the private InternalId lookup, which logs an
			// error and returns default when nothing matches.
			activeExpeditionData = GetActiveExpeditionData(internalId);

			uint cost = CalculatePremiumCost(activeExpeditionData);
			// When premium is short, the shop popup opens with the needed amount and nothing is
			// sent. When premium is enough, the deduction waits for the server's
			// ExpeditionFinisedWithPremium reply, which carries its own cost.
			if (cost > GameCore.Instance.UserStorage.Premium)
			{
				GameCore.Instance.Analytics.AddCallPlace("ExpeditionOrder");
				GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(
					new PopupSingleShopInitArgs(ProductTypeEnum.Premium, true, CalculatePremiumCost(activeExpeditionData)));
				return false;
			}

			MessageManager.Instance.SendFinishExpedition(activeExpeditionData.InternalId);
			return true;
		}

		/// <summary>
		/// Начинает забирать награду за экспедицию
		/// </summary>
		public void StartPickExpeditionReward(ushort internalId, bool fromButton)
		{
			activeExpeditionData = GetActiveExpeditionData(internalId);
			// Kept in a field because FinishPickExpeditionReward and OnExpeditionRewardPicked
			// later read this cost to choose analytics, the premium flag and the deduction. A
			// value of 0 means no premium was used.
			_costOfCurrentExpedition = (ushort) CalculatePremiumCost(activeExpeditionData);

			if (_costOfCurrentExpedition > GameCore.Instance.UserStorage.Premium)
			{
				GameCore.Instance.Analytics.AddCallPlace("MenuExpeditions");
				GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(
					new PopupSingleShopInitArgs(ProductTypeEnum.Premium, true, _costOfCurrentExpedition));
				return;
			}

			// These flags change only on the field's copy; the stored list entry is left as it was
			// until the server confirms the pick.
			activeExpeditionData.Launched = false;

			// ActiveExpeditionFinished is raised here only if the timer has not already finished
			// it, so listeners see that event once before StartPickReward.
			if (activeExpeditionData.Finished == false)
			{
				activeExpeditionData.Finished = true;
				ExpeditionManagerEventArgs finishedEventArgs = new ExpeditionManagerEventArgs();
				finishedEventArgs.EventType = ExpeditionManagerEventType.ActiveExpeditionFinished;
				finishedEventArgs.ActiveProcessData = activeExpeditionData;
				finishedEventArgs.ProcessEndedWithPremium = _costOfCurrentExpedition > 0;
				finishedEventArgs.fromButton = fromButton;
				OnChanged(finishedEventArgs);
			}

			ExpeditionManagerEventArgs eventArgs = new ExpeditionManagerEventArgs();
			eventArgs.EventType = ExpeditionManagerEventType.StartPickReward;
			eventArgs.ActiveProcessData = activeExpeditionData;
			eventArgs.ProcessEndedWithPremium = _costOfCurrentExpedition > 0;
			eventArgs.fromButton = fromButton;
			OnChanged(eventArgs);

			UpdateFinishedState();
		}

		/// <summary>
		/// Завершает забирать награду за экспедицию
		/// </summary>
		public void FinishPickExpeditionReward(ActiveExpeditionData expedition)
		{
			// The boost is logged only when StartPickExpeditionReward computed a nonzero premium
			// cost.
			if (_costOfCurrentExpedition > 0)
			{
				GameCore.Instance.Analytics.LogExpeditionBoost(expedition.LineId, expedition.FinishesIn);
			}

			GameCore.Instance.Analytics.LogTakeExpeditionReward(expedition.LineId);

			// The reply arrives as ExpeditionRewardPicked and is handled by
			// OnExpeditionRewardPicked, which applies or reverts the card exchange actions sent
			// here.
			MessageManager.Instance.SendMessage(MessageTypeEnum.PickExpeditionReward,
				new SendingMessageData(expedition.InternalId, _costOfCurrentExpedition > 0,
				GameCore.Instance.RewardCardsExchangeManager.CardsUpgradeDict));
		}

		private void OnInit()
		{
			_activeExpeditionDataSet = new List<ActiveExpeditionData>(10);
		}

		private void CreateExpeditionDataStorage()
		{
			// The prefab is loaded from Resources and kept across scene loads, so the UI data and
			// sprites that the getters above return survive level changes.
			var expeditionDataStorage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(ExpeditionDataStoragePrefabPath));
			UnityEngine.Object.DontDestroyOnLoad(expeditionDataStorage);
			this._expeditionDataStorage = expeditionDataStorage.GetComponent<ExpeditionUiDataStorage>();
		}


		private void UpdateFinishedState()
		{
			// Reads the activeExpeditionData field, so the flag follows whichever expedition the
			// last step worked on.
			hasFinishedExpedition.value = activeExpeditionData.Finished;
		}

		private void OnDestroy()
		{
			ConnectionCollection.DisconnectAll(appEventConnections);
		}

		List<IDisposable> appEventConnections = new List<IDisposable>();

		private void TickExpeditionTimer(int seconds)
		{
			// Iterates over a snapshot, because UpdateCompleteTimeOfExpedition writes entries back
			// by index, and Changed handlers may change the list during the loop.
			foreach (ActiveExpeditionData activeExpeditionData in _activeExpeditionDataSet.ToArray())
			{
				UpdateCompleteTimeOfExpedition(activeExpeditionData);
			}
			// The period event reports the value before this tick's seconds are subtracted.
			UpdateTimeBeforeNextExpeditionsPeriod();
			// The value is cast to int before subtracting so it can go negative before clamping.
			// For example, 3 seconds left minus 5 elapsed gives -2, clamped to 0.
			expeditionsTimeLeft.value = (uint)Mathf.Max(0, (int)expeditionsTimeLeft.value - seconds);
		}

		private void UpdateCompleteTimeOfExpedition(ActiveExpeditionData activeExpeditionData)
		{
			// Only launched, unfinished expeditions get time updates; finished ones are skipped,
			// so finishing cannot fire twice.
			if (activeExpeditionData.Launched && activeExpeditionData.Finished == false)
			{
				ExpeditionManagerEventArgs eventArgs = new ExpeditionManagerEventArgs();
				eventArgs.EventType = ExpeditionManagerEventType.CompleteTimeUpdated;
				eventArgs.ActiveProcessData = activeExpeditionData;
				eventArgs.TotalSecondsLeft = CalculateTotalTimeLeft(activeExpeditionData);
				eventArgs.TotalTimeLeftString = CalculateTotalTimeLeftString(activeExpeditionData);
				OnChanged(eventArgs);

				// Finishing happens once, on the first tick where the remaining time is 0. The
				// flag is set on the loop copy and written back into the set, and the copy is stored in
				// activeExpeditionData for UpdateFinishedState.
				if (eventArgs.TotalSecondsLeft == 0)
				{
					activeExpeditionData.Finished = true;
					int index = _activeExpeditionDataSet.FindIndex(x => x.InternalId == activeExpeditionData.InternalId);
					if (index != -1) _activeExpeditionDataSet[index] = activeExpeditionData;
					ExpeditionManagerEventArgs exArgs = new ExpeditionManagerEventArgs();
					exArgs.EventType = ExpeditionManagerEventType.ActiveExpeditionFinished;
					exArgs.ActiveProcessData = activeExpeditionData;
					OnChanged(exArgs);

					this.activeExpeditionData = activeExpeditionData;
					UpdateFinishedState();
				}
			}
		}

		private void UpdateTimeBeforeNextExpeditionsPeriod()
		{
			ExpeditionManagerEventArgs eventArgs = new ExpeditionManagerEventArgs();
			eventArgs.EventType = ExpeditionManagerEventType.PeriodTimeUpdated;
			eventArgs.PeriodSecondsLeft = expeditionsTimeLeft.value;
			eventArgs.PeriodTimeLeftString = Helper.GetStringPresentationOfTime(expeditionsTimeLeft.value);

			// While the timer stays at 0, every tick clears the counts and sets PeriodChanged,
			// until a new ExpeditionLaunchesPerPeriod message sets a fresh time.
			if (expeditionsTimeLeft.value == 0 && _expeditionLaunchesPerPeriod != null)
			{
				_expeditionLaunchesPerPeriod.Clear();
				eventArgs.PeriodChanged = true;
			}
			OnChanged(eventArgs);
		}

		private void OnChanged(ExpeditionManagerEventArgs args)
		{
			// The delegate is copied first, so a listener unsubscribing between the null check and
			// the call cannot cause a null invocation.
			EventHandler<ExpeditionManagerEventArgs> handler = Changed;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			switch (e.MessageType)
			{
				case ReceivedMessageTypeEnum.ActiveExpeditionsData:
					MessageBackendActiveExpeditionsData messageBackendActiveFactoryProcessesData = e.Message as MessageBackendActiveExpeditionsData;
					// A full set from the server replaces the list and is added with launched
					// false, so no oil is spent and no launch is counted.
					if (messageBackendActiveFactoryProcessesData != null) AddActiveExpeditions(messageBackendActiveFactoryProcessesData, false);
					break;
				case ReceivedMessageTypeEnum.ExpeditionLaunched:
					MessageBackendExpeditionLaunched messageBackendActiveFactoryProcessData = e.Message as MessageBackendExpeditionLaunched;
					// A confirmed new launch is passed with true, which spends oil and raises the
					// line's launch count.
					if (messageBackendActiveFactoryProcessData != null) LaunchExpedition(messageBackendActiveFactoryProcessData.ExpeditionData, true);
					break;
				case ReceivedMessageTypeEnum.ExpeditionLaunchFailed:
					MessageBackendExpeditionLaunchFailed messageBackendLaunchFailed = e.Message as MessageBackendExpeditionLaunchFailed;
                    if (messageBackendLaunchFailed != null) ExpeditionLaunchFailed(messageBackendLaunchFailed.Reason);
					break;
				case ReceivedMessageTypeEnum.ExpeditionRewardPicked:
					MessageBackendPickExpeditionReward messageBackendPickedReward = e.Message as MessageBackendPickExpeditionReward;
					if (messageBackendPickedReward != null) OnExpeditionRewardPicked(messageBackendPickedReward);
					break;
                case ReceivedMessageTypeEnum.ExpeditionLaunchesPerPeriod:
                    var messageExpeditionLaunchesPerInterval = e.Message as MessageBackendExpeditionLaunchesPerPeriod;
                    if(messageExpeditionLaunchesPerInterval != null)
                    {
                        // Copies the received counts into a new dictionary, so later increments in
                        // LaunchExpedition do not modify the message's dictionary.
                        _expeditionLaunchesPerPeriod = new Dictionary<uint, uint>(messageExpeditionLaunchesPerInterval.ExpeditionLaunchesPerPeriod);
                        expeditionsTimeLeft.value = messageExpeditionLaunchesPerInterval.TimeLeft;
                    }
                    break;
                case ReceivedMessageTypeEnum.ExpeditionFinisedWithPremium :
                     var messageBackendFactoryFinished = (MessageFinishFactoryProcessFinished)e.Message;
                    if (messageBackendFactoryFinished.result != 0)
                    {
                        Debug.LogError("premium finish expedition failed with result: " + messageBackendFactoryFinished.result);
                    }
                    else
                    {
                        if(Tutor.Tutor.isTutorActive)
                        {
                            Tutor.Tutor.instance.SendTutorCustomMessage("expedition_finished");
                        }

                        // Deducts the premium cost reported by the server, not the locally
                        // computed one.
                        GameCore.Instance.UserStorage.UpdatePremium(-messageBackendFactoryFinished.premiumCost);

                        var activeExpedition = _activeExpeditionDataSet.IndexOf(exp => exp.InternalId == messageBackendFactoryFinished.internalId);
                        if(activeExpedition != -1)
                        {
                            var newExpedition = _activeExpeditionDataSet[activeExpedition];
                            // Resetting the receive timestamp makes CalculateTotalTimeLeft count
                            // elapsed time from timestamp 0. Once that exceeds FinishesIn, the
                            // remaining time clamps to 0 and the next tick marks the expedition
                            // finished.
                            newExpedition.ReceivedTimeStamp = 0;
                            _activeExpeditionDataSet[activeExpedition] = newExpedition;
                        }
                    }

                    break; 
			}
		}

		private void OnSceneChanged(object sender, LevelLoadedEventArgs e)
		{
			switch (e.SceneName)
			{
				case "Battle":
					// Entering the scene named Battle empties the set; it is refilled when the
					// next ActiveExpeditionsData message arrives.
					_activeExpeditionDataSet.Clear();
					UpdateFinishedState();
					break;
			}
		}

		private void AddActiveExpeditions(MessageBackendActiveExpeditionsData message, bool launched)
		{
			// The set is replaced, not merged, so a repeated message cannot create duplicates.
			_activeExpeditionDataSet.Clear();
			for (int i = 0; i < message.ActiveExpeditionsData.Count; i++)
			{
				LaunchExpedition(message.ActiveExpeditionsData[i], launched);
			}
			UpdateFinishedState();
		}


		private void LaunchExpedition(ActiveExpeditionData factoryProcessData, bool reallyFuckingLaunched)
		{
			_activeExpeditionDataSet.Add(factoryProcessData);

			// The line must exist for this league and line id, because its Cost and
			// MultiExpedition are read without a null check.
			ExpeditionLineData line = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(factoryProcessData.League, factoryProcessData.LineId);
			// Oil spent is the line cost times the multiplier. For example, Cost 5 with Multiplier
			// 2 spends 10.
			if (reallyFuckingLaunched) GameCore.Instance.UserStorage.SpendOil((byte)(line.Cost * factoryProcessData.Multiplier));

			ExpeditionLineData currentLine = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(factoryProcessData.League, factoryProcessData.LineId);

			if (currentLine.MultiExpedition)
			{
				if (reallyFuckingLaunched)
				{
					// On a real launch this expects the launch counts to have arrived already,
					// since the dictionary is null until then. For example, a count of 1 with
					// Multiplier 2 becomes 3.
					if(!_expeditionLaunchesPerPeriod.ContainsKey(factoryProcessData.LineId))
					{
						_expeditionLaunchesPerPeriod.Add(factoryProcessData.LineId, 0);
					}
					_expeditionLaunchesPerPeriod[factoryProcessData.LineId] += (uint)factoryProcessData.Multiplier;
				}
			}

			ExpeditionManagerEventArgs eventArgs = new ExpeditionManagerEventArgs();
			eventArgs.EventType = ExpeditionManagerEventType.ActiveExpeditionStarted;
			eventArgs.ActiveProcessData = factoryProcessData;
			OnChanged(eventArgs);

			UpdateFinishedState();
		}

		private void ExpeditionLaunchFailed(ushort result)

		{

			// For result code 9, when any expedition is stored, a popup shows the first stored
			// expedition instead of logging the error.
			if (result == 9 && _activeExpeditionDataSet.Count > 0)
			{
				GameCore.Instance.PopupManager.CreatePopup<PopupExpeditionIsLaunched>(
					new PopupExpeditionIsLaunchedInitArgs(_activeExpeditionDataSet[0]));
				return;
			}
			Debug.LogError("Lauch failed with error: " + result);
		}

		/// <summary>
		/// Вызывается при получении сообщения о том, что награда за экспедицию была получена
		/// </summary>
		private void OnExpeditionRewardPicked(MessageBackendPickExpeditionReward message)
		{
			// On failure the card exchange is reverted and the expedition stays in the set, so the
			// pick can be tried again.
			activeExpeditionData = GetActiveExpeditionData(message.InternalId);
			if (message.Result != 0)
			{
				GameCore.Instance.RewardCardsExchangeManager.RevertExchangeActions();
				Debug.LogError("Expedition pick failed: " + message.Result);

				ExpeditionManagerEventArgs failedEventArgs = new ExpeditionManagerEventArgs();
				failedEventArgs.EventType = ExpeditionManagerEventType.RewardPickFailed;
				failedEventArgs.ActiveProcessData = activeExpeditionData;
				OnChanged(failedEventArgs);
			}
			else
			{
				// Uses the cost stored by StartPickExpeditionReward, so that method must have run
				// for this expedition before the reply arrives.
				GameCore.Instance.UserStorage.UpdatePremium(-_costOfCurrentExpedition);
                GameCore.Instance.RewardCardsExchangeManager.ApplyExchangeActions();

                activeExpeditionData.Launched = false;

				ExpeditionManagerEventArgs eventArgs = new ExpeditionManagerEventArgs();
				eventArgs.EventType = ExpeditionManagerEventType.RewardPicked;
				eventArgs.ActiveProcessData = activeExpeditionData;
				// RewardPicked is raised before the removal, so handlers can still find the
				// expedition in the set.
				OnChanged(eventArgs);

				// Removes the first entry on the same line, found by LineId rather than
				// InternalId.
				RemoveActiveExpeditionFromDataSet(activeExpeditionData.LineId);
				activeExpeditionData = default(ActiveExpeditionData);
			}

			UpdateFinishedState();

			// Runs after both success and failure.
			GameCore.Instance.CardManager.RemoveAllExtraCards();
		}

		private void RemoveActiveExpeditionFromDataSet(uint lineId)
		{
			int index = _activeExpeditionDataSet.FindIndex(x => x.LineId == lineId);
			if (index == -1) return;

			_activeExpeditionDataSet.RemoveAt(index);

			UpdateFinishedState();
		}

		private ActiveExpeditionData GetActiveExpeditionData(ushort internalId)
		{
			foreach (var factoryProcessData in _activeExpeditionDataSet)
			{
				if (factoryProcessData.InternalId == internalId)
				{
					return factoryProcessData;
				}
			}

			Debug.LogError("ExpeditionManager. ActiveExpeditionData does not contain data with internalId: " + internalId);
			return default(ActiveExpeditionData);
		}
		#region
		/// <summary>
		/// A copy of the expedition that the latest pick, speed-up or timer finish worked on;
		/// UpdateFinishedState reads it.
		/// </summary>
		ActiveExpeditionData activeExpeditionData;

		private ushort _costOfCurrentExpedition;

		/// <summary>
		/// Chooses, in the user's league, the line with the highest Cost that the user's oil
		/// covers. For example, with 7 oil and costs 3, 5 and 8 it picks the cost-5 line. On equal
		/// costs the first one is kept, and -1 means none qualifies.
		/// </summary>
		private int GetMaxAvailableLine()
		{
			int maxAvailableLine = -1;

			ushort maxAvaiableGoldCost = 0;
			byte userLeague = GameCore.Instance.UserStorage.League;
			byte userOil = GameCore.Instance.UserStorage.Oil;

			var expeditionLines = GameCore.Instance.DataStorage.GetExpeditionLines();
			for (int i = 0; i < expeditionLines.Length; i++)
			{
				ExpeditionLineData expeditionLine = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(userLeague, expeditionLines[i]);
				if (expeditionLine.Cost <= userOil && expeditionLine.Cost > maxAvaiableGoldCost)
				{
					maxAvaiableGoldCost = expeditionLine.Cost;
					maxAvailableLine = (int)expeditionLine.LineId;
				}
			}

			return maxAvailableLine;
		}
		#endregion
	}

	/// <summary>
	/// One argument type for every manager event. Which fields are filled depends on EventType:
	/// time updates fill the total-time fields, period updates fill the period fields, and pick
	/// events fill ActiveProcessData and the premium flag.
	/// </summary>
	public class ExpeditionManagerEventArgs : EventArgs
    {
		public ExpeditionManagerEventType EventType;

		/// <summary>
		/// Set only by StartPickExpeditionReward, which passes its caller's flag on to both events
		/// it raises.
		/// </summary>
		public bool fromButton;

        /// <summary>
        /// Закончен ли сбор экспедиции с использованием премиумной валюты
        /// </summary>
        public bool ProcessEndedWithPremium;

		/// <summary>
		/// Общее оставшееся время в секундах
		/// </summary>
		public long TotalSecondsLeft;

		/// <summary>
		/// Общее оставшееся время в строковом представлении
		/// </summary>
		public string TotalTimeLeftString;


		/// <summary>
		/// Оставшееся время до возобновления экспедиционных линий в секундах
		/// </summary>
		public long PeriodSecondsLeft;

		/// <summary>
		/// Оставшееся время до возобновления экспедиционных линий в строковом представлении
		/// </summary>
		public string PeriodTimeLeftString;

		/// <summary>
		/// True on a period update where the timer was at 0 and the stored launch counts were
		/// cleared.
		/// </summary>
		public bool PeriodChanged;

        /// <summary>
        /// Активные данные экспедиции
        /// </summary>
        public ActiveExpeditionData ActiveProcessData;

		/// <summary>
		/// Награда, полученная с экспедиции
		/// </summary>
		public ExpeditionReward Reward;

        /// <summary>
        /// Индекс награды в очереди
        /// </summary>
		public ushort QueueIndex;

        /// <summary>
        /// Задержка перед показом карточки
        /// </summary>
		public ulong CardShowTime;

	}
}
