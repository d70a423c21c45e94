/// <summary>
/// Serializable list of four sides, Left through Bottom, with values 0 to 3.
/// </summary>
[System.Serializable]
public enum HideSide
{
	Left,
	Right,
	Top,
	Bottom,
}
