/// <summary>
/// Change kinds for a reactive collection: Reset, Insert, Remove and Set, with values 0 to 3.
/// </summary>
public enum ReactiveCollectionEventType
{
    Reset,
    Insert,
    Remove,
    Set,
}
