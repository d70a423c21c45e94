using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.Timer
{
    /// <summary>
    /// The battle timer controller.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class BattleTimerController : MonoBehaviour, IBattleTimerController
    {
        #region Editor

        /// <summary>
        /// Shows the combat clock from server ticks: 1800 main ticks, then 600 extra ticks. Ten
        /// ticks are shown as one second.
        /// </summary>
        [UnityEngine.Header("UI")]
        [SerializeField]
        private Text _labelTimer;

        [SerializeField]
        private Image _clockBack;

        [SerializeField]
        private Image _back;

        [SerializeField]
        private Image _shine;

        [SerializeField]
        private Image _conture;

        #endregion

        #region Public properties
        /// <summary>
        /// Determines current fight interval
        /// </summary>
        public bool IsMainTime { get; private set; }

        /// <summary>
        /// Main time left
        /// </summary>
        public int MainTimeLeft => CombatTicks - _currentTick;

        /// <summary>
        /// Additional time left
        /// </summary>
        public int AdditionalTimeLeft => AdditionalTicks - _currentTick + CombatTicks;
        #endregion

        #region Private fields

        /// <summary>
        /// The combat ticks.
        /// </summary>
        private const int CombatTicks = 1800;

        /// <summary>
        /// The additional ticks.
        /// </summary>
        private const int AdditionalTicks = 600;

        /// <summary>
        /// Current Tick
        /// Synchronized with server
        /// </summary>
        private int _currentTick;

        private Animator _animator;

        private const string AnimatorTickKey = "TimerRunning";

        private bool _timerStarted;

        #endregion

        #region Updators

        /// <summary>
        /// The start.
        /// </summary>
        private void Start()
        {
            _animator = GetComponent<Animator>();
            _currentTick = 0;
            IsMainTime = true;
            SetTimer();
            CheckState();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Set current tick on timer
        /// </summary>
        /// <param name="currentTick">
        /// The current tick.
        /// </param>
        public void SetCurrentTick(int currentTick)
        {
            _currentTick = currentTick;
            SetTimer();
            CheckState();
            PlayTickAnimation();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// The play tick animation.
        /// </summary>
        private void PlayTickAnimation()
        {
            _animator.SetTrigger(AnimatorTickKey);
        }

        /// <summary>
        /// The set timer.
        /// </summary>
        private void SetTimer()
        {
            var timer = 0;
            if (IsMainTime)
            {
                timer = MainTimeLeft / 10;
            }
            else
            {
                timer = AdditionalTimeLeft / 10;
            }

            // Past the end of extra time the label keeps its last value instead of showing
            // negative time.
            if (timer < 0)
            {
                return;
            }

            _labelTimer.text = Helper.ConvertSecondsToTimeString(timer);
        }

        /// <summary>
        /// The check state.
        /// </summary>
        private void CheckState()
        {
            if (IsMainTime)
            {
                // The switch happens only once the tick passes 1800; at exactly 1800 main time
                // still shows 0.
                if (_currentTick > CombatTicks)
                {
                    _labelTimer.color = Color.HSVToRGB(0f, 255f, 255f);
                    IsMainTime = false;
                }
            }
            else
            {
                // A tick below 1800 from the server moves the display back to main time.
                if (_currentTick < CombatTicks)
                {
                    _labelTimer.color = Color.HSVToRGB(0f, 0f, 255f);
                    IsMainTime = true;
                }
            }
        }
        #endregion
    }
}
