/*
 * Lists popup kinds. Its only member, PopupWinLose, has value 0 and so is the default.
 */
namespace Assets.Scripts.Shared
{
    public enum PopupTypeEnum
    {
        PopupWinLose,
    }
}
