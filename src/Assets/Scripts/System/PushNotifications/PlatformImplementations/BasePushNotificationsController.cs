/*
 * Base for platform notification controllers. Subclasses implement registration and local
 * scheduling, set Token once they obtain it, and call OnChanged to raise Changed.
 * ClearNotifications does nothing unless a subclass overrides it.
 */
using Assets.Scripts.System.PushNotifications.Data;
using System;

namespace Assets.Scripts.System.PushNotifications.PlatformImplementations
{
	public abstract class BasePushNotificationsController : IPushNotificationsController
	{
		public event EventHandler<PushNotificationsControllerEventArgs> Changed;

		public byte[] Token
		{
			get; protected set;
		}

		public abstract void RegisterForNotifications();

		public abstract void UnregisterForNotifications();

		public virtual void ClearNotifications()
		{
		}

		public abstract void ScheduleLocalNotification(NotificationData data);

		public abstract void PresentLocalNotificationNow(NotificationData data);

		/// <summary>
		/// Copies the delegate to a local before the null check, so a handler removed between the
		/// check and the call cannot cause a null invocation.
		/// </summary>
		protected void OnChanged(PushNotificationsControllerEventArgs e)
		{
			EventHandler<PushNotificationsControllerEventArgs> changed = Changed;

			if (changed != null)
			{
				changed(this, e);
			}
		}
	}
}
