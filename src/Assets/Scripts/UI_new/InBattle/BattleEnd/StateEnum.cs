/*
 * Internal playback state, either Default (0) or Accelerated (1).
 */
namespace Assets.Scripts.UI_new.InBattle.BattleEnd
{
    enum StateEnum
    {
        Default,
        Accelerated
    }
}
