/*
 * Expedition event kinds. TimeUpdated aliases CompleteTimeUpdated (0), so PeriodTimeUpdated is 1
 * and ShowCardOnConveyor is 7.
 */
namespace Assets.Scripts.System.Expeditions
{
    public enum ExpeditionManagerEventType
    {
        CompleteTimeUpdated,
        TimeUpdated = CompleteTimeUpdated,
        PeriodTimeUpdated,
        ActiveExpeditionStarted,
        ActiveExpeditionFinished,
        StartPickReward,
        RewardPicked,
        RewardPickFailed,
        ShowCardOnConveyor,
    }
}
