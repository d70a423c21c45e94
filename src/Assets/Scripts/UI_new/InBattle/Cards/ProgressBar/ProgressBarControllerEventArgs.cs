/*
 * Carries a progress bar event type, which CardController checks for Filled.
 */
using System;

namespace Assets.Scripts.UI_new.InBattle.Cards.ProgressBar
{
    public class ProgressBarControllerEventArgs:EventArgs
    {
        public ProgressBarControllerEventArgs(ProgressBarControllerEventTypeEnum eventType)
        {
            EventType = eventType;
        }
        public ProgressBarControllerEventTypeEnum EventType { get; private set; }
    }
}
