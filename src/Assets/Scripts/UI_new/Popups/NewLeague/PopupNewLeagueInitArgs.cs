/*
 * Init arguments for the new-league popup; a League of 0 means the user's current league.
 */
namespace Assets.Scripts.UI_new.Popups.NewLeague
{
    public class PopupNewLeagueInitArgs : PopupInitArgs
    {
        public readonly byte League;

        public PopupNewLeagueInitArgs(byte league = 0)
        {
            League = league;
        }
    }
}
