/*
 * Declares a timer that is given the current tick and exposes the main and additional time left,
 * along with whether main time applies.
 */
namespace Assets.Scripts.UI_new.InBattle.Timer
{
    public interface IBattleTimerController
    {
        bool IsMainTime { get; }
        int MainTimeLeft { get; }
        int AdditionalTimeLeft { get; }
        void SetCurrentTick(int currentTick);
    }
}
