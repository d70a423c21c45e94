/*
 * Connection event kinds. ConnectionWasLost is 0 and so is the value of any unset field.
 */
namespace Assets.Scripts.Shared
{
    public enum ServerConnectionEventTypeEnum
    {
        ConnectionWasLost,
        Connected,
        MessageReceived,
    }
}
