/*
 * Animates a fill image showing how much of a card's cost the current oil still lacks, and reports
 * when the fill drains to zero. SetCardCost and each relevant oil change compute a target of 1 -
 * oil / cost plus a per-step increment, and FixedUpdate moves the fill toward it in about 0.2 s.
 * Deactivate pauses the bar while a card is held, and Activate leaves it idle until the next
 * target is set. Init must run first, since it stores the battle manager and the step count.
 */
using System;
using Assets.Scripts.BattleSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.Cards.ProgressBar
{
    public class ProgressBarController:MonoBehaviour, IProgressBarController
    {
        #region VARIABLES

        [SerializeField]
        private Image _imageProgressBar;

        public event EventHandler<ProgressBarControllerEventArgs> Changed;

        private BattleManager _battleManager;
        private float _targetPogressAmount;
        private bool _canUpdateProgressBar;
        private float _step;

        /// <summary>
        /// Number of fixed updates one animation takes, computed in Init.
        /// </summary>
        private float _stepsCount;

        private int _cardCost;
        // time of ProgressBar fill in sec
        private const float ProgressBarUpdatingTime = 0.2f;

        // neded to stop pregressbar during card move to battle
        private bool _isActive = false;
        #endregion
        public ProgressBarController()
        {
            
        }

        public void Init()
        {
            _battleManager = GameCore.Instance.BattleManager;
            // With a fixed step of 0.02 s, this gives 10 steps.
            _stepsCount = ProgressBarUpdatingTime / Time.fixedDeltaTime;

            _imageProgressBar.fillAmount = 0;
            
            _isActive = true;

            BattleOiler.OilChanged_subscription -= OnBattleOilChanged;
            BattleOiler.OilChanged_subscription += OnBattleOilChanged;
        }

        public void Activate() {

            // Stops any running animation; a new target has to come from an oil change or
            // SetCardCost.
            _canUpdateProgressBar = false;
            _isActive = true;

        }

        public void Deactivate() {

            _isActive = false;
        }

        void OnDestroy() {

            BattleOiler.OilChanged_subscription -= OnBattleOilChanged;
        }

        private void FixedUpdate()
        {
            UpdateProgressBar();
        }

        public void SetCardCost(int cost)
        {
            _cardCost = cost;
            StartProgressBarUpdating();
        }

        public void UpdateProgressBar()
        {
            // Idle while paused, out of combat, or already at the target.
            if (!_isActive || !_battleManager.CombatActive || !_canUpdateProgressBar) return;
            float delta = _targetPogressAmount - _imageProgressBar.fillAmount;
            float d = Mathf.Abs(delta);
            float fill = 0;

            // Within 0.01 of the target the animation stops; a target of zero also snaps the fill
            // to 0 and raises Filled.
            if (d <= 0.01f)
            {
                _canUpdateProgressBar = false;
                if (_targetPogressAmount <= 0)
                {
                    _imageProgressBar.fillAmount = 0;
                    OnChanged(new ProgressBarControllerEventArgs(ProgressBarControllerEventTypeEnum.Filled));
                }
                return;
            }

            // Moves a full step, or only the remaining gap when that is smaller, so the fill does
            // not overshoot.
            if (d >= Mathf.Abs(_step))
            {
                fill = _step;
            }
            else
            {
                fill = delta;
            }

            _imageProgressBar.fillAmount += fill;

            // Reaching 0.01 or below mid-animation also counts as empty.
            if (_imageProgressBar.fillAmount <= 0.01f)

            {
                _imageProgressBar.fillAmount = 0;
                _canUpdateProgressBar = false;
                OnChanged(new ProgressBarControllerEventArgs(ProgressBarControllerEventTypeEnum.Filled));
            }
        }

        private bool NeedToUpdateProgressbar(int oilValue)
        {
            // Restarts when oil is below cost or the bar is not yet empty; an empty bar with
            // enough oil stays untouched.
            return oilValue < _cardCost
                || _imageProgressBar.fillAmount != 0;
        }

        private void StartProgressBarUpdating()
        {
            // Simplifies to 1 - oil / cost: cost 4 with oil 1 gives 0.75, and oil at or above cost
            // gives 0 or less, which is clamped to 0. Oil 0 makes the ratio infinite and the
            // target 1.
            _targetPogressAmount = (100 - 100 / ((float)_cardCost/(float)BattleOiler.Value)) / 100;

            if (_targetPogressAmount < 0)
                _targetPogressAmount = 0;
            float delta = _targetPogressAmount - _imageProgressBar.fillAmount;
            // Spread evenly over _stepsCount fixed updates.
            _step = delta / _stepsCount;

            _canUpdateProgressBar = true;
        }

        private void OnChanged(ProgressBarControllerEventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        public void OnBattleOilChanged(int oilValue)
        {
            if (NeedToUpdateProgressbar(oilValue))
            {
                StartProgressBarUpdating();
            }
        }
    }
}
