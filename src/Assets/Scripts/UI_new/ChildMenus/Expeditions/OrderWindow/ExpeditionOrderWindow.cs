/*
 * Shows the order window for one expedition line, with its cost, rewards, timer and start or
 * complete button, and keeps it in step with the game core's ExpeditionManager.
 * SetExpeditionRewardData must come before anything else: it stores the line data, looks up that
 * line's active expedition state and then builds every panel. The manager's Changed event is
 * filtered by line id and updates the timer, the premium cost and the animator state on ticks,
 * launches and reward pickup. The main button either starts the expedition, opening an oil shop
 * popup when fuel is short, or asks the manager to speed up a running one. Animator events call
 * back into the window to redraw the title and button once a launch or stop transition reaches its
 * event.
 */
using System;
using LorbeRen;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;
using Assets.Scripts.System;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow.Cards;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.Visualization;
using Assets.Scripts.UI_new.Popups.SingleShop;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow
{
    /// <summary>
    ///     Класс окна заказа экспедиции. Отвечает за всё, что видит и слышит игрок
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class ExpeditionOrderWindow : MonoBehaviour, IExpeditionOrderWindow
    {
        #region Section: constants

        /// <summary>
        /// Animator parameters: the bool picks the launched or idle state, and the float scales how
        /// fast the launch transition plays.
        /// </summary>
        private const string AnimatorKeyExpeditionLaunched = "ExpeditionLaunched";
        private const string AnimatorKeyExpeditionLaunchingSpeed = "ExpeditionLaunchingSpeed";

        #endregion


        #region Section: visible fields

        /// UI General

        [UnityEngine.Header("UI General")]
        [SerializeField] private ExpeditionTv _expeditionTvController;


        /// UI Resources

        [UnityEngine.Header("UI Resources")]
        [SerializeField] private GameObject _goPanelResources;
        [SerializeField] private TextMeshProUGUI _textResourcesTitle;
        [SerializeField] private TextMeshProUGUI _textTime;
        [SerializeField] private TextMeshProUGUI _textFuelCost;
        [SerializeField] private GameObject _goFuel;


        /// UI Reward

        [UnityEngine.Header("UI Reward")]
        [SerializeField] private TextMeshProUGUI _textCoinsAmount;
        [SerializeField] private TextMeshProUGUI _textCardAmount;


        /// UI Multi expeditions
        /// 
        [UnityEngine.Header("UI Multi expeditions")]
        [SerializeField] private GameObject _goPanelMultiExpeditions;
        [SerializeField] private TextMeshProUGUI _textExpeditionsMin;
        [SerializeField] private TextMeshProUGUI _textExpeditionsMax;
        [SerializeField] private TextMeshProUGUI _textMultiplier;
        [SerializeField] private BetterSlider _multiExpeditionsSlider;
        [SerializeField] private Transform _hintTransform;
        [SerializeField] private TextMeshProUGUI _hintCountText;
        


        /// UI Button Start
        /// 
        [UnityEngine.Header("UI Button Start")]
        [SerializeField] private TextMeshProUGUI _buttonText;
        [SerializeField] private TextMeshProUGUI _buttonFuelCost;
        [SerializeField] private Image _buttonBackground;
        [SerializeField] private Image _buttonCurrency;


        /// UI Cards

        [UnityEngine.Header("UI Cards")]
        [SerializeField] private ExpeditionCardsPack _cardsPack;


        /// Button states

        [UnityEngine.Header("Button states")]
        [SerializeField] private GameObject _goCost;

        /// Storage

        [UnityEngine.Header("Storage")]
        [SerializeField] private Sprite _spriteButtonStart;
        [SerializeField] private Sprite _spriteButtonComplete;
        [SerializeField] private Sprite _spriteFuel;
        [SerializeField] private Sprite _spritePremium;


        /// Audio

        [UnityEngine.Header("Audio")]
        [SerializeField] private AudioClip _audioClipButtonStart;
        [SerializeField] private AudioClip _audioClipButtonComplete;
        [SerializeField] private AudioSource _audioSourceTimer;

        #endregion


        #region Section: public delegates

        /// <summary>
        /// Raised only through Close, with event args that carry no data.
        /// </summary>
        public event EventHandler<ExpeditionOrderWindowEventArgs> Closed;

        #endregion


        #region Section: private fields

        /// <summary>
        /// Static config of the shown line, set by SetExpeditionRewardData; almost every method
        /// reads it, so it must be set before any UI method runs.
        /// </summary>
        private ExpeditionLineData _expeditionRewardData;

        /// <summary>
        /// The manager's record for this line; OnExpeditionStarted replaces it when the launch for
        /// this line arrives.
        /// </summary>
        private ActiveExpeditionData _activeExpeditionData;
        /// <summary>
        /// Seconds left as last known; tick events and the launch animation callback refresh it,
        /// and the button handler only requests a speed-up while it is not negative.
        /// </summary>
        private long _totalTimeLeft;

        private ExpeditionManager _manager;

        private Animator _animator;
        /// <summary>
        /// Number of runs in one order: fixed at 1 for lines without a per-period limit, otherwise
        /// the slider value or the launched multiplier. It scales the fuel cost and both reward
        /// amounts.
        /// </summary>
        private int _expeditionMultiplier;

        #endregion


        #region Section: unity callbacks

        private void Awake()
        {
            // Before any data arrives, the animator starts in the idle state at normal speed.
            _animator = GetComponent<Animator>();

            _animator.SetBool(AnimatorKeyExpeditionLaunched, false);
            _animator.SetFloat(AnimatorKeyExpeditionLaunchingSpeed, 1);

            _manager = GameCore.Instance.ExpeditionManager;
            // Subscribed for the window's whole lifetime and removed again in OnDestroy.
            _manager.Changed += OnExpeditionManagerChanged;

            // While the handle is held the count hint is visible and follows the handle's x
            // position; on release it is hidden.
            _multiExpeditionsSlider.pressed.Bind(val =>
            {
                _hintTransform.SetActiveSafe(val);
                _hintTransform.SetPositionX(_multiExpeditionsSlider.handleRect.position.x);
            });
        }
        

        private void OnDestroy()
        {
            // Without this the manager's event would keep calling into a destroyed component.
            _manager.Changed -= OnExpeditionManagerChanged;
        }

        #endregion


        #region Section: public methods

        /// <summary>
        ///     Метод для установки данных об экспедиции. Вынесен в отдельный метод, т.к. данные
        ///     становятся доступны после инициализации View.
        /// </summary>
        public void SetExpeditionRewardData(ExpeditionLineData expeditionRewardData)
        {
            _expeditionRewardData = expeditionRewardData;
            _activeExpeditionData = _manager.GetActiveExpeditionData(expeditionRewardData.LineId);
            // The active data is looked up first because the time-left calculation takes it as
            // input.
            _totalTimeLeft = _manager.CalculateTotalTimeLeft(_activeExpeditionData);

            UpdateUi();
        }


        /// <summary>
        /// Slider callback. The value is cut to an int, so with cost 20 and the slider at 3 the
        /// button shows 60 and the hint shows "3x". The rewards are then recomputed with the new
        /// multiplier.
        /// </summary>
        public void OnExpeditionMultiplierSliderChanged()
        {
            _expeditionMultiplier = (int) _multiExpeditionsSlider.value;
            _textMultiplier.text = _expeditionMultiplier.ToString();
            _buttonFuelCost.text = (_expeditionRewardData.Cost * _expeditionMultiplier).ToString();
            _buttonFuelCost.transform.Blunk();

            _hintTransform.SetPositionX(_multiExpeditionsSlider.handleRect.position.x);
            _hintCountText.text = _multiExpeditionsSlider.value + "x";
            
            
            InitRewards();
        }

        #endregion


        #region Section: private methods
        

        private void UpdateUi()
        {
            IExpeditionUiData expeditionUiData = _manager.GetExpeditionUiData(_expeditionRewardData.LineId);
            _expeditionTvController.Init(expeditionUiData);

            // MaxCountPerPeriod of -1 marks a line with no per-period limit. Such a line shows the
            // resources panel with a multiplier fixed at 1; any other line shows the slider panel.
            bool multiExpeditions = _expeditionRewardData.MaxCountPerPeriod != -1;
            _goPanelResources.SetActive(!multiExpeditions);
            _goPanelMultiExpeditions.SetActive(multiExpeditions);

            if (!multiExpeditions)
            {
                InitResources();
                // Set before InitRewards and InitButton below, because both multiply by it; in the
                // other branch InitMultiExpeditions sets it.
                _expeditionMultiplier = 1;
            }
            else
            {
                InitMultiExpeditions();
            }

            InitRewards();
            InitButton();
            InitAudio();
            _cardsPack.Init(_expeditionRewardData.CardsProbability);
        }


        private void InitResources()
        {
            if (_activeExpeditionData.Launched)
            {
                // Reopening a running expedition jumps to the launched state with the transition
                // played at five times normal speed.
                _animator.SetFloat(AnimatorKeyExpeditionLaunchingSpeed, 5.0f);
                _animator.SetBool(AnimatorKeyExpeditionLaunched, true);

                _textResourcesTitle.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_ExpeditionOrderWindow_Resources_Text_TimeLeft");
                _textTime.text = _manager.CalculateTotalTimeLeftString(_activeExpeditionData);
            }
            else
            {
                _animator.SetBool(AnimatorKeyExpeditionLaunched, false);

                _textResourcesTitle.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_ExpeditionOrderWindow_Resources_Text_Resources");
                // When not launched, the panel shows the line's duration and the fuel cost of a
                // single run.
                _textTime.text = GetExpeditionTime();
                _textFuelCost.text = "x" + _expeditionRewardData.Cost;
            }
        }


        private void InitMultiExpeditions()
        {
            if (!_activeExpeditionData.Launched)
            {
                // Before launch, the remaining launches are counted for the player's current
                // league and the slider is free to move.
                _multiExpeditionsSlider.maxValue = _manager.GetExpeditionLaunchesLeft(
                    _expeditionRewardData.LineId,
                    GameCore.Instance.UserStorage.League
                );

                _expeditionMultiplier = 1;
                _multiExpeditionsSlider.interactable = true;
            }
            else
            {
                // After launch, the count uses the league saved with the active expedition, and
                // the slider is locked at the multiplier it was launched with.
                _multiExpeditionsSlider.maxValue = _manager.GetExpeditionLaunchesLeft(
                    _activeExpeditionData.LineId,
                    _activeExpeditionData.League
                );

                _expeditionMultiplier = _activeExpeditionData.Multiplier;
                _multiExpeditionsSlider.interactable = false;
            }

            // The max is set first so that the value assigned below falls within 1..max.
            _multiExpeditionsSlider.minValue = 1f;
            _multiExpeditionsSlider.value = _expeditionMultiplier;

            _textExpeditionsMin.text = _multiExpeditionsSlider.minValue.ToString();
            _textExpeditionsMax.text = _multiExpeditionsSlider.maxValue.ToString();

            // With only one launch possible the slider is locked and its min drops to 0, so the
            // value 1 puts the handle at the right end instead of on a zero-width range. The min
            // label still shows 1.
            if (_multiExpeditionsSlider.maxValue == 1f)
            {
                _multiExpeditionsSlider.interactable = false;
                _multiExpeditionsSlider.minValue = 0f;
            }
        }

        public void SetMaxCount()
        {
            // Skipped when one launch is the limit, so the locked slider is never moved.
            if (_multiExpeditionsSlider.maxValue == 1f)
            {
                return;
            }
            
            _multiExpeditionsSlider.value = _multiExpeditionsSlider.maxValue;
        }

        public void SetMinCount()
        {
            // Without this guard the slider would go to the min of 0 set for the single-launch
            // case.
            if (_multiExpeditionsSlider.maxValue == 1f)
            {
                return;
            }
            
            _multiExpeditionsSlider.value = _multiExpeditionsSlider.minValue;
        }


        /// <summary>
        /// A single figure is shown when min equals max, otherwise a range. Both ends are scaled:
        /// coins 100 to 150 with multiplier 3 become "300 - 450".
        /// </summary>
        private void InitRewards()
        {
            if (_expeditionRewardData.CoinsMin == _expeditionRewardData.CoinsMax)
            {
                _textCoinsAmount.text = (_expeditionRewardData.CoinsMin * _expeditionMultiplier).ToString();
            }
            else
            {
                _textCoinsAmount.text = _expeditionRewardData.CoinsMin * _expeditionMultiplier + " - " +
                                        _expeditionRewardData.CoinsMax * _expeditionMultiplier;
            }

            if (_expeditionRewardData.CardsMin == _expeditionRewardData.CardsMax)
            {
                _textCardAmount.text = (_expeditionRewardData.CardsMin * _expeditionMultiplier).ToString();
            }
            else
            {
                _textCardAmount.text = _expeditionRewardData.CardsMin * _expeditionMultiplier + " - " +
                                       _expeditionRewardData.CardsMax * _expeditionMultiplier;
            }

            _textCardAmount.transform.Blunk();
            _textCoinsAmount.transform.Blunk();
        }


        private void InitButton()
        {
            // Launched: the button turns into "complete", priced in premium currency by the
            // manager, and the price is hidden once no time is left.
            if (_activeExpeditionData.Launched)
            {
                _buttonText.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_ExpeditionOrderWindow_Button_Complete");
                _buttonBackground.sprite = _spriteButtonComplete;
                _buttonBackground.type = Image.Type.Sliced;
                _buttonCurrency.sprite = _spritePremium;

                _buttonFuelCost.text = _manager.CalculatePremiumCost(_activeExpeditionData).ToString();
                _goFuel.SetActive(false);

                UpdateButtonState(_manager.CalculateTotalTimeLeft(_activeExpeditionData) == 0);
            }
            else
            {
                // Not launched: the button starts the expedition at cost × multiplier fuel, with
                // the price always shown.
                _buttonText.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_ExpeditionOrderWindow_Button_Start");
                _buttonBackground.sprite = _spriteButtonStart;
                _buttonBackground.type = Image.Type.Sliced;
                _buttonCurrency.sprite = _spriteFuel;

                _buttonFuelCost.text = (_expeditionRewardData.Cost * _expeditionMultiplier).ToString();
                _goFuel.SetActive(true);
                UpdateButtonState(false);
            }
        }


        private void InitAudio()
        {
            // The timer loop sound runs only while an expedition is launched.
            if (_activeExpeditionData.Launched)
            {
                _audioSourceTimer.enabled = true;
                _audioSourceTimer.Play();
            }
            else
            {
                _audioSourceTimer.enabled = false;
            }
        }


        private void UpdateButtonState(bool expeditionFinished)
        {
            // A finished expedition hides the cost element; otherwise the cost element is shown.
            if (expeditionFinished)
            {
                _goCost.SetActive(false);
            }
            else
            {
                _goCost.SetActive(true);
            }
        }
        

        private string GetExpeditionTime()
        {
            // Duration is in seconds and is rounded to one decimal of an hour. For example, 1800 s
            // gives 0.5, which goes to the minutes branch as "30 " plus the minutes word. 5400 s
            // gives "1.5 " plus HoursString(1).
            double hours = Math.Round(_expeditionRewardData.Duration / 3600d, 1);
            string time;

            if (hours < 1)
            {
                time = _expeditionRewardData.Duration / 60 + " ";
                time += LanguageManager.Instance.GetTextValue("Menu_Expeditions_Expedition_Time_Text_Minutes");
            }
            else
            {
                time = hours + " ";
                time += HoursString((int) hours);
            }

            return time;
        }


        /// <summary>
        /// Picks one of three localized plural forms. The form for 1 is used only for exactly 1,
        /// and the second form covers 2 to 4. Every other count, including 0, 11 and 21, uses the
        /// third form.
        /// </summary>
        public static string HoursString(int hours)
        {
            string keyHours = null;

            if (hours == 1)
            {
                keyHours = "Hours_One";
            }
            else if (hours >= 2 && hours <= 4)
            {
                keyHours = "Hours_Two_Four";
            }
            else
            {
                keyHours = "Hours_Five_More";
            }

            return LanguageManager.Instance.GetTextValue(keyHours);
        }

        #endregion


        #region Section: callbacks

        private void OnExpeditionManagerChanged(object sender, ExpeditionManagerEventArgs e)
        {
            // Only three event types are handled; any other type is ignored.
            switch (e.EventType)
            {
                case ExpeditionManagerEventType.CompleteTimeUpdated:
                    OnSecondPassed(e);
                    break;

                case ExpeditionManagerEventType.ActiveExpeditionStarted:
                    OnExpeditionStarted(e);
                    break;

                case ExpeditionManagerEventType.StartPickReward:
                    OnExpeditionFinished(e);
                    break;
            }
        }


        /// <summary>
        /// The manager ticks every expedition, so only ticks for this window's launched line update
        /// the time, the premium cost and the button state.
        /// </summary>
        private void OnSecondPassed(ExpeditionManagerEventArgs e)
        {
            // Если экспедиции ещё не запущенна для UI данных, то не трогаем её окно.
            // Таймер для всех экспедиций обновляется меджером, значит нужно проверить,
            // относится ли ивент к нам.
            if (!_activeExpeditionData.Launched || e.ActiveProcessData.LineId != _expeditionRewardData.LineId)
            {
                return;
            }

            _textTime.text = e.TotalTimeLeftString;
            _totalTimeLeft = e.TotalSecondsLeft;
            _buttonFuelCost.text = _manager.CalculatePremiumCost(_activeExpeditionData).ToString();
            UpdateButtonState(_totalTimeLeft == 0);
        }


        private void OnExpeditionStarted(ExpeditionManagerEventArgs e)
        {
            // Если запуск произошёл не с этим окном - игнорируем
            if (!e.ActiveProcessData.Launched || _expeditionRewardData == null || e.ActiveProcessData.LineId != _expeditionRewardData.LineId)
            {
                return;
            }

            // Storing the manager's data makes later ticks and the button treat this line as
            // launched.
            _activeExpeditionData = e.ActiveProcessData;

            // The launch transition plays at normal speed here, unlike the fast replay when a
            // running expedition is reopened; its animation event then calls
            // AnimationExpeditionLaunched.
            _animator.SetFloat(AnimatorKeyExpeditionLaunchingSpeed, 1.0f);
            _animator.SetBool(AnimatorKeyExpeditionLaunched, true);

            // Tutor
            if (Tutor.Tutor.isTutorActive)
            {
                Tutor.Tutor.instance.SendTutorCustomMessage("expedition_started");
            }
        }


        private void OnExpeditionFinished(ExpeditionManagerEventArgs e)
        {
            if (e.ActiveProcessData.LineId != _activeExpeditionData.LineId)
                return;

            // Marks the finished flag on the data object carried by the event, then returns the
            // animator to idle and rebuilds the resources panel and button.
            e.ActiveProcessData.Finished = true;
            _animator.SetBool(AnimatorKeyExpeditionLaunched, false);
            InitResources();
            InitButton();
        }

        private void OnClosed(ExpeditionOrderWindowEventArgs e)
        {
            var handler = Closed;
            if (handler != null) handler(this, e);
        }

        public void Close()
        {
            // Listeners are notified first, then the close is logged for this line.
            OnClosed(new ExpeditionOrderWindowEventArgs());
            GameCore.Instance.Analytics.LogCloseExpeditionInfo(_expeditionRewardData.LineId);
        }

        public void OnButtonOkClicked()
        {
            // Если мы запускаем экспедицию
            if (!_activeExpeditionData.Launched)
            {
                // Compares the full order cost with the player's oil. With cost 20 × 3 = 60 and 45
                // oil, the shop popup opens and is given 60, not the shortfall.
                if (_expeditionRewardData.Cost * _expeditionMultiplier > GameCore.Instance.UserStorage.Oil)
                {
                    GameCore.Instance.Analytics.AddCallPlace("ExpeditionOrder");
                    
                    GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(
                        new PopupSingleShopInitArgs(
                            ProductTypeEnum.Oil,
                            true,
                            (uint)(_expeditionRewardData.Cost * _expeditionMultiplier)
                        ),
                        false
                    );
                }
                else
                {
                    // Начинаем экспедицию
                    MessageManager.Instance.SendMessage(
                        MessageTypeEnum.LaunchExpedition,
                        SendingMessageData.CreateLaunchExpeditionData(
                            _expeditionRewardData.LineId,
                            _expeditionMultiplier
                        )
                    );
                    SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonStart);

                    // Запускаем таймер
                    _audioSourceTimer.enabled = true;
                    _audioSourceTimer.Play();

                    // A zero-duration line is logged as an immediate expedition with its
                    // multiplier; any other line is logged as a plain start.
                    if (_expeditionRewardData.Duration == 0)
                    {
                        GameCore.Instance.Analytics.LogExpeditionImmediate(_expeditionRewardData.LineId, _expeditionMultiplier);
                    }
                    else
                    {
                        GameCore.Instance.Analytics.LogExpeditionStart(_expeditionRewardData.LineId);
                    }
                }
            }
            // если мы завершаем экспедицию
            else
            {
                // The completion sound plays and the timer sound stops only when the manager
                // reports that the speed-up succeeded.
                if (_totalTimeLeft >= 0 && _manager.SpeedUpExpedition(_activeExpeditionData.InternalId))
                {
                    SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonComplete);
                    _audioSourceTimer.enabled = false;
                }
            }
        }


        // Эта функция запускается по событию animator'а
        private void AnimationExpeditionLaunched()
        {
            // Runs at the launch animation's event: it refreshes the time from the manager, hides
            // the fuel icon, switches the title to time left and rebuilds the button for the
            // launched state.
            _textTime.text = _manager.CalculateTotalTimeLeftString(_activeExpeditionData);
            _totalTimeLeft = _manager.CalculateTotalTimeLeft(_activeExpeditionData);
            _goFuel.SetActive(false);

            _textResourcesTitle.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_ExpeditionOrderWindow_Resources_Text_TimeLeft");
            InitButton();
        }


        /// <summary>
        /// Runs at the stop animation's event: it restores the resources title and rebuilds the
        /// button.
        /// </summary>
        private void AnimationExpeditionStopped()
        {
            _textResourcesTitle.text = LanguageManager.Instance.GetTextValue("Menu_Expeditions_ExpeditionOrderWindow_Resources_Text_Resources");
            InitButton();
        }

        #endregion
    }

    /// <summary>
    /// Carries no data; it only marks that the window was closed.
    /// </summary>
    public class ExpeditionOrderWindowEventArgs : EventArgs
    {
    }
}
