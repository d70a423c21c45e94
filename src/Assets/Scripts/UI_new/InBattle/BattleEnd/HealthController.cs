/*
 * Animates a health bar from its current percentage to a target. It tweens a 0–100 slider value
 * with DOTween and resizes this object's RectTransform, which acts as a mask over a separate
 * masked object, to the matching width. UpdateHealth first resyncs cached geometry (masked object
 * size, border width, shift, positions), then starts a tween. The tween's per-frame callback
 * resizes the mask and moves the HealthLeft label, and its completion hides the label. Listeners
 * get HalfHpLeft once when the value first reaches 50 or less, HpIsOver once at exactly 0, and
 * Completed at the end, each tagged with whether this is the player's bar.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.BattleEnd
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Image))]
    public class HealthController : MonoBehaviour
    {
        /// <summary>
        /// Raised with HalfHpLeft, HpIsOver or Completed; subscribers tell the two bars apart
        /// through IsPlayer.
        /// </summary>
        public event EventHandler<HealthControllerEventArgs> Changed;

        [Header("General")]
        [SerializeField] private bool _isPlayer;
        [SerializeField] private RectTransform _maskedObject;

        [Header("Colors")]
        [SerializeField] private Image _imageConture;
        [SerializeField] private Color _lowHpColor;
        
        [Header("FX")] 
        [SerializeField] private GameObject _defaultFx;
        [SerializeField] private GameObject _lowHpFx;

        [Header("Hp left")]
        [SerializeField] private RectTransform _hpLeftPivot;
        [SerializeField] private HealthLeft _hpLeft;

        [Header("Slider parameters")]
        [SerializeField] private Vector2 _maskedObjectShift;
        [SerializeField, Range(0f, 200f)] private float _bordersWidth;
        /// <summary>
        /// Current fill in percent; the tween drives it and UpdateMask turns it into the mask
        /// width.
        /// </summary>
        [SerializeField, Range(0f, 100f)] private float _sliderValue;

        private float _sliderPreviousValue;
        private RectTransform _mask;
        private float _maxWidth;
        private bool _halfHpLeftEventRaised;
        private bool _hpIsOverEventRaised;
        private Vector2 _previousMaskedObjectSize;
        private float _previousBorderWidth;
        private bool _borderWidthChanged;
        private Vector2 _previousMaskedObjectShift;
        private bool _maskedObjectShoftChanged;
        private Vector2 _maskedObjectPos = Vector2.zero;
        private Vector2 _maskedObjectTotalPos => _maskedObjectPos + _maskedObjectShift;
        private float _currentHealthUpdateTime = _defaultHealthUpdateTime;
        private const float _defaultHealthUpdateTime = 1f;
        private const float _highSpeedtHealthUpdateTime = 0.1f;
        private float _percentTo;
        private bool _updateIsRunning;

        private void Awake()
        {
            // Runs in edit mode too because of ExecuteInEditMode. The mask starts as wide as the
            // masked object and the slider at 100, so the bar begins full.
            _mask = GetComponent<RectTransform>();
            _mask.sizeDelta = _maskedObject.sizeDelta;
            _sliderValue = 100;
        }

        public void UpdateHealth(float percentTo)
        {
            // A target of 100 (within 0.001) skips the tween and raises Completed at once, without
            // showing the label.
            if (Mathf.Abs(percentTo - 100f) < 0.001f)
            {
                OnHealthUpdateComplete();
                return;
            }

            // Geometry is resynced before each animation because sizes, borders and shift may have
            // changed since the last one. The order matters: UpdateBordersWidth overrides the
            // _maxWidth set by UpdateMaskMaxSize, and the later steps read the flags these set.
            UpdateMaskMaxSize();
            UpdateBordersWidth();
            CheckMaskedObjectShift();
            UpdateMaskPos();
            UpdateMask();

            // Flags are cleared so the threshold events can fire again during this animation.
            _halfHpLeftEventRaised = false;
            _hpIsOverEventRaised = false;
            _percentTo = percentTo;
            _hpLeft.Show();
            _defaultFx.SetActive(true);
            StartDoTween();
        }

        public void IncreaseSpeed()
        {
            // DOTween.timeScale is global, so this speeds up every tween, not only this bar;
            // OnDestroy puts it back to 1.
            DOTween.timeScale = 3f;
        }

        private void OnDestroy()
        {
            DOTween.timeScale = 1f;
        }

        private void StartDoTween()
        {
            _updateIsRunning = true;
            // Tweens carry this GameObject as their id, so a previous animation still running is
            // stopped before the new one starts from wherever _sliderValue stopped.
            DOTween.Kill(gameObject);
            // Tweens _sliderValue to _percentTo over _currentHealthUpdateTime seconds (1 by
            // default, scaled by DOTween.timeScale).
            DOTween
                .To(() => _sliderValue,
                    x => _sliderValue = x, _percentTo,
                    _currentHealthUpdateTime)
                .SetEase(Ease.OutSine)
                .OnUpdate(OnDoTweenUpdate)
                .OnComplete(OnHealthUpdateComplete)
                .SetId(gameObject);
        }

        private void UpdateMaskMaxSize()
        {
            if (_previousMaskedObjectSize != _maskedObject.sizeDelta)
            {
                _mask.sizeDelta = new Vector2(_mask.sizeDelta.x, _maskedObject.sizeDelta.y);
                _maxWidth = _maskedObject.sizeDelta.x;
                _previousMaskedObjectSize = _maskedObject.sizeDelta;
            }
        }

        private void UpdateBordersWidth()
        {
            if (_previousBorderWidth != _bordersWidth)
            {
                // Borders are taken off the usable width, clamped at zero, and the masked object
                // is moved left by half of them. Example: width 400 and borders 40 give _maxWidth
                // 360 and a position of (-20, 0).
                _maxWidth = _maskedObject.sizeDelta.x - _bordersWidth;
                _maxWidth = _maxWidth < 0f ? 0f : _maxWidth;
                _maskedObjectPos = new Vector2(-_bordersWidth / 2, 0f);
                _previousBorderWidth = _bordersWidth;
                _borderWidthChanged = true;
            }
        }

        private void CheckMaskedObjectShift()
        {
            if (_previousMaskedObjectShift != _maskedObjectShift)
            {
                _previousMaskedObjectShift = _maskedObjectShift;
                _maskedObjectShoftChanged = true;
            }
        }

        private void UpdateMaskPos()
        {
            if (_maskedObject.anchoredPosition != _maskedObjectTotalPos ||
                _borderWidthChanged || _maskedObjectShoftChanged)
            {
                // The mask moves by the same offset the masked object is moved back. Example:
                // masked object at (0, 0) and total position (-20, 0) move the mask 20 right and
                // put the masked object at (-20, 0).
                _mask.anchoredPosition += _maskedObject.anchoredPosition - _maskedObjectTotalPos;
                _maskedObject.anchoredPosition = _maskedObjectTotalPos;
            }
        }

        private void UpdateMask()
        {
            if (_sliderPreviousValue != _sliderValue || _borderWidthChanged)
            {
                // Width is a linear share of _maxWidth: with _maxWidth 360 and _sliderValue 50 the
                // mask becomes 180 wide.
                _mask.sizeDelta = new Vector2(_maxWidth / 100 * _sliderValue, _mask.sizeDelta.y);
                _sliderPreviousValue = _sliderValue;
                if (_sliderValue <= 50 && !_halfHpLeftEventRaised)
                {
                    _halfHpLeftEventRaised = true;
                    _imageConture.color = _lowHpColor;
                    _hpLeft.SetLowHpColor();
                    _defaultFx.SetActive(false);
                    _lowHpFx.SetActive(true);
                    OnChanged(new HealthControllerEventArgs(HealthControllerEventTypeEnum.HalfHpLeft, _isPlayer));
                }
                
                // Needs _sliderValue to be exactly 0, not merely close to it.
                if(_sliderValue == 0 && !_hpIsOverEventRaised)
                {
                    _hpIsOverEventRaised = true;
                    OnChanged(new HealthControllerEventArgs(HealthControllerEventTypeEnum.HpIsOver, _isPlayer));
                }
            }
        }

        private void OnDoTweenUpdate()
        {
            UpdateMask();
            UpdateHpLeft();
        }

        private void UpdateHpLeft()
        {
            // The cast truncates, so 37.9 shows as 37%.
            _hpLeft.SetHpValue((int) _sliderValue);
            _hpLeft.SetWorldPos(_hpLeftPivot.position);
        }
        
        private void OnHealthUpdateComplete()
        {
            _hpLeft.Hide();
            OnChanged(new HealthControllerEventArgs(HealthControllerEventTypeEnum.Completed, _isPlayer));
        }

        private void OnChanged(HealthControllerEventArgs e) => Changed?.Invoke(this, e);
    }

    public class HealthControllerEventArgs : EventArgs
    {
        public readonly HealthControllerEventTypeEnum EventType;
        public readonly bool IsPlayer;

        public HealthControllerEventArgs(HealthControllerEventTypeEnum eventType, bool isPlayer)
        {
            EventType = eventType;
            IsPlayer = isPlayer;
        }
    }
}
