/*
 * Declares a player-stats result that extends Result, and a stats service whose loadPlayerStats
 * takes an API client and a bool and returns a pending result of a separate result-object type.
 */
using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface Stats_LoadPlayerStatsResult : Result 
    {
        PlayerStats getPlayerStats ();
    }

    public interface Stats
    {
        PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats (GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
    }
}
