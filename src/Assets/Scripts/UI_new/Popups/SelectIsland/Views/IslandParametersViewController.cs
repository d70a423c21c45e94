/*
 * Fills a row of ParameterView slots with the main building stats of one island. Temple_04 gets
 * the shield-based set and every other island gets the combat set. Init stores the island, fills
 * the slots once and subscribes to language changes so the labels are rebuilt in the new language;
 * OnDestroy removes that subscription.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.SelectIsland.Views
{
  public class IslandParametersViewController : MonoBehaviour
  {
    [SerializeField]
    private ParameterView[] parameterViews;

    private IslandIdEnum _islandID;

    public void Init(IslandIdEnum islandID)
    {
      _islandID = islandID;
      Fill();
      SmartLocalization.LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
    }

    private void OnDestroy()
    {
      SmartLocalization.LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
    }

    private void Fill()
    {
      var parameterTypes = GetParametersTypesList();
      var parameters = ParameterViewDataFactory.MakeParametersList(_islandID, parameterTypes);
      // Slots are matched by index, so parameterViews needs at least as many entries as the type
      // list, which is six for either set.
      for (var i = 0; i < parameters.Length; i++)
      {
        var view = parameterViews[i];
        var parameter = parameters[i];
        view.SetIcon(parameter.icon);
        view.SetTitle(parameter.title);
        view.SetValue(parameter.value);
      }
    }

    private void OnLanguageChanged(SmartLocalization.LanguageManager manager)
    {
      Fill();
    }

    public ParameterType[] GetParametersTypesList()
    {
      // Both sets share Health, Creep and Targets; only the three middle entries differ.
      if (_islandID == IslandIdEnum.Temple_04)
      {
        return GenerateTempleParameters();
      }
      else
      {
        return GenerateNonTempleParameters();
      }
    }

    private ParameterType[] GenerateTempleParameters()
    {
      return new[]
        {
        ParameterType.Health,
        ParameterType.Shield,
        ParameterType.ShieldRegeneration,
        ParameterType.ShieldRegenerationStart,
        ParameterType.Creep,
        ParameterType.Targets
        };
    }

    private ParameterType[] GenerateNonTempleParameters()
    {
      return new[]
      {
        ParameterType.Health,
        ParameterType.Damage,
        ParameterType.AttackSpeed,
        ParameterType.AttackRange,
        ParameterType.Creep,
        ParameterType.Targets
      };
    }
  }
}
