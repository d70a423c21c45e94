/*
 * Decides which local notifications to leave for the player when the app quits, and sends the push
 * token to the backend. The constructor builds the platform controller, clears what it has
 * pending, and hooks network replies and the quit event. On quit, ScheduleAllNotifications reads
 * game state into a list of Notification entries, spaces their delays and moves them into daytime
 * windows, and ApplyNotification turns each one into localized NotificationData. Token events from
 * the controller go out as UpdatePushNotificationToken messages, and a failing reply clears the
 * stored registration flag. A launch that carries a screen id opens that screen once the menu is
 * up.
 */
using Assets.Scripts.System.PushNotifications.Data;
using Assets.Scripts.System.PushNotifications.PlatformImplementations;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.MenuMain;

namespace Assets.Scripts.System.PushNotifications
{
	public class PushNotificationsManager
	{
		public static string ScreenPushKey = "Screen";
		public static string ScreenIdExpedition = "Exp";
		public static string ScreenIdShop = "Shop";
		public static string ScreenIdTasks = "Tasks";

		struct GoodDayInterval
		{
			public float from;
			public float to;
			public int dayShift;
		}

		/// <summary>
		/// Windows in hours of local time in which a notification may fire. Time of day stays below
		/// 24, so the 32–35 entry is where NextIntervalShift sends anything later than 23:00, which
		/// lands at 08:00 the next day.
		/// </summary>
		GoodDayInterval[] goodNotificationTime =
		{
			new GoodDayInterval{from = -6, to = -1, dayShift = -1}, // day pre-end
			new GoodDayInterval{from = 8, to = 11}, // 0800-1100
			new GoodDayInterval{from = 13, to = 15}, // 13:00-15:00
			new GoodDayInterval{from = 18, to = 23}, // 18:00-23:00
			new GoodDayInterval{from = 32, to = 35}, // 08:00-11:00 day after end
		};

		/// <summary>
		/// Seconds in one hour and in seven days. Every delay in this class is seconds from now.
		/// </summary>
		private static int hour = 3600;
		private static int week = 604800;

		IPushNotificationsController _pushNotificationsController;

		class Notification
		{
			public NotificationType type;
			public int fireFromNow;

			/// <summary>
			/// Only ExpeditionFinished sets HasAction on the scheduled data.
			/// </summary>
			public bool hasAction
			{
				get
				{
					return type == NotificationType.ExpeditionFinished;
				}
			}

			/// <summary>
			/// Screen id placed in the notification's UserInfo. Types without a screen return null
			/// and get no UserInfo at all.
			/// </summary>
			public string screenId
			{
				get
				{
					if (type == NotificationType.ExpeditionFinished || type == NotificationType.ExpeditionRewardIsNotTaken || 
						type == NotificationType.InstantExpLeft || type == NotificationType.InstantExpFull || 
						type == NotificationType.NoExpeditionsLaunched)
						return ScreenIdExpedition;
					if (type == NotificationType.DailyTaskRewardIsNotTaken || type == NotificationType.DailyTaskRemainingInProgress ||
					    type == NotificationType.DailyTaskReplaced)
						return ScreenIdTasks;
					return null;
				}
			}
		}

		enum NotificationType
		{
			LoyaltyUpdated,
			NoExpeditionsLaunched,
			ReturnToGamePlease,
			InstantExpLeft,
			InstantExpFull,
			ExpeditionRewardIsNotTaken,
			ExpeditionFinished,
			DailyTaskRewardIsNotTaken,
			DailyTaskReplaced,
			DailyTaskRemainingInProgress,
		};

		/// <summary>
		/// The controller must exist before ClearNotifications is called, so it is created first.
		/// Scheduling itself happens only when the application quits.
		/// </summary>
		public PushNotificationsManager()
		{
			CreatePushNotificationController();
			_pushNotificationsController.ClearNotifications();
			Network.MessageManager.Instance.MessageReceived += OnMessageReceived;
			Assets.Scripts.Shared.EventRaiser.ApplicationEvents.applicationQuit.Listen(ScheduleAllNotifications);
		}

