using SmartLocalization;
using UnityEngine;

namespace Assets.Scripts.UI_new.Localization.LocalizationObjects
{
    /// <summary>
    /// The localizationt object.
    /// </summary>
    public abstract class LocalizationtObject : ILocalizationObject
    {
        #region Protected fields

        /// <summary>
        /// The key.
        /// </summary>
        protected string Key;

        #endregion

        #region Public methods

        /// <summary>
        /// The update.
        /// </summary>
        /// <param name="manager">
        /// The manager.
        /// </param>
        public abstract void Update(LanguageManager manager);

        /// <summary>
        /// The init.
        /// </summary>
        /// <param name="component">
        /// The component.
        /// </param>
        /// <param name="key">
        /// The key.
        /// </param>
        public void Init(Component component, string key)
        {
            Key = key;
            // Subclasses cast the component with as, so a component of the wrong type leaves their
            // field null.
            SetComponent(component);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Sets the component.
        /// </summary>
        /// <param name="component">The component.</param>
        protected abstract void SetComponent(Component component);

        #endregion
    }
}
