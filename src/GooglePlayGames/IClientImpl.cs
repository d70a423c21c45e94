/*
 * Both types here lack an access modifier, so they are internal to this assembly. The delegate
 * reports a progress value for an id and answers through a bool callback. The interface loads
 * player stats through a callback, sets popup gravity on an IntPtr API client, and creates
 * configuration and token client objects.
 */
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.Native;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames
{
    delegate void ReportProgress(string id, double progress,
                                Action<bool> callback);

    interface IClientImpl
    {
        void GetPlayerStats(IntPtr apiClientPtr,
            Action<CommonStatusCodes, PlayerStats> callback);

        void SetGravityForPopups(IntPtr apiClient, Gravity gravity);

        PlatformConfiguration CreatePlatformConfiguration(
            PlayGamesClientConfiguration clientConfig);

        TokenClient CreateTokenClient(bool reset);
    }
}
