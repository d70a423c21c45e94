/*
 * Connection kinds; Unknown is 0, followed by Gateway, Backend and Battle.
 */
namespace Assets.Scripts.Shared
{
    public enum ConnectionAccessoryEnum
    {
        Unknown,

        Gateway,
        Backend,
        Battle
    }
}
