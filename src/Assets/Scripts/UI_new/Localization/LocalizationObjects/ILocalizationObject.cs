/*
 * Declares an object that Init binds to a component and a key, and that Update refreshes from a
 * LanguageManager.
 */
using SmartLocalization;
using UnityEngine;

namespace Assets.Scripts.UI_new.Localization.LocalizationObjects
{
    public interface ILocalizationObject
    {
        void Init(Component component, string key);
        void Update(LanguageManager manager);
    }
}