		/// <summary>
		/// Records that the player has been asked, so CheckRegistration does not register again
		/// unless a failed token update resets the flag.
		/// </summary>
		public void RegisterForNotifications()
		{
			_pushNotificationsController.RegisterForNotifications();
			GameCore.Instance.UserStorage.SetUserKnowsAboutPushNotifications(true);
		}

		public void UnregisterForNotifications()
		{
			_pushNotificationsController.UnregisterForNotifications();
		}

		public void ScheduleLocalNotification(NotificationData data)
		{
			_pushNotificationsController.ScheduleLocalNotification(data);
		}

		public void PresentLocalNotificationNow(NotificationData data)
		{
			_pushNotificationsController.PresentLocalNotificationNow(data);
		}

		/// <summary>
		/// Skipped while the tutorial runs. Otherwise it registers only when the stored flag is
		/// false, which OnMessageReceived sets after a failed token update.
		/// </summary>
		public void CheckRegistration()
		{
			if (Tutor.Tutor.isTutorActive)
				return;
			
			if (!GameCore.Instance.UserStorage.DoesUserKnowAboutPushNotifications) {
				RegisterForNotifications ();
			}
		}

		void CreatePushNotificationController()
		{
			_pushNotificationsController = new AndroidPushNotificationsController();
			_pushNotificationsController.Changed += OnPushNotificationsControllerChanged;
		}

		/// <summary>
		/// When the controller reports a token, it is sent to the backend with the platform index.
		/// The reply is handled in OnMessageReceived.
		/// </summary>
		void OnPushNotificationsControllerChanged(object sender, PushNotificationsControllerEventArgs e)
		{
			switch (e.EventType)
			{
				case PushNotificationsControllerEventTypeEnum.TokenReceived:
					Network.MessageManager.Instance.SendMessage(Shared.MessageTypeEnum.UpdatePushNotificationToken, new Network.Data.SendingMessageData(GameCore.Instance.PlatformIndex, _pushNotificationsController.Token));
					break;
			}
		}

		void OnMessageReceived(object sender, Network.MessageReceivedEventArgs e)
		{
			switch (e.MessageType)
			{
				case Assets.Scripts.Network.ReceivedMessageTypeEnum.UpdatePushNotificationToken:
					var m = e.Message as Network.Messages.MessageBackendUpdatePushNotificationToken;
					// A nonzero Result marks the token update as failed. Clearing the flag makes
					// the next CheckRegistration register again.
					if (m.Result != 0)
					{
						GameCore.Instance.UserStorage.SetUserKnowsAboutPushNotifications(false);
						UnityEngine.Debug.LogError("push notification error received: " + m.Result);
					}
					break;
			}
		}

		bool HasExpeditionLaunched()
		{
			return GameCore.Instance.ExpeditionManager.HasExpeditionLaunched ();
		}

		/// <summary>
		/// Received time plus duration. ScheduleAllNotifications subtracts the current timestamp
		/// from it to get a delay in seconds.
		/// </summary>
		long CurrentExpeditionFinishTime()
		{
			var e = GameCore.Instance.ExpeditionManager.CurrentExpedition ();
			return e.ReceivedTimeStamp + e.FinishesIn;
		}

		bool HasExpeditionToCollect()
		{
			return GameCore.Instance.ExpeditionManager.HasAvailableExpeditionReward();
		}

		bool HasFullInstantExpeditions()
		{
			return GameCore.Instance.ExpeditionManager.IsInstantExpeditionsFullyCharged();
		}

		bool HasInstantExpeditionsLeft()
		{
			return GameCore.Instance.ExpeditionManager.GetExpeditionLaunchesLeft (1, GameCore.Instance.UserStorage.League) > 0;
		}

		int TimeToNextLoyalty()
		{
			return GameCore.Instance.LoyaltyManager.GetNextLoyalityScreenTime ();
		}

