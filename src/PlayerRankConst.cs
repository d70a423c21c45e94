/*
 * Converts between player rank and league using a table of the lowest rank in each league, so
 * ranks 14 to 20 belong to league 4.
 */
using System.Collections.Generic;

public static class PlayerRankConst
{
    private static Dictionary<ushort, byte> _rankLeagueDependence = new Dictionary<ushort, byte>
    {
        {1, 1},
        {5, 2},
        {9, 3},
        {14, 4},
        {21, 5},
        {28, 6},
        {35, 7},
        {44, 8},
        {53, 9},
        {62, 10},
        {73, 11},
        {84, 12},
        {100, 13}
    };

    public static byte GetLeagueByRank(ushort rank)
    {
        byte leagueId = 1;

        // Keeps the last league whose threshold the rank reaches and stops at the first threshold
        // above it, so rank 0 gives league 1 and any rank from 100 up gives 13.
        foreach (var el in _rankLeagueDependence)
        {
            if (rank >= el.Key)
                leagueId = el.Value;
            else if (rank < el.Key)
                break;
        }

        return leagueId;
    }

    public static ushort GetMinimumRankOfLeague(byte league)
    {
        ushort rank = 1;

        foreach (var el in _rankLeagueDependence)
        {
            // A league not in the table leaves the default rank of 1.
            if (el.Value == league)
                rank = el.Key;
        }

        return rank;
    }
}
