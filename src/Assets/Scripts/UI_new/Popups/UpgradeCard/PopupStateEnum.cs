/*
 * Internal upgrade popup states. Opening is 0 and Upgraded is 3.
 */
namespace Assets.Scripts.UI_new.Popups.UpgradeCard
{
    internal enum PopupStateEnum
    {
        Opening,
        UpgradingProgressBar,
        UpgradingDataFields,
        Upgraded
    }
}
