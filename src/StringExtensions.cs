/*
 * Lets a key string be localized directly through LanguageManager.Instance.GetTextValue.
 */
using SmartLocalization;
using UnityEngine;

public static class StringExtensions
{
    public static string Localize(this string key)
    {
        return LanguageManager.Instance.GetTextValue(key);
    }
}
