/*
 * Localizes the UI component on the same GameObject using _key. SetLocalizationObject picks a
 * matching wrapper, and Init pushes the current language's value into it. The component stays
 * subscribed to language changes from Awake until OnDestroy. SetKey rebuilds the wrapper and
 * applies it immediately.
 */
using Assets.Scripts.UI_new.Localization.LocalizationObjects;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using TMPro;

namespace Assets.Scripts.UI_new.Localization
{
    /// <summary>
    /// LocalizationController.
    /// </summary>
    public class LocalizationController : MonoBehaviour
    {
        #region Public properties

        /// <summary>
        /// The key.
        /// </summary>
        [SerializeField]
        private string _key;

        #endregion

        #region Private fields

        /// <summary>
        /// The _localization object
        /// </summary>
        private ILocalizationObject _localizationObject;

        #endregion

        #region Updators

        /// <summary>
        /// The awake.
        /// </summary>
        private void Awake()
        {
            Init();
            // This subscription is paired with the removal in OnDestroy. Without that removal, a
            // destroyed object would keep being called on every language change.
            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Sets the key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void SetKey(string key)
        {
            // A new wrapper is created with the new key, replacing the old one.
            _key = key;
            Init();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// The init.
        /// </summary>
        private void Init()
        {
            SetLocalizationObject();
            // The wrapper is null when the object has none of the three supported components. In
            // that case nothing is displayed or updated.
            if (_localizationObject != null)
            {
                _localizationObject.Update(GameCore.Instance.LanguageManager);
            }
        }

        /// <summary>
        /// Sets the localization object.
        /// </summary>
        private void SetLocalizationObject()
        {
            // The checks run in a fixed order and the first match wins: TextMeshProUGUI, then
            // Image, then Text.
            Component component = GetComponent<TextMeshProUGUI>();
            if (component != null)
            {
                _localizationObject = new LocalizationTextMeshProUgui();
                _localizationObject.Init(component, _key);
                return;
            }

            component = GetComponent<Image>();
            if (component != null)
            {
                _localizationObject = new LocalizationImage();
                _localizationObject.Init(component, _key);
                return;
            }

            component = GetComponent<Text>();
            if (component != null)
            {
                _localizationObject = new LocalizationText();
                _localizationObject.Init(component, _key);
                return;
            }
        }

        /// <summary>
        /// The on language changed.
        /// </summary>
        /// <param name="thisLanguageManager">The this language manager.</param>
        private void OnLanguageChanged(LanguageManager thisLanguageManager)
        {
            // Skips the update if no manager is passed or no supported component was found.
            if (thisLanguageManager != null && _localizationObject != null)
            {
                _localizationObject.Update(thisLanguageManager);
            }
        }

        #endregion
    }
}
