/*
 * Event data for a controller change: the kind of event and the token bytes, both fixed at
 * construction.
 */
using System;

namespace Assets.Scripts.System.PushNotifications.PlatformImplementations
{
	public class PushNotificationsControllerEventArgs : EventArgs
	{
		public readonly PushNotificationsControllerEventTypeEnum EventType;
		public readonly byte[] Token;

		public PushNotificationsControllerEventArgs(PushNotificationsControllerEventTypeEnum eventType,
													byte[] token)
		{
			EventType = eventType;
			Token = token;
		}
	}
}
