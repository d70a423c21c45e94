/*
 * Shows a running expedition's remaining time and the premium cost to finish it, and refreshes
 * both from expedition manager events. OnInit reads the expedition from the init args and
 * subscribes to the manager's Changed event, which OnDestroy removes again. Events for other lines
 * are ignored. Time updates redraw both labels, and a finished expedition or the start of reward
 * picking closes the popup.
 */
using Assets.Scripts.System.Expeditions;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.ExpeditionIsLaunched
{
    public class PopupExpeditionIsLaunched : PopupBase
    {
        [Header("UI")]
        [SerializeField] private TextMeshProUGUI _textTime;
        [SerializeField] private TextMeshProUGUI _textPremium;

        private ActiveExpeditionData _activeExpeditionData;
        private ExpeditionManager _manager;

        private long _totalTimeLeft;

        protected override void SelfClose()
        {
        }

        protected override void OnInit(PopupInitArgs args)
        {
            PopupExpeditionIsLaunchedInitArgs castedArgs = args as PopupExpeditionIsLaunchedInitArgs;
            if (castedArgs == null)
            {
                // With the wrong args type nothing is filled in and no subscription is made.
                return;
            }

            _manager = GameCore.Instance.ExpeditionManager;
            _activeExpeditionData = castedArgs.ActiveExpeditionData;

            _textTime.text = _manager.CalculateTotalTimeLeftString(_activeExpeditionData.LineId);
            _textPremium.text = _manager.CalculatePremiumCost(_activeExpeditionData).ToString();

            _manager.Changed += OnExpeditionManagerChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _manager.Changed -= OnExpeditionManagerChanged;
        }

        public void FinishExpedition()
        {
            // An expedition that is no longer launched has nothing to speed up, so the popup just
            // closes; otherwise it stays open after the speed-up request until a matching manager
            // event closes it.
            if (!_activeExpeditionData.Launched)
            {
                Close();
                return;
            }

            _manager.SpeedUpExpedition(_activeExpeditionData.InternalId);
        }

        private void OnExpeditionManagerChanged(object sender, ExpeditionManagerEventArgs e)
        {
            // The manager raises one event stream for every expedition, so matching on LineId
            // keeps updates for other lines from redrawing this popup.
            if (e.ActiveProcessData.LineId != _activeExpeditionData.LineId)
            {
                return;
            }

            switch (e.EventType)
            {
                case ExpeditionManagerEventType.TimeUpdated:
                    ManagerTimeUpdated(e);
                    break;
                case ExpeditionManagerEventType.ActiveExpeditionFinished:
                    Close();
                    break;
                case ExpeditionManagerEventType.StartPickReward:
                    Close();
                    break;
            }
        }

        private void ManagerTimeUpdated(ExpeditionManagerEventArgs e)
        {
            // Updates that arrive while the expedition is not launched are skipped, so the last
            // shown values stay.
            if(!e.ActiveProcessData.Launched)
                return;
            _textTime.text = e.TotalTimeLeftString;
            _textPremium.text = _manager.CalculatePremiumCost(_activeExpeditionData).ToString();
            _totalTimeLeft = _manager.CalculateTotalTimeLeft(_activeExpeditionData);
        }
    }
}
