/*
 * Holds one parameter row for display: an icon, a title, a value and a language callback. In a
 * default struct the callback field is null until it is assigned.
 */
using SmartLocalization;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.SelectIsland.Views
{
    public struct ParameterViewData
    {
        public delegate void OnLanguageChangedDelegate(LanguageManager manager);

        public Sprite icon;
        public string title;
        public string value;
        public OnLanguageChangedDelegate OnLanguageChanged;
    }
}
