/*
 * Runs the expeditions menu over three screens: the expedition list, the order window for a
 * selected line, and the take-cards panel for finished expeditions. SelfInit connects the list,
 * order window, take-cards panel and ExpeditionManager events, and loads the expeditions that are
 * already finished. Selecting a line sets the ExpeditionOpened animator flag. Finished expeditions
 * are queued in _finishedExpeditions and shown one at a time in the take-cards panel until the
 * queue is empty. Then the menu returns to the list and re-enables dragging in the parent scroll.
 * The animator flags, _state and _expeditionSelected are updated together in each transition.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.Expedition;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.Root;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards;
using Assets.Scripts.UI_new.MenuMain;
using LorbeRen;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions
{
    [RequireComponent(typeof(Animator))]
    public class MenuExpeditions : MenuChild
    {
        [SerializeField]
        private ScrollRectExtensions _scrollRectExtensions;
        
        [SerializeField]
        private ExpeditionsRoot _root;

        [SerializeField]
        private ExpeditionOrderWindow _orderWindow;

        [SerializeField]
        private PanelTakeCards _takeCards;

        [Header("Audio")]
        [SerializeField]
        private AudioClip _audioClipSwipeUp;

        [SerializeField]
        private AudioClip _audioClipSwipeDown;
        
        [Header("Hud")]
        [SerializeField]
        private Hud _hud;

        private Animator _animator;
        private ExpeditionsRoot _expeditionsRoot;
        private IExpeditionOrderWindow _expeditionOrderWindow;
        [HideInInspector]
        private PanelTakeCards _panelTakeCards;

        private ExpeditionManager _expeditionManager;
        
        /// <summary>
        /// Blocks a second selection while the order window is open, and makes OnOrderWindowClosed
        /// ignore closes when nothing is selected.
        /// </summary>
        private bool _expeditionSelected;

        /// <summary>
        /// These strings must match the boolean parameter names in the Animator controller.
        /// </summary>
        private const string AnimatorKeyOpenExpedition = "ExpeditionOpened";
        private const string AnimatorKeyTakeCardsOpened = "TakeCardsOpened";

        /// <summary>
        /// Queue of finished expeditions with no duplicate LineId; entry 0 is the next one shown
        /// after the take-cards panel closes.
        /// </summary>
        private List<ActiveExpeditionData> _finishedExpeditions;

        /// <summary>
        /// Read only to tell whether the take-cards panel is already showing.
        /// </summary>
        private StateEnum _state;

        /// <summary>
        /// Null when no line is selected; PickReward fills it from the data storage if a finished
        /// expedition arrives before any selection.
        /// </summary>
        private ExpeditionLineData _currentLineData;

        private void OnDestroy()
        {
            // The check covers destruction before SelfInit has assigned the manager.
            if (_expeditionManager != null)
            {
                _expeditionManager.Changed -= OnExpeditionManagerChanged;
            }
        }

        /// <summary>
        /// The order matters: the expedition buttons are created before the manager subscription,
        /// and the finished list is read once here and then kept current by manager and panel
        /// events.
        /// </summary>
        protected override void SelfInit()
        {
            _animator = GetComponent<Animator>();

            _expeditionsRoot = _root;
            _expeditionsRoot.ExpeditionClicked += OnExpeditionClicked;
            _expeditionsRoot.CreateExpeditions();

            _expeditionOrderWindow = _orderWindow;
            _expeditionOrderWindow.Closed += OnOrderWindowClosed;

            _expeditionManager = GameCore.Instance.ExpeditionManager;
            _expeditionManager.Changed += OnExpeditionManagerChanged;

            _finishedExpeditions = _expeditionManager.GetFinishedExpeditionDataSet();

            _panelTakeCards = _takeCards;
            _panelTakeCards.Changed += OnPanelTakeCardsChanged;

            _state = StateEnum.ShowsExpeditions;
            _scrollRectExtensions.Init();
            UpdateChildCanvases();
            
            _panelTakeCards.SetActiveSafe(false);
        }

        /// <summary>
        /// Forwards visibility to the list so the button particle effects turn on and off with the
        /// menu.
        /// </summary>
        public override void SetActive(bool state)
        {
            base.SetActive(state); 
            _expeditionsRoot.VisibilityChanged(state);
        }

        /// <summary>
        /// Closing the order window raises Closed, and OnOrderWindowClosed then resets the flags,
        /// state and animator.
        /// </summary>
        protected override void ResetState()
        {
            if (_animator.GetBool(AnimatorKeyOpenExpedition))
            {
                _expeditionOrderWindow.Close();
            }
        }

        /// <summary>
        /// Opens the order window for the line fetched with arguments 1 and 4. The steps are the
        /// same as OnExpeditionClicked but without the already-selected guard.
        /// </summary>
        public void OpenExpeditionInTutor()
        {
            _currentLineData = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(1, 4);
            _expeditionSelected = true;
            _animator.SetBool(AnimatorKeyOpenExpedition, true);
            _state = StateEnum.ShowsExpeditionData;
            SoundManager.PlaySound(SoundTypes.UI, _audioClipSwipeDown);
        }

        private void OnOrderWindowClosed(object sender, ExpeditionOrderWindowEventArgs e)
        {
            if (!_expeditionSelected)
            {
                return;
            }

            _currentLineData = null;
            _expeditionSelected = false;
            _animator.SetBool(AnimatorKeyOpenExpedition, false);
            _state = StateEnum.ShowsExpeditions;
            SoundManager.PlaySound(SoundTypes.UI, _audioClipSwipeUp);
        }

        private void OnExpeditionClicked(object sender, ExpeditionControllerEventArgs e)
        {
            if (_expeditionSelected)
            {
                return;
            }

            _currentLineData = e.RewardData;
            _expeditionSelected = true;
            _animator.SetBool(AnimatorKeyOpenExpedition, true);
            _state = StateEnum.ShowsExpeditionData;
            SoundManager.PlaySound(SoundTypes.UI, _audioClipSwipeDown);
        }

        private void UpdateExpeditionOrderWindowData()
        {
            // _currentLineData must already be set, since both calls read it.
            _expeditionOrderWindow.SetExpeditionRewardData(_currentLineData);
            GameCore.Instance.Analytics.LogShowExpeditionInfo(_currentLineData.LineId);
        }

        /// <summary>
        /// Only the finished and start-pick-reward events are handled; all other manager events are
        /// ignored.
        /// </summary>
        private void OnExpeditionManagerChanged(object sendre, ExpeditionManagerEventArgs e)
        {
            switch (e.EventType)
            {
                case ExpeditionManagerEventType.ActiveExpeditionFinished:
                    AddFinishedExpedition(e);
                    break;
                case ExpeditionManagerEventType.StartPickReward:
                    PickReward(e, e.fromButton);
                    break;
            }
        }

        private void AddFinishedExpedition(ExpeditionManagerEventArgs e)
        {
            // A line already queued is not added twice. For example, a second finished event for
            // LineId 4 returns here.
            for (int i = 0; i < _finishedExpeditions.Count; i++)
            {
                if (_finishedExpeditions[i].LineId == e.ActiveProcessData.LineId)
                {
                    return;
                }
            }
            _finishedExpeditions.Add(e.ActiveProcessData);
            
            // If the panel is already open, the new entry waits in the queue, and
            // OnPanelTakeCardsClosed opens it when the current one closes.
            if (_state != StateEnum.ShowsPanelTakeCards)
            {
                PickReward(e, false);
            }

        }

        private void PickReward(ExpeditionManagerEventArgs e, bool fromButton)
        {
            // Dragging is disabled only when the pick comes from a button and either the run ended
            // with premium or the panel is already showing.
            if(e.ProcessEndedWithPremium || _state == StateEnum.ShowsPanelTakeCards)
            {
                if(fromButton)
                    ParentScrollToChild.DisableDrag();
            }
            
            _state = StateEnum.ShowsPanelTakeCards;
            
            //Если экспедиция выполнена на телефоне до того, как были открыты экспедиции и не было инициализации ОКН!

            if (_currentLineData == null)
            {
                _currentLineData = 
                    GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(e.ActiveProcessData.League, e.ActiveProcessData.LineId);
            }
            
            // The panel needs the line's MultiExpedition flag, so _currentLineData must be
            // non-null at this point.
            _panelTakeCards.Open(e.ProcessEndedWithPremium, e.ActiveProcessData, _currentLineData.MultiExpedition, fromButton);
                _animator.SetBool(AnimatorKeyTakeCardsOpened, true);
            
        }

        private void OnPanelTakeCardsChanged(object sender, PanelTakeCardsEventArgs e)
        {
            switch (e.EventType)
            {
                case PanelTakeCardsEventTypeEnum.Closed:
                    OnPanelTakeCardsClosed(e.ActiveExpeditionData);
                    break;
                case PanelTakeCardsEventTypeEnum.StartTakingCards:
                    OnPanelTakeCardsStarted();
                    break;
            }
        }

        private void OnPanelTakeCardsClosed(ActiveExpeditionData activeExpeditionData)
        {
            // FindIndex returns -1 when no queued entry has this LineId, and then nothing is
            // removed.
            int removeIndex = _finishedExpeditions.FindIndex((x) => x.LineId == activeExpeditionData.LineId);
            if (removeIndex != -1)
            {
                _finishedExpeditions.RemoveAt(removeIndex);
            }

            // With entries left, the panel reopens on the first one and keeps the HUD hidden and
            // dragging off. With an empty queue, every flag goes back to the list state.
            if (_finishedExpeditions.Count > 0)
            {
                _panelTakeCards.Open(false, _finishedExpeditions[0], _currentLineData.MultiExpedition, false);
                _animator.SetBool(AnimatorKeyTakeCardsOpened, true);
                
                _hud.HideHud();
                ParentScrollToChild.DisableDrag();
            }
            else
            {
                _animator.SetBool(AnimatorKeyOpenExpedition, false);
                _animator.SetBool(AnimatorKeyTakeCardsOpened, false);
                _expeditionSelected = false;
                
                _state = StateEnum.ShowsExpeditions;
                
                ParentScrollToChild.EnableDrag();
                SoundManager.PlaySound(SoundTypes.UI, _audioClipSwipeUp);
                _panelTakeCards.SetActiveSafe(false);
            }
        }

        private void OnPanelTakeCardsStarted()
        {
            // Dragging the parent scroll stays off while cards are being taken.
            ParentScrollToChild.DisableDrag();
        }
    }
}
