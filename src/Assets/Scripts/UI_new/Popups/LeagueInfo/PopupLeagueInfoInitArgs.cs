/*
 * Carries the league number the league info popup opens on, counted from 1.
 */
namespace Assets.Scripts.UI_new.Popups.LeagueInfo
{
    public class PopupLeagueInfoInitArgs : PopupInitArgs
    {
        public readonly byte StartLeague;

        public PopupLeagueInfoInitArgs(byte startLeague)
        {
            StartLeague = startLeague;
        }
    }
}
