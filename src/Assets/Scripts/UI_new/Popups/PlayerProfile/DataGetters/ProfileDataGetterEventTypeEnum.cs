/*
 * Outcome of fetching profile data, either success (0) or failure (1).
 */
namespace Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters
{
    public enum ProfileDataGetterEventTypeEnum
    {
        SuccessfulDataObtaining,
        UnsuccessfulDataObtaining
    }
}
