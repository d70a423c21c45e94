/*
 * The part of a scroll child to target: Start (0), Center (1) or End (2).
 */
namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    public enum ScrollChildTargetPartTypeEnum
    {
        Start,
        Center,
        End
    }
}
