/*
 * Byte-sized daily task states: InProgress is 0, Ready is 1 and Completed is 2.
 */
namespace GeneratedModel
{
    public enum DailyTaskState : byte
    {
        InProgress = 0,
        Ready = 1,
        Completed = 2
    }
}
