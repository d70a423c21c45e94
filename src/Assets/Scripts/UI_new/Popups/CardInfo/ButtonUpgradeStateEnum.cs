/*
 * Internal upgrade button states. Enabled is 0, so an unset state reads as Enabled.
 */
namespace Assets.Scripts.UI_new.Popups.CardInfo
{
    enum ButtonUpgradeStateEnum
    {
        Enabled,
        Disabled,
        MaxLevel
    }
}
