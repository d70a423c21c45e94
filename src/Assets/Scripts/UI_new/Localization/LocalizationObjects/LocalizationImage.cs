using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Localization.LocalizationObjects
{
    /// <summary>
    /// The localization image.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class LocalizationImage : LocalizationtObject
    {

        #region Private fields

        /// <summary>
        /// The _ui image.
        /// </summary>
        private Image _image;

        #endregion

        #region Public methods

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="manager">
        /// The manager.
        /// </param>
        public override void Update(LanguageManager manager)
        {
            // The sprite is cleared first, so a missing texture leaves the image blank instead of
            // keeping the old language's picture.
            var texture = manager.GetTexture(Key) as Texture2D;
            _image.sprite = null;
            if (texture != null)
            {
                // Uses the whole texture, centre pivot, 100 pixels per unit.
                _image.sprite = Sprite.Create(texture, new Rect(0,0,texture.width,texture.height), new Vector2(0.5f, 0.5f), 100);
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
            _image = component as Image;
        }
        #endregion
    }
}
