/*
 * Internal leaderboard kinds. PlayersGlobal is 0 and so is the default.
 */
namespace Assets.Scripts.UI_new.Popups.Message
{
    enum LeaderboardType
    {
        PlayersGlobal,
        PlayersRegional,
        ClansGlobal,
        ClansRegional,
    }
}
