/*
 * Percentage label that follows the health bar. HealthController shows and hides it through
 * Animator triggers, moves it to a world position on each tween step and writes the value as text.
 * It switches to a low-HP colour when the bar reaches half.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.BattleEnd
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class HealthLeft : MonoBehaviour
    {
        [SerializeField] private Color _lowHpColor;

        private RectTransform _rectTransform;
        private TextMeshProUGUI _text;
        private Animator _animator;
        /// <summary>
        /// Trigger names must match parameters in the attached Animator controller.
        /// </summary>
        private const string AnimatorShowKey = "Show";
        private const string AnimatorHideKey = "Hide";

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _animator = GetComponent<Animator>();
            _text = GetComponent<TextMeshProUGUI>();
        }

        public void Show()
        {
            _animator.SetTrigger(AnimatorShowKey);
        }

        public void Hide()
        {
            _animator.SetTrigger(AnimatorHideKey);
        }
        
        public void SetWorldPos(Vector3 newPos)
        {
            _rectTransform.position = newPos;
        }

        public void SetHpValue(int value)
        {
            // Example: 37 gives "37%".
            _text.text = value + "%";
        }

        public void SetLowHpColor()
        {
            _text.color = _lowHpColor;
        }
    }
}
