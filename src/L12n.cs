/*
 * Maps Unity system languages to two-letter codes; only English and Russian have entries.
 */
using System.Collections.Generic;
using UnityEngine;

public static class L12n
{
	public static Dictionary<SystemLanguage, string> LanguageCode = new Dictionary<SystemLanguage, string>
	{
		{ SystemLanguage.English, "en" },
		{ SystemLanguage.Russian, "ru" }
	};
}
