/*
 * Implements a two-state toggle. SetState applies a state at once: it swaps the sprite, snaps the
 * knob to a pivot and raises no event. OnClick flips the state, swaps the sprite, tweens the knob
 * to the matching pivot over 0.2 s, fires the animator's "Click" trigger and invokes _onChanged
 * with the new value. Both methods use references cached in Awake, so Awake must have run first.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.Options
{
    /// <summary>
    /// A concrete subclass of the generic UnityEvent&lt;bool&gt; lets Unity serialize the bool
    /// event and show it in the inspector.
    /// </summary>
    [Serializable]
    public class SwitchEvent : UnityEvent<bool>
    {
    }

    public class Switch : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Image _imageButton;
        
        [Header("Pivots")]
        [SerializeField] private RectTransform _leftPivot;
        [SerializeField] private RectTransform _rightPivot;
 
        [Header("Data")] 
        [SerializeField] private Sprite _spriteButtonOff;
        [SerializeField] private Sprite _spriteButtonOn;
        [SerializeField] private SwitchEvent _onChanged;

        private RectTransform _rectTransformButton;

        // Data
        private bool _state;

        private Animator _animator;
        private const string AnimatorKeyButtonClick = "Click";


        private void Awake()
        {
            _rectTransformButton = _imageButton.rectTransform;
            _animator = GetComponent<Animator>();
        }

        public void SetState(bool state)
        {
            _state = state;
            UpdateUi();
            // The state is true on the right pivot and false on the left pivot.
            _rectTransformButton.localPosition = _state ? _rightPivot.localPosition : _leftPivot.localPosition;
        }

        public bool GetState()
        {
            return _state;
        }

        public void OnClick()
        {
            _state = !_state;
            
            UpdateUi();
            MoveButton();
            
            OnChanged();
        }

        private void UpdateUi()
        {
            _imageButton.sprite = _state ? _spriteButtonOn : _spriteButtonOff;
        }

        private void MoveButton()
        {
            var v = _state ? _rightPivot.localPosition : _leftPivot.localPosition;
            // Tweens carry the GameObject as their id, so this stops a tween still running from an
            // earlier click before the new one starts.
            DOTween.Kill(gameObject);
            DOTween.To(() => _rectTransformButton.localPosition, x => _rectTransformButton.localPosition = x, v, 0.2f).SetId(gameObject);
            _animator.SetTrigger(AnimatorKeyButtonClick);
        }

        private void OnChanged()
        {
            var handler = _onChanged;
            if (handler != null) handler.Invoke(_state);
        }

    }
}
