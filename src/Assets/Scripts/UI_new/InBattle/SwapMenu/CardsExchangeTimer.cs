/*
 * Shows the card exchange countdown. PlayTickAnimation stores the start seconds and the tick count
 * and sets the Tick animator flag. Each OnSecondPassed call then lowers the shown seconds and
 * bounces the text, except on the call that reaches the last tick.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.InBattle.SwapMenu
{
    public class CardsExchangeTimer : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private Animator _animatorText;

        [SerializeField] private TextMeshProUGUI _textSecondsLeft;

        private const string AnimatorKeyTick = "Tick";
        private const string AnimatorTextKeyBounce = "Bounce";


        private int _totalTicks;
        private int _currenTick;
        private int _secondsLeft;

        public void PlayTickAnimation(int ticks, int timerStart)
        {
            _secondsLeft = timerStart;
            _textSecondsLeft.text = _secondsLeft.ToString();

            _totalTicks = ticks;
            // Counting starts at 1, so with 5 ticks the fourth OnSecondPassed call reaches the
            // last tick and skips the bounce.
            _currenTick = 1;

            _animator.SetBool(AnimatorKeyTick, true);
        }
        
        public void StopTickAnimation()
        {
        }

        public void OnSecondPassed()
        {
            if (_textSecondsLeft == null) return;

            _currenTick++;
            _secondsLeft--;
            // The shown seconds are clamped at zero if more calls arrive than the start value
            // allows.
            if (_secondsLeft < 0) _secondsLeft = 0;
            _textSecondsLeft.text = _secondsLeft.ToString();
            
            if (_currenTick == _totalTicks)
            {
                StopTickAnimation();
            }
            else
            {
                BounceValue();
            }
        }

        private void BounceValue()
        {
            _animatorText.SetTrigger(AnimatorTextKeyBounce);
        }
    }
}
