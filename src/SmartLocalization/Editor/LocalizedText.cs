using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace SmartLocalization.Editor
{
	/// <summary>
	/// Localizes content of Text component.
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class LocalizedText : MonoBehaviour
	{
		#region Properties

        private Text textObject;

		/// <summary>
		/// Inserts key of text asset which contains localized value for this localized text object.
		/// </summary>
		public string localizedKey = "INSERT_KEY_HERE";

		#endregion

		#region Unity Methods

		private void Start()
		{
            // RequireComponent guarantees a Text on this object, so this lookup finds one.
            textObject = GetComponent<Text>();
            var languageManager = LanguageManager.Instance;
			languageManager.OnChangeLanguage += OnChangeLanguage;
			// Applies the current language at once; the event only covers later changes.
			OnChangeLanguage(languageManager);
		}

		private void OnDestroy()
		{
			// Without unsubscribing, the manager would keep calling this handler after the
			// component is destroyed.
			if (LanguageManager.HasInstance)
			{
				LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
			}
		}

		#endregion

		#region Private Methods

		private void OnChangeLanguage(LanguageManager languageManager)
		{
            textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
		}

		#endregion
	}
}
