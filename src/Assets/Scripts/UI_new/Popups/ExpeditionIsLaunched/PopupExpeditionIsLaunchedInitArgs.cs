/*
 * Carries the active expedition that PopupExpeditionIsLaunched reads in OnInit; the value is set
 * once in the constructor and is read-only afterwards.
 */
using Assets.Scripts.System.Expeditions;

namespace Assets.Scripts.UI_new.Popups.ExpeditionIsLaunched
{
    public class PopupExpeditionIsLaunchedInitArgs : PopupInitArgs
    {
        public ActiveExpeditionData ActiveExpeditionData { get; private set; }

        public PopupExpeditionIsLaunchedInitArgs(ActiveExpeditionData activeExpeditionData)
        {
            ActiveExpeditionData = activeExpeditionData;
        }
    }
}
