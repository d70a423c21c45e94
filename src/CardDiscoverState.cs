/// <summary>
/// Serializable; Undiscovered is another name for New (0), and Known is 1.
/// </summary>
[System.Serializable]
public enum CardDiscoverState
{
    New,
    Undiscovered = New,
    Known,
}
