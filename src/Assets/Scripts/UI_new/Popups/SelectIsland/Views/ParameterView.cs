/*
 * Shows one island stat as an icon, a localized title and a value text; a null argument leaves the
 * previous icon, title text or value in place.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.SelectIsland.Views
{
  public class ParameterView : MonoBehaviour
  {
    [Header("Parameters")]
    [SerializeField]
    private Image icon;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI value;

    public void SetIcon(Sprite iconSprite)
    {
      if (iconSprite != null)
      {
        icon.sprite = iconSprite;
      }
    }

    public void SetTitle(string key)
    {
      if (key != null)
      {
        title.text = SmartLocalization.LanguageManager.Instance.GetTextValue(key);
      }
      // The key also goes to the label's LocalizationController, even when it is null.
      title.GetComponent<Localization.LocalizationController>().SetKey(key);
    }

    public void SetValue(string valueText)
    {
      if (valueText != null)
      {
        value.text = valueText;
      }
    }
  }
}