		/// <summary>
		/// Seconds until daily tasks refresh, truncated to int. This is the delay used for
		/// DailyTaskReplaced.
		/// </summary>
		int TimeToUpdateDailyTasks()
		{
			return (int)GameCore.Instance.playerController.secondsLeftTillUpdate.value;
		}

		bool HasDailyTasksInState(GeneratedModel.DailyTaskState state)
		{
			return GameCore.Instance.playerController.player.dailyTasks.Any(t => t.state.value == state);
		}

		/// <summary>
		/// Returns the hours until the start of the first window that begins after dayHours. For
		/// example, 11.5 gives 1.5 (13:00), and 23.5 gives 8.5 (08:00 next day, via the 32 entry).
		/// Windows must stay in ascending order of from for this to pick the nearest one.
		/// </summary>
		float NextIntervalShift(float dayHours)
		{
			foreach (var interval in goodNotificationTime)
			{
				var gap = interval.from - dayHours;
				if (gap > 0)
					return gap;
			}
			UnityEngine.Debug.LogError("day shift calc error");
			return 0;
		}

		void ScheduleAllNotifications()
		{
			// Clears pending notifications before the new set is built.
			_pushNotificationsController.ClearNotifications ();

			var currNotifications = new List<Notification>(6);
			Action<Notification> addNotification = n => { currNotifications.Add (n); };

			var timestamp = Assets.Scripts.Shared.Helper.GetTimeStampInSeconds();

			// Loyalty is added unconditionally. Entries left with fireFromNow 0 get a default
			// delay further down.
			addNotification (new Notification { type = NotificationType.LoyaltyUpdated, fireFromNow = TimeToNextLoyalty () });

			if (HasDailyTasksInState (GeneratedModel.DailyTaskState.Ready))
			{
				addNotification (new Notification { type = NotificationType.DailyTaskRewardIsNotTaken });
			}

			if (HasExpeditionLaunched() == false && HasFullInstantExpeditions ()) {
				addNotification (new Notification { type = NotificationType.InstantExpFull });
			}
			if (HasExpeditionLaunched() == false && HasInstantExpeditionsLeft ()) {
				addNotification (new Notification { type = NotificationType.InstantExpLeft});
			}
			// If the expedition has already finished, the delay is zero or negative. Zero gets the
			// default delay, and a negative value sorts first and is raised to one hour by the
			// spacing pass.
			if (HasExpeditionLaunched()) {
				addNotification (new Notification { type = NotificationType.ExpeditionFinished, fireFromNow = (int)(CurrentExpeditionFinishTime() - timestamp) });
			} else {
				addNotification (new Notification { type = NotificationType.NoExpeditionsLaunched});
			}
			if (HasExpeditionToCollect ()) {
				addNotification (new Notification { type = NotificationType.ExpeditionRewardIsNotTaken });
			}

			if (HasDailyTasksInState (GeneratedModel.DailyTaskState.Completed))
			{
				addNotification (new Notification { type = NotificationType.DailyTaskReplaced, fireFromNow = TimeToUpdateDailyTasks() });
			}
			if (HasDailyTasksInState (GeneratedModel.DailyTaskState.InProgress))
			{
				addNotification (new Notification { type = NotificationType.DailyTaskRemainingInProgress });
			}

			// Fires a week out, so it normally sorts last.
			addNotification (new Notification { type = NotificationType.ReturnToGamePlease, fireFromNow = week });

			// context-free time update
			int n = 0;
			// Entries without a delay get one hour plus their list index in seconds. For example,
			// index 0 gets 3600 and index 1 gets 3601, which keeps their insertion order after the
			// sort.
			foreach (var notification in currNotifications) {
				if (notification.fireFromNow == 0) {
					notification.fireFromNow = hour + n;
				}
				++n;
			}
			// Sorted ascending by delay so the spacing pass can compare each entry with the one
			// before it.
			currNotifications.Sort ((n1, n2) => n1.fireFromNow - n2.fireFromNow);
			int lastFired = 0;
			foreach (var notification in currNotifications) {
				// Keeps each entry at least an hour after the previous one, and the first at least
				// an hour after now. For example, sorted delays 3600, 3601 and 3603 become 3600,
				// 7200 and 10800 before any window shift.
				if (notification.fireFromNow - lastFired < hour) {
					notification.fireFromNow = lastFired + hour;
				}

				// Local clock time at the fire moment as fractional hours, so 14:30 gives 14.5.
				var timeOfTheDay = (DateTime.Now + TimeSpan.FromSeconds(notification.fireFromNow)).TimeOfDay;
				var fireAt = (float)(timeOfTheDay.TotalMinutes / 60);

				var isGoodTime = false;
				foreach (var interval in goodNotificationTime) {
					if (fireAt >= interval.from && fireAt < interval.to) {
						isGoodTime = true;
						break;
					}
				}
				// Outside every window, the delay grows to the start of the next window. The shift
				// is truncated to whole seconds.
				if (!isGoodTime) {
					float shift = 0;
					shift = NextIntervalShift(fireAt);
					notification.fireFromNow += (int)(shift * hour);
				}
				// The shifted delay becomes the baseline, so an entry pushed past the next one
				// still keeps that next one an hour behind it.
				lastFired = notification.fireFromNow;

				ApplyNotification (notification);
			}
		}

