/*
 * Health events: HalfHpLeft (0), HpIsOver (1) and Completed (2).
 */
namespace Assets.Scripts.UI_new.InBattle.BattleEnd
{
    public enum HealthControllerEventTypeEnum
    {
        HalfHpLeft,
        HpIsOver,
        Completed
    }
}
