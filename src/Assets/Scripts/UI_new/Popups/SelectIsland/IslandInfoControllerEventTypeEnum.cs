/*
 * Two island info events: Activated (0) and Selected (1).
 */
namespace Assets.Scripts.UI_new.Popups.SelectIsland
{
    public enum IslandInfoControllerEventTypeEnum
    {
        Activated,
        Selected
    }
}
