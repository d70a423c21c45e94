/*
 * Declares push notification control, covering registering and unregistering, scheduling or
 * immediately showing local notifications, and clearing them. It also exposes the raw Token bytes
 * and a Changed event.
 */
using System;
using Assets.Scripts.System.PushNotifications.Data;

namespace Assets.Scripts.System.PushNotifications
{
    public interface IPushNotificationsController
    {
        event EventHandler<Assets.Scripts.System.PushNotifications.PlatformImplementations.PushNotificationsControllerEventArgs> Changed;

        byte[] Token { get; }

        void RegisterForNotifications();
        void UnregisterForNotifications();
        void ScheduleLocalNotification(NotificationData data);
        void PresentLocalNotificationNow(NotificationData data);
        void ClearNotifications();
    }
}
