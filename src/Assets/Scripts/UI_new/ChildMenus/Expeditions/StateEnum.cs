/*
 * Internal view states. ShowsExpeditions is 0 and so is the default.
 */
namespace Assets.Scripts.UI_new.ChildMenus.Expeditions
{
    enum StateEnum
    {
        ShowsExpeditions,
        ShowsExpeditionData,
        ShowsPanelTakeCards
    }
}
