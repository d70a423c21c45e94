/*
 * Fills one row of the card information popup from a single parameter and passes the row's info
 * button press back to the popup that built it. The popup calls Init for each row and passes
 * itself in, so OnInfoButtonClicked can report which parameter ID was pressed. That ID is the only
 * state kept between the two calls.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.CardInfo
{
    public class Field : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private TextMeshProUGUI _txtTitle;
        [SerializeField] private Image _imgIcon;
        [SerializeField] private TextMeshProUGUI _txtTextValue;
        [SerializeField] private TextMeshProUGUI _txtNumericValue;
        [SerializeField] private TextMeshProUGUI _txtNumericUpgrade;
        [SerializeField] private TextMeshProUGUI _txtMeasureUnits;
        [SerializeField] private Button _infoButton;

        /// <summary>
        /// Kept from the last Init so the click handler can tell the popup which parameter this row
        /// shows.
        /// </summary>
        private CardInfoDataStorage.ParameterIDs _parameterID;
        private PopupCardsInformation _popupCardsInformation;

        /// <summary>
        /// Each piece is decided separately: a null icon disables the image, and an empty or null
        /// text hides its text object. The upgrade text appears only when upgrade is true and the
        /// parameter has a non-empty upgrade value. Only the row itself and the upgrade text are
        /// switched on here; the icon and the other texts are only ever disabled or hidden.
        /// </summary>
        public void Init(PopupCardsInformation caller, CardInfoDataStorage.Parameter parameter, bool upgrade, bool needInfoButton)
        {
            gameObject.SetActive(true);
            _infoButton.gameObject.SetActive(needInfoButton);

            _popupCardsInformation = caller;
            _parameterID = parameter.ID;
            _txtTitle.text = parameter.CaptionText;
            if(parameter.IconSprite != null)
            {
                _imgIcon.sprite = parameter.IconSprite;
            }
            else
            {
                _imgIcon.enabled = false;
            }
            
            if(!string.IsNullOrEmpty(parameter.TextValue))
            {
                _txtTextValue.text = parameter.TextValue;
            }
            else
            {
                _txtTextValue.gameObject.SetActive(false);
            }
            
            if(!string.IsNullOrEmpty(parameter.NumericValue))
            {
                _txtNumericValue.text = parameter.NumericValue;
            }
            else
            {
                _txtNumericValue.gameObject.SetActive(false);
            }

            if(upgrade && !string.IsNullOrEmpty(parameter.NumericUpgrade))
            {
                _txtNumericUpgrade.gameObject.SetActive(true);
                _txtNumericUpgrade.text = parameter.NumericUpgrade;
            }
            else
            {
                _txtNumericUpgrade.gameObject.SetActive(false);
            }
            
            if(!string.IsNullOrEmpty(parameter.MeasureUnits))
            {
                _txtMeasureUnits.text = parameter.MeasureUnits;
            }
            else
            {
                _txtMeasureUnits.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Wired to the info button. It depends on Init having run first, because both the target
        /// popup and the ID are set there.
        /// </summary>
        public void OnInfoButtonClicked()
        {
            _popupCardsInformation.OnFieldInfoButtonClicked(_parameterID);
        }
    }
}
