/*
 * Connection states numbered Disconnected (0) to Lost (4); Disconnected is the default.
 */
namespace Assets.Scripts.Shared
{
    public enum ConnectionStatusEnum
    {
        Disconnected,
        Connecting,
        Connected,
        Ill,
        Lost
    }
}
