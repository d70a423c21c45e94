/// <summary>
/// Counter indexes read by hand through a byte cast to CounterType, so each value matches its
/// CounterType: TaskDone is CounterType.TasksDone.
/// </summary>
public enum CounterTypeManualIndex : byte
{
    TaskDone = 17
}