		void ApplyNotification(Notification notification)
		{
			UnityEngine.Debug.Log ("notification "+notification.type+" schedulled in " + notification.fireFromNow/3600f + 
				" hours. That will be "+(DateTime.Now + TimeSpan.FromSeconds(notification.fireFromNow)));

			var lm = GameCore.Instance.LanguageManager;

			Action<Notification> addNotification = n => { 
				// Localization keys are built from the enum name, for example
				// Push_Notification_Body_LoyaltyUpdated. UserInfo pairs ScreenPushKey with the
				// screen id that ReactToPushLaunchArguments reads back.
				var data = new NotificationData () {
					HasAction = n.hasAction,
					AlertBody = lm.GetTextValue ("Push_Notification_Body_" + n.type),
					AlertAction = lm.GetTextValue ("Push_Notification_Action_" + n.type),
					IconBadgeNumber = 1,
					FireDate = DateTime.Now.AddSeconds (n.fireFromNow),
					UserInfo = n.screenId != null ? new Dictionary<string, string> {{ ScreenPushKey, n.screenId }} : null,
				};
				_pushNotificationsController.ScheduleLocalNotification (data);
			};

			addNotification (notification);
		}

		public void ProcessStartDict(Dictionary<string,string> dict)
		{
			UnityEngine.Debug.Log (dict.ToString () );
		}

		/// <summary>
		/// Does nothing unless the arguments hold ScreenPushKey. Navigation runs in a coroutine on
		/// GameCore, because the menu may not be ready yet.
		/// </summary>
		public static void ReactToPushLaunchArguments(Dictionary<string, string> args)
		{
			if (args.ContainsKey(ScreenPushKey)) {
				var screenToGo = args [ScreenPushKey];
				GameCore.Instance.StartCoroutine (GoToScreenOnStart(screenToGo));
			}
		}

		/// <summary>
		/// Polls once per frame until the app is initialized and in the menu, then waits one more
		/// frame. It then scrolls to a section or opens the daily tasks popup, and an unknown id
		/// does nothing.
		/// </summary>
		static IEnumerator GoToScreenOnStart(string screenId)
		{
			while (GameCore.IsAppInitializedAndInMenu () == false)
				yield return null;
			
			yield return null; // repeated check to ensure that default game flow is passed

			if (screenId == ScreenIdExpedition) {
				MenuController.current.ScrollToExpeditions ();
			} else if (screenId == ScreenIdShop) {
				MenuController.current.ScrollToShop ();
			}
			else if(screenId == ScreenIdTasks)
            {
				GameCore.Instance.PopupManager.CreatePopup<PopupDailyTasks> ();
            }
		}
	}
}
