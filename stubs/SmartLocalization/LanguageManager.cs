// Replacement for the SmartLocalization library: the language manager, over the list of languages the project ships.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;

		public SmartCultureInfo(string languageCode)
		{
			this.languageCode = languageCode;
		}

		public override string ToString() => languageCode;
	}

	public delegate void ChangeLanguageEventHandler(LanguageManager languageManager);

	/// <summary>
	/// Knows the languages listed in the resource Localization/Languages (one code a line, the first
	/// being the default) and which one is loaded. The project ships no texts, so a text is its key.
	/// </summary>
	public class LanguageManager : MonoBehaviour
	{
		const string LanguagesResource = "Localization/Languages";

		static LanguageManager instance;

		List<SmartCultureInfo> supported = new List<SmartCultureInfo>();

		public event ChangeLanguageEventHandler OnChangeLanguage;

		/// <summary>The manager, created on its own GameObject at first use with the default language loaded.</summary>
		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameObject("LanguageManager").AddComponent<LanguageManager>();
					instance.Load();
				}
				return instance;
			}
		}

		public static bool HasInstance => instance != null;

		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

		public string LoadedLanguage => CurrentlyLoadedCulture?.languageCode;

		void Load()
		{
			var list = Resources.Load<TextAsset>(LanguagesResource);
			if (list == null)
			{
				Debug.LogError("LanguageManager: no language list at Resources/" + LanguagesResource);
				return;
			}
			supported = list.text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)
				.Select(code => new SmartCultureInfo(code)).ToList();
			CurrentlyLoadedCulture = supported.FirstOrDefault();
		}

		public List<SmartCultureInfo> GetSupportedLanguages() => new List<SmartCultureInfo>(supported);

		/// <summary>Loads the language and tells the listeners; an unknown code is logged and changes nothing.</summary>
		public void ChangeLanguage(string languageCode)
		{
			var culture = supported.FirstOrDefault(c => c.languageCode == languageCode);
			if (culture == null)
			{
				Debug.LogError("LanguageManager: language '" + languageCode + "' is not supported");
				return;
			}
			CurrentlyLoadedCulture = culture;
			OnChangeLanguage?.Invoke(this);
		}

		/// <summary>The text of key in the loaded language; with no texts shipped, the key itself.</summary>
		public string GetTextValue(string key) => key;

		/// <summary>The picture of key in the loaded language; none are shipped.</summary>
		public Texture GetTexture(string key) => null;

		public void SetDontDestroyOnLoad()
		{
			DontDestroyOnLoad(gameObject);
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}
	}
}
