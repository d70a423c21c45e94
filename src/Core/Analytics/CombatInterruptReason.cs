/*
 * Holds a single interrupt reason, NoConnection, which the analytics call for interrupted combats
 * takes.
 */
namespace Core.Analytics
{
    public enum CombatInterruptReason
    {
        NoConnection,
    }
}
