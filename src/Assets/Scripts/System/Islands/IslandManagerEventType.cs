/*
 * Has one event kind: Selected is another name for IslandChanged, and both are 0.
 */
namespace Assets.Scripts.System.Islands
{
    public enum IslandManagerEventType
    {
        IslandChanged,
        Selected = IslandChanged
    }
}
