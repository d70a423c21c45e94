/*
 * Has one event kind, TokenReceived, which is also the default value 0.
 */
namespace Assets.Scripts.System.PushNotifications.PlatformImplementations
{
    public enum PushNotificationsControllerEventTypeEnum
    {
        TokenReceived
    }
}
