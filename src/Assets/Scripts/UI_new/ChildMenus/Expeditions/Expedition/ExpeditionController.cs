/*
 * Drives one expedition button in the expeditions list. Init stores the line data and UI data,
 * fills the title, cost, icon and time texts, tags the button for the tutorial and spawns shine
 * particles under the pivot that matches the expedition kind. Afterwards the button follows
 * ExpeditionManager events and switches between a launched look, a greyed-out look for a multi
 * expedition with no launches left, and the default look, which shows either a duration or an
 * instant-completion counter. A click either opens the not-ready popup or raises Clicked with the
 * line data. Awake subscribes to the manager and language events, and OnDestroy removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData;
using Assets.Scripts.UI_new.Popups;
using TMPro;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.Expedition
{
    [RequireComponent(typeof(RectTransform))]
    public class ExpeditionController : MonoBehaviour
    {
        [Header("Button panel")]

        [SerializeField]
        private TextMeshProUGUI _textTitle;

        [SerializeField]
        private TextMeshProUGUI _textFuel;

        [SerializeField]
        private TextMeshProUGUI _textTime;

        [SerializeField]
        private TextMeshProUGUI _textExpeditionsLeft;

        /// <summary>
        /// SetUiData reassigns this field to iconNormal or iconInstant on every call, so the
        /// Inspector value is replaced before any sprite is set on it.
        /// </summary>
        [SerializeField]
        private Image _imageRewardIcon;

        [Header("Game objects")]

        [SerializeField]
        private GameObject _goFuel;

        [SerializeField]
        private GameObject _goTimePanel;

        [SerializeField]
        private GameObject _goInstantCompletionPanel;

        [SerializeField]
        private GameObject _goTimeBeforeNextExpedition;

        [Header("Backs")]

        [SerializeField]
        private Image _background;

        [SerializeField]
        private Image _costBackground;

        /// <summary>
        /// The launched sprite is applied only to non-multi expeditions; ChangeLaunchedState
        /// restores the default sprite when the button leaves the launched state.
        /// </summary>
        [SerializeField]
        private Sprite _backgroundSpriteDefault;

        [SerializeField]
        private Sprite _backgroundSpriteLaunched;

        [SerializeField]
        private Color _costBackgroundColorDefault;

        [SerializeField]
        private Color _costBackgroundColorLaunched;

        [Header("Tutor")]
        [SerializeField]
        private TutorMarkedObject _tutorMarkedObject;

        /// <summary>
        /// These images get the shared grayscale material while a multi expedition has no launches
        /// left, and get a null material otherwise.
        /// </summary>
        [Header("Gray scale")]
        [SerializeField]
        private Image[] _imagesForGrayScale;

        [Header("FX")]

        [SerializeField]
        private RectTransform _fxShinePivot;
        
        [SerializeField]
        private RectTransform _fxShinePivotInstant;

        [SerializeField] 
        private Image iconInstant;
        [SerializeField] 
        private Image iconNormal;

        /// <summary>
        /// Raised by OnExpeditionClicked only when the expedition can be opened; the not-ready case
        /// shows a popup instead.
        /// </summary>
        public event EventHandler<ExpeditionControllerEventArgs> Clicked; 

        /// <summary>
        /// Line data passed to Init; its LineId is matched against every manager event and passed
        /// to every manager query.
        /// </summary>
        private ExpeditionLineData _expeditionRewardData;
        /// <summary>
        /// Created by CreateFxShine, so VisibilityChanged can be used only after Init.
        /// </summary>
        private GameObject _particlesObject;
        private IExpeditionUiData _expeditionUiData;
        private RectTransform _rectTransform;

        private ExpeditionManager _manager;

        /// <summary>
        /// Chosen in SetUiData before CreateFxShine parents the particles to it, and hidden or
        /// shown by ChangeLaunchedState.
        /// </summary>
        private RectTransform _currentFxShinePivot;
            
        private void Awake()
        {
            _rectTransform = gameObject.GetComponent<RectTransform>();
            // The manager is cached so that OnDestroy unsubscribes from the same instance it
            // subscribed to.
            _manager = GameCore.Instance.ExpeditionManager;
            _manager.Changed += OnExpeditionManagerChanged;
            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
            _manager.Changed -= OnExpeditionManagerChanged;
        }

        /// <summary>
        /// The order matters: SetUiData picks _currentFxShinePivot, and CreateFxShine needs that
        /// pivot to place the particles.
        /// </summary>
        public void Init(ExpeditionLineData rewardData, IExpeditionUiData uiData)
        {
            _expeditionRewardData = rewardData;
            _expeditionUiData = uiData;
            
            SetUiData();
            SetTutorData();
            CreateFxShine();
        }

        public void VisibilityChanged(bool visible)
        {
            _particlesObject.SetActive(visible);
        }

        private void SetUiData()
        {
            // The localization key is the fixed prefix plus the UI data Id. For example, Id 3
            // gives "Menu_Expeditions_Expedition_Text_Name_3".
            _textTitle.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_Expedition_Text_Name_" + _expeditionUiData.Id);
            _textFuel.text = _expeditionRewardData.Cost.ToString();
            
            // Exactly one of the two icons is shown, depending on MultiExpedition.
            iconNormal.SetActiveSafe(!_expeditionRewardData.MultiExpedition);
            iconInstant.SetActiveSafe(_expeditionRewardData.MultiExpedition);

            if (_expeditionRewardData.MultiExpedition)
                _imageRewardIcon = iconInstant;
            else
                _imageRewardIcon = iconNormal;

            _imageRewardIcon.sprite = _expeditionUiData.RewardIcon;
            
            _currentFxShinePivot = !_expeditionRewardData.MultiExpedition ? _fxShinePivot : _fxShinePivotInstant;
            
            // Reads the current run state from the manager, so a button built while its expedition
            // is running opens in the launched look.
            ActiveExpeditionData data = _manager.GetActiveExpeditionData(_expeditionRewardData.LineId);
            ChangeLaunchedState(data.Launched);
        }

        /// <summary>
        /// Rebuilds both localized texts when the language changes, because the title key and the
        /// minutes or hours word depend on it.
        /// </summary>
        private void OnLanguageChanged(LanguageManager manager)
        {
            _textTitle.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_Expedition_Text_Name_" +
                                                                   _expeditionUiData.Id);
            _textTime.text = GetExpeditionTime();
        }

        private void SetTutorData()
        {
            // The marker is named only while the tutorial runs. For example, LineId 4 gives the
            // name "expedition_4".
            if (Tutor.Tutor.isTutorActive)
            {
                _tutorMarkedObject.SetName($"expedition_{_expeditionRewardData.LineId}");
            }
        }

        private void CreateFxShine()
        {
            _particlesObject = Instantiate( _expeditionUiData.PrefabShineParticle, _currentFxShinePivot);
            List < ParticleSystem > allParticleSystem = new List<ParticleSystem> (_particlesObject.transform.GetComponentsInChildren<ParticleSystem>());
            
            foreach (ParticleSystem particle in allParticleSystem)
            {
                ParticleSystem.MainModule particleMainModule = particle.main;
                // Every particle system in the spawned prefab, nested ones included, plays at a
                // quarter of normal speed.
                particleMainModule.simulationSpeed = 0.25f;
            }

            RectTransform particleRect = _particlesObject.GetComponent<RectTransform>();
            // Scale and position are reset so the effect sits exactly on the pivot's anchor,
            // whatever values the prefab was saved with.
            particleRect.localScale = Vector3.one;
            particleRect.anchoredPosition = Vector2.zero;
        }

        private string GetExpeditionTime()
        {    
            // Duration is treated as seconds and turned into hours rounded to one decimal. For
            // example, 5400 gives 1.5.
            double hours = Math.Round((_expeditionRewardData.Duration / (double)3600), 1);
            
            string timeText;

            // The rounded value picks the branch. For example, 1800 seconds gives 0.5 hours and is
            // shown as "30 " plus the minutes word, while 3550 seconds rounds to 1.0 and is shown
            // in the hours form.
            if (hours < 1)
            {
                timeText = (_expeditionRewardData.Duration / 60) + " ";
                timeText += LanguageManager.Instance.GetTextValue("Menu_Expeditions_Expedition_Time_Text_Minutes");
            }
            else
            {
                timeText = hours + " ";
                // The plural word is chosen from the hours truncated to an integer, so 1.5 hours
                // uses the word form for 1.
                timeText += Shared.Helper.GetHoursText((int) hours, GameCore.Instance.LanguageManager.LoadedLanguage);
            }

            return timeText;
        }

        /// <summary>
        /// Every button receives every manager event. Start and reward-picked events are filtered
        /// here by LineId, and time updates are filtered inside ManagerTimeUpdated.
        /// </summary>
        private void OnExpeditionManagerChanged(object sender, ExpeditionManagerEventArgs e)
        {
            switch (e.EventType)
            {

                case ExpeditionManagerEventType.ActiveExpeditionStarted:
                    if (e.ActiveProcessData.LineId == _expeditionRewardData.LineId)
                    {
                        ChangeLaunchedState(true);
                    }

                    break;
                case ExpeditionManagerEventType.RewardPicked:
                    if (e.ActiveProcessData.LineId == _expeditionRewardData.LineId)
                    {
                        ChangeLaunchedState(false);
                    }

                    break;
                case ExpeditionManagerEventType.CompleteTimeUpdated:
                    ManagerTimeUpdated(e);
                    break;
                case ExpeditionManagerEventType.PeriodTimeUpdated:
                    ManagerTimeUpdated(e);
                    break;
            }
        }

        /// <summary>
        /// Sets one of three layouts. Launched shows the remaining time. Exhausted (multi
        /// expedition with zero launches left) is greyed out and shows the wait-for-next-period
        /// panel. Default shows the cost with either a duration or an instant-completion counter.
        /// </summary>
        private void ChangeLaunchedState(bool launched)
        {
            if (launched)
            {
                _goTimePanel.SetActive(true);
                _goFuel.SetActive(false);
                _goTimeBeforeNextExpedition.SetActive(false);
                _goInstantCompletionPanel.SetActive(false);
                _textTime.text = _manager.CalculateTotalTimeLeftString(_expeditionRewardData.LineId);

                if (!_expeditionRewardData.MultiExpedition)
                    _background.sprite = _backgroundSpriteLaunched;
                
                _costBackground.color = _costBackgroundColorLaunched;
            }
            else
            {
                // The launches left are looked up for the player's current league.
                uint launchesLeft 
                    = _manager.GetExpeditionLaunchesLeft(_expeditionRewardData.LineId, GameCore.Instance.UserStorage.League);

                //Если невыполнен запуск за фуул и кончился лимит попыток
                if (_expeditionRewardData.MultiExpedition && launchesLeft == 0)
                {
                    // In this state the time panel stays visible, and ManagerTimeUpdated fills it
                    // with the period countdown.
                    SetUiGrayScale(true);
                    
                    _goFuel.SetActive(false);
                    _goTimeBeforeNextExpedition.SetActive(true);
                    _currentFxShinePivot.gameObject.SetActive(false);
                    _goInstantCompletionPanel.SetActive(false);
                    _goTimePanel.SetActive(true);
                }
                else
                {
                    SetUiGrayScale(false);
                    
                    _goFuel.SetActive(true);
                    _goTimeBeforeNextExpedition.SetActive(false);
                    _currentFxShinePivot.gameObject.SetActive(true);
                    
                    // A duration of zero marks an instant expedition, so the button shows the
                    // number of launches left instead of a time.
                    if (_expeditionRewardData.Duration == 0)
                    {
                        _textExpeditionsLeft.text = launchesLeft.ToString();
                        _goInstantCompletionPanel.SetActive(true);
                        _goTimePanel.SetActive(false);
                    }
                    else
                    {
                        _goInstantCompletionPanel.SetActive(false);
                        _goTimePanel.SetActive(true);
                        _textTime.text = GetExpeditionTime();
                    }

                    // The default sprite and color are restored so that a button coming back from
                    // the launched state loses that look.
                    _background.sprite = _backgroundSpriteDefault;
                    _costBackground.color = _costBackgroundColorDefault;
                }
            }
        }

        private void SetUiGrayScale(bool isGray)
        {
            if (isGray)
            {
                foreach (Image image in _imagesForGrayScale)
                {
                    image.material = PersistentRefs.instance.grayScaleMat;
                }
            }
            else
            {
                foreach (Image image in _imagesForGrayScale)
                {
                    image.material = null;
                }
            }
        }

        /// <summary>
        /// The button's own launched line shows the total time left. A multi line that is out of
        /// launches and not running shows the period countdown. Otherwise, a period change reruns
        /// SetUiData, which rereads the launches left and can take the button out of the grey
        /// state. Non-multi lines ignore updates that belong to other lines.
        /// </summary>
        private void ManagerTimeUpdated(ExpeditionManagerEventArgs e)
        {
            if (e.ActiveProcessData.LineId == _expeditionRewardData.LineId && e.ActiveProcessData.Launched)
            {
                {
                    _textTime.text = e.TotalTimeLeftString;
                }
            }
            else
            {
                if (_expeditionRewardData.MultiExpedition)
                {
                    if (_manager.GetExpeditionLaunchesLeft(_expeditionRewardData.LineId, GameCore.Instance.UserStorage.League) == 0
                        && !_manager.GetActiveExpeditionData(_expeditionRewardData.LineId).Launched)
                    {
                        _textTime.text = e.PeriodTimeLeftString;
                    }
                    else 
                    if (e.PeriodChanged)
                    {
                        // SetUiData also rebuilds the title, icon and launched state, not just the
                        // time.
                        SetUiData();
                    }
                }
            }
        }

        public void OnExpeditionClicked()
        {
            if (_expeditionRewardData.MultiExpedition && 
                _manager.GetExpeditionLaunchesLeft(_expeditionRewardData.LineId, GameCore.Instance.UserStorage.League) == 0)
            {
                // The popup receives the current time text, which in the exhausted state holds the
                // period countdown.
                PopupExpeditionIsNotReadyInitArgs args = new PopupExpeditionIsNotReadyInitArgs(_expeditionRewardData, _textTime.text);
                GameCore.Instance.PopupManager.CreatePopup<PopupExpeditionIsNotReady>(args);
            }
            else
                OnClicked(new ExpeditionControllerEventArgs(_expeditionRewardData));
        }

        private void OnClicked(ExpeditionControllerEventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed between the check and
            // the call does not cause a null invocation.
            EventHandler<ExpeditionControllerEventArgs> handler = Clicked;
            handler?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Carries the clicked line's data to whoever handles Clicked.
    /// </summary>
    public class ExpeditionControllerEventArgs : EventArgs
    {
        public ExpeditionControllerEventArgs(ExpeditionLineData rewardData)
        {
            RewardData = rewardData;
        }

        public ExpeditionLineData RewardData { get; private set; }
    }
}
