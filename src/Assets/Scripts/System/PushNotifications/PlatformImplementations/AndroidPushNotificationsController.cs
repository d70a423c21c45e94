/*
 * Fulfils the base notification controller with four empty overrides, so registering,
 * unregistering, scheduling and immediate presentation do nothing through this class.
 */
using Assets.Scripts.System.PushNotifications.Data;

namespace Assets.Scripts.System.PushNotifications.PlatformImplementations
{
    public class AndroidPushNotificationsController : BasePushNotificationsController
    {
        public override void RegisterForNotifications()
        {
        }

        public override void UnregisterForNotifications()
        {
        }

        public override void ScheduleLocalNotification(NotificationData data)
        {
            
        }

        public override void PresentLocalNotificationNow(NotificationData data)
        {
            
        }
    }
}
