using System;             // for Action

namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// Callback when a match needs attention from this client.
    /// </summary>
    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);

}
