/*
 * Returns the other side of a match: User maps to Opponent, and every other value maps to User.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
    public class LogicPlayer
    {
		public static LogicPlayerType GetOpponentPlayerType(LogicPlayerType playerType)
		{
		    return playerType == LogicPlayerType.User
		        ? LogicPlayerType.Opponent
		        : LogicPlayerType.User;
		}
	}
}
