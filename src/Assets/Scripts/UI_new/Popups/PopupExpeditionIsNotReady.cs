/*
 * Shows a localized title for an expedition line together with the time left. The initial time
 * text comes from the init args, and later values come from ExpeditionManager's PeriodTimeUpdated
 * events. The popup subscribes to the manager in OnInit, unsubscribes in OnDestroy, and closes
 * itself once a time update reports that the period has changed.
 */
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions;
using GeneratedModel;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups
{
    public class PopupExpeditionIsNotReady: PopupBase
    {
        [Header("UI")] [SerializeField]
        private TextMeshProUGUI _textTitle;

        [SerializeField] private TextMeshProUGUI _textTimeLeft;
        [SerializeField] private RectTransform _root;
        
        private ExpeditionLineData _expeditionLineData;
        private ExpeditionManager _manager;

        protected override void SelfClose()
        {
            
        }
        
        /// <summary>
        /// The open and close animations scale _root instead of the whole popup.
        /// </summary>
        public override Transform OpenAnimationTransform()
        {
            return _root;
        }

        protected override void OnInit(PopupInitArgs args)
        {
            // Returns without subscribing or filling text when the args are of another type.
            PopupExpeditionIsNotReadyInitArgs a = args as PopupExpeditionIsNotReadyInitArgs;
            if (a == null)
            {
                return;
            }

            _manager = GameCore.Instance.ExpeditionManager;
            _expeditionLineData = a.ExpeditionLineData;

            _textTitle.text =
                GameCore.Instance.LanguageManager.GetTextValue(
                    "Popup_ExpeditionIsNotReady_Text_Title_" + _expeditionLineData.LineId);

            _manager.Changed += OnExpeditionManagerChanged;
            _textTimeLeft.text = a.currentTime;
            Utils.SetActiveSafe(gameObject, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _manager.Changed -= OnExpeditionManagerChanged;
        }

        private void OnExpeditionManagerChanged(object sender, ExpeditionManagerEventArgs e)
        {
            switch (e.EventType)
            {
                case ExpeditionManagerEventType.PeriodTimeUpdated:
                    ManagerTimeUpdated(e);
                    break;
            }
        }

        private void ManagerTimeUpdated(ExpeditionManagerEventArgs e)
        {
            // Close is requested when the period changes, but the time text is still updated with
            // the event's string afterward.
            if (e.PeriodChanged)
            {
                Close();
            }

            _textTimeLeft.text = e.PeriodTimeLeftString;
        }
    }

    public class PopupExpeditionIsNotReadyInitArgs : PopupInitArgs
    {
        /// <summary>
        /// Text shown in the time field until the first time update arrives.
        /// </summary>
        public  string currentTime;
        public PopupExpeditionIsNotReadyInitArgs(ExpeditionLineData expeditionLineData, string timeHint)
        {
            ExpeditionLineData = expeditionLineData;
            currentTime = timeHint;
        }
        
        public ExpeditionLineData ExpeditionLineData { get; private set; }
    }
}
