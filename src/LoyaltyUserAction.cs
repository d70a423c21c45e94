/// <summary>
/// User choices for the loyalty flow: TryAgain (0) and Exit (1).
/// </summary>
public enum LoyaltyUserAction
{
	TryAgain,
	Exit,
}
