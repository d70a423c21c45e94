using TMPro;
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Localization.LocalizationObjects
{
    /// <summary>
    /// The localization text.
    /// </summary>
    [global::System.Serializable]
    [RequireComponent(typeof(Text))]
    public class LocalizationTextMeshProUgui : LocalizationtObject
    {
        #region Private fields

        /// <summary>
        /// The text
        /// </summary>
        private TextMeshProUGUI _text;

        #endregion

        #region Public methods

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="manager">
        /// Language manager
        /// </param>
        public override void Update(LanguageManager manager)
        {
            var text = manager.GetTextValue(Key);
            // A missing or empty translation blanks the label instead of keeping earlier text, as
            // in LocalizationText.
            if (!string.IsNullOrEmpty(text))
            {
                _text.text = text;
            }
            else
            {
                _text.text = string.Empty;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Sets the component.
        /// </summary>
        /// <param name="component">The component.</param>
        protected override void SetComponent(Component component)
        {
            _text = component as TextMeshProUGUI;
        }
        #endregion
    }
}
