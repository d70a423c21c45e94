/*
 * Shows one card stat row in the upgrade popup and counts its value up to the upgraded value.
 * SetData fills the caption, value, units and icon, and works out the target as current value plus
 * upgrade delta. Open stores the count duration and fires the animator's Open trigger. OnOpened
 * tweens the shown number to the target, and on completion OnUpgraded marks the row done, reveals
 * the delta and raises Upraded. Tweens carry this GameObject as their id, so DOTween.Kill on the
 * GameObject stops the count.
 */
using System;

namespace Assets.Scripts.UI_new.Popups.UpgradeCard
{
    using DG.Tweening;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    using Scripts.UI_new.Popups.CardInfo;

    public class DataField : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private TextMeshProUGUI _textFieldName;
        [SerializeField]
        private TextMeshProUGUI _textFieldValue;
        [SerializeField]
        private TextMeshProUGUI _textFieldDelta;
        [SerializeField]
        private TextMeshProUGUI _measurementUnits;

        /// <summary>
        /// Raised once the count finishes or is skipped, with this row as sender and null args; the
        /// popup listens to it to open the next row.
        /// </summary>
        public event EventHandler Upraded;

        /// <summary>
        /// Set by SetData; IsUpgraded is set only in OnUpgraded, and the popup reads it to find the
        /// next row still to count.
        /// </summary>
        public bool IsActive;
        public bool IsUpgraded;

        private float _fieldValue;
        private float _fieldDelta;
        private float _totalValue;

        private CardInfoDataStorage.Parameter _parameters;

        private Animator _animator;
        /// <summary>
        /// Stays null until OnOpened starts the count, which lets InstantlyUpgrade tell whether
        /// counting has begun.
        /// </summary>
        private Tweener _tweener;

        /// <summary>
        /// Duration of the count, taken from Open or cut to 0.1 s by InstantlyUpgrade before the
        /// count starts.
        /// </summary>
        private float _upgradeTime;
        private bool _instantlyUpgrade;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            IsActive = false;
            IsUpgraded = false;
        }

        public void SetData(CardInfoDataStorage.Parameter parameters)
        {
            IsActive = true;
            _parameters = parameters;
            UpdateUi();
        }

        public void Open(float openSpeed, float upgradeTime)
        {
            _upgradeTime = upgradeTime;
            _animator.SetFloat("Speed", openSpeed);
            _animator.SetTrigger("Open");
        }

        /// <summary>
        /// Before the count starts, this only speeds the open animation threefold and shortens the
        /// coming count to 0.1 s; once it runs, the tween is stopped and the row finishes at once.
        /// </summary>
        public void InstantlyUpgrade()
        {
            if (_tweener == null)
            {
                _animator.SetFloat("Speed", 3f);
                _upgradeTime = 0.1f;
            }
            else
            {
                // Passing false stops the tween without jumping it to its end value.
                DOTween.Kill(this.gameObject, false);
                this.OnUpgraded();
            }
        }

        private void OnOpened()
        {
            // Counts _fieldValue toward _totalValue over _upgradeTime seconds. With no
            // NumericUpgrade, _totalValue equals the current value and the count holds still.
            _tweener = DOTween.To(() => _fieldValue,
                                     (x) => _fieldValue = x,
                                     _totalValue,
                                     _upgradeTime)
                                             .OnUpdate(OnValueChanged)
                                             .OnComplete(OnUpgraded)
                                             .SetId(gameObject);
        }

        private void UpdateUi()
        {
            if (_parameters != null)
            {
                gameObject.SetActive(true);
                _textFieldName.text = _parameters.CaptionText;

                // float.Parse uses the current culture and throws FormatException if the text is
                // not a number.
                _fieldValue = float.Parse(_parameters.NumericValue);
                _textFieldValue.text = _parameters.NumericValue;

                // The short unit is preferred when present; the leading space separates it from
                // the number.
                if (string.IsNullOrEmpty(_parameters.MeasureUnitsShort))
                {
                    _measurementUnits.text = " " + _parameters.MeasureUnits;
                }
                else
                {
                    _measurementUnits.text = " " + _parameters.MeasureUnitsShort;
                }

                if (_parameters.IconSprite != null)
                {
                    _icon.sprite = _parameters.IconSprite;
                }
                else
                {
                    // With no sprite the Image component is hidden.
                    _icon.enabled = false;
                }

                // Example: NumericValue "100" and NumericUpgrade "15" give _fieldValue 100,
                // _fieldDelta 15 and _totalValue 115; the delta text stays empty until RevealDelta
                // fills it.
                if (!string.IsNullOrEmpty(_parameters.NumericUpgrade))
                {
                    _fieldDelta = float.Parse(_parameters.NumericUpgrade);
                    _textFieldDelta.enabled = true;
                    _textFieldDelta.text = string.Empty;
                    _totalValue = _fieldValue + _fieldDelta;
                }
                else
                {
                    _textFieldDelta.enabled = false;
                    _totalValue = _fieldValue;
                }
            }
        }

        private void OnValueChanged()
        {
            // Integral stats are shown truncated by the int cast, so 114.7 shows as "114"; the
            // rest use the per-ID formatting.
            _textFieldValue.text = _parameters.integral ? ((int)_fieldValue).ToString() 
                : _fieldValue.ToStringWithSpecialAccuracy(_parameters.ID);
        }

        private void RevealDelta()
        {
            // The delta uses the same per-ID formatting as the value; the punch then scales it by
            // 0.1 on each axis for 0.6 s with 4 vibrations.
            _textFieldDelta.text = _fieldDelta.ToStringWithSpecialAccuracy(_parameters.ID, true);
            _textFieldDelta.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.6f, 4);
        }

        private void OnUpgraded()
        {
            IsUpgraded = true;
            // Stops any tween still registered under this GameObject's id before the delta is
            // revealed.
            DOTween.Kill(this.gameObject, false);
            RevealDelta();
            if (Upraded != null)
            {
                Upraded.Invoke(this, null);
            }
        }
    }
}
