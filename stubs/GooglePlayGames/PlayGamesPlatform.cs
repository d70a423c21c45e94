// Stand-in for Google Play Games sign-in: the platform activates but nothing ever signs in.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /// <summary>
    /// Sign-in is never available here, so configuring and activating the platform changes nothing:
    /// the social user (UnityEngine.Social.localUser) stays signed out.
    /// </summary>
    public static class PlayGamesPlatform
    {
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static void Activate()
        {
        }
    }

    public interface TokenClient
    {
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
