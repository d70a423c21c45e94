/*
 * Carries what happened in the take-cards panel, which is either taking started or closed,
 * together with the expedition the event concerns; both values are read-only after construction.
 */
using System;
using Assets.Scripts.System.Expeditions;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards
{
    public class PanelTakeCardsEventArgs : EventArgs
    {
        public PanelTakeCardsEventArgs(PanelTakeCardsEventTypeEnum eventType, ActiveExpeditionData activeExpeditionData)
        {
            EventType = eventType;
            ActiveExpeditionData = activeExpeditionData;
        }

        public PanelTakeCardsEventTypeEnum EventType { get; private set; }
        public ActiveExpeditionData ActiveExpeditionData { get; private set; }
    }
}
