/*
 * The only event kind is Filled, value 0, which is also the default.
 */
namespace Assets.Scripts.UI_new.InBattle.Cards.ProgressBar
{
    public enum ProgressBarControllerEventTypeEnum
    {
        Filled
    }
}
