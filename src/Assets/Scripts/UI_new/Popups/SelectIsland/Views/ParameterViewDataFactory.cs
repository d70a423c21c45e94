/*
 * Turns a list of parameter types into display data for one island's info page, choosing a title
 * localization key, an icon and a value text for each type. Values come from the island's main
 * building at the level that matches the player's current league, and that building is looked up
 * again for each parameter. The creep entry instead reads the island's graphic data. Results come
 * back in the same order as the requested types, one entry each.
 */
using Assets.Scripts.Islands;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.UI_new.Popups.CardInfo;
using SmartLocalization;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.SelectIsland.Views
{
  public static class ParameterViewDataFactory
  {
    public static ParameterViewData[] MakeParametersList(IslandIdEnum islandID, ParameterType[] parameterTypes)
    {
      // An empty type list yields an empty array.
      var result = new ParameterViewData[parameterTypes.Length];
      for (var i = 0; i < parameterTypes.Length; i++)
      {
        var type = parameterTypes[i];
        result[i] = MakeParameter(islandID, type);
      }
      return result;
    }

    /// <summary>
    /// The title is a localization key, not text; ParameterView resolves it. Any type without a
    /// case here throws, so a new ParameterType needs its own case.
    /// </summary>
    private static ParameterViewData MakeParameter(IslandIdEnum islandID, ParameterType type)
    {
      string title;
      string value;
      Sprite icon;
      switch (type)
      {
        case ParameterType.Health:
          title = "Popup_LandInfo_Text_BuildingStrength";
          value = GetBuildingHealth(islandID);
          icon = UIConstants.instance.parameterHealthIcon;
          break;

        case ParameterType.Damage:
          title = "Popup_LandInfo_Text_BuildingDamage";
          value = GetBuildingDamage(islandID);
          icon = UIConstants.instance.parameterDamageIcon;
          break;

        case ParameterType.AttackSpeed:
          title = "Popup_LandInfo_Text_AttackSpeed";
          value = GetBuildingAttackSpeed(islandID);
          icon = UIConstants.instance.parameterAttackSpeedIcon;
          break;

        case ParameterType.AttackRange:
          title = "Popup_LandInfo_Text_AttackRange";
          value = GetBuildingAttackRange(islandID);
          icon = UIConstants.instance.parameterAttackRangeIcon;
          break;
        case ParameterType.Targets:
          title = "Popup_LandInfo_Text_Targets";
          value = GetBuildingTargets(islandID);
          icon = UIConstants.instance.parameterTargetIcon;
          break;
        case ParameterType.Creep:
          title = "Popup_LandInfo_Text_WaveUnit";
          value = GetIslandCreepUnit(islandID);
          icon = GetIslandCreepIcon(islandID);
          break;
        case ParameterType.Shield:
          title = "Popup_LandInfo_Temple_Shield";
          value = GetBuildingShield(islandID);
          icon = UIConstants.instance.parameterShieldIcon;
          break;
        case ParameterType.ShieldRegeneration:
          title = "Popup_LandInfo_Temple_ShieldRegeneration";
          value = GetBuildingShieldRegeneration();
          icon = UIConstants.instance.parameterShieldRegenerationIcon;
          break;
        case ParameterType.ShieldRegenerationStart:
          title = "Popup_LandInfo_Temple_ShieldRegenerationStart";
          value = GetBuildingRegenerationShieldStart();
          icon = UIConstants.instance.parameterShieldRegenerationStartIcon;
          break;
        default:
          throw new global::System.Exception("Uknown parameter type: " + type);
      }
      return new ParameterViewData
      {
        title = title,
        value = value,
        icon = icon
      };
    }

    private static string GetBuildingHealth(IslandIdEnum islandID)
    {
      var mainBuilding = GetMainBuildingData(islandID);
      // Health is shown as a whole number with no unit.
      return mainBuilding.Health.ToInt().ToString();
    }

    private static string GetBuildingDamage(IslandIdEnum islandID)
    {
      LogicCharacterData mainBuilding = GetMainBuildingData(islandID);
      string result = mainBuilding.AttackDamage.ToFloat().ToStringWithSpecialAccuracy(CardInfoDataStorage.ParameterIDs.Damage);
      return result;
    }

    private static string GetBuildingAttackSpeed(IslandIdEnum islandID)
    {
      LogicCharacterData mainBuilding = GetMainBuildingData(islandID);
      // The stored interval is divided by ten before formatting, so 15 becomes 1.5. The localized
      // seconds word is then appended after a space.
      string result = (mainBuilding.AttackInterval / 10f).ToStringWithSpecialAccuracy(CardInfoDataStorage.ParameterIDs.AttackSpeedIncrease);
      result = result + " " + LanguageManager.Instance.GetTextValue("Measure_Seconds");
      return result;
    }

    private static string GetBuildingTargets(IslandIdEnum islandID)
    {
      LogicCharacterData mainBuilding = GetMainBuildingData(islandID);
      // The integer value of the target move type picks the key, e.g. LogicMoveType_1 for value 1.
      var result = LanguageManager.Instance.GetTextValue("LogicMoveType_" + (int)mainBuilding.TargetMoveType);
      return result;
    }

    private static string GetBuildingAttackRange(IslandIdEnum islandID)
    {
      LogicCharacterData mainBuilding = GetMainBuildingData(islandID);
      string result = mainBuilding.MaxAttackRange.ToFloat().ToStringWithSpecialAccuracy(CardInfoDataStorage.ParameterIDs.Range);
      return result;
    }

    private static string GetIslandCreepUnit(IslandIdEnum islandID)
    {
      IslandGraphicDataStorage.IslandGraphicData islandGraphicData = GetIslandGraphicData(islandID);
      // The name key is CardName_ plus the creep unit id's integer value; an island without a
      // creep unit is still looked up, with the None value.
      var result = LanguageManager.Instance.GetTextValue("CardName_" + (int)islandGraphicData.CreepUnitId);
      return result;
    }

    private static Sprite GetIslandCreepIcon(IslandIdEnum islandID)
    {
      IslandGraphicDataStorage.IslandGraphicData islandGraphicData = GetIslandGraphicData(islandID);
      return islandGraphicData.IslandInfo_CreepUnitIcon;
    }

    private static string GetBuildingShield(IslandIdEnum islandID)
    {
      LogicCharacterData mainBuilding = GetMainBuildingData(islandID);
      var result = mainBuilding.Shield.ToInt().ToString();
      return result;
    }

    private static string GetBuildingShieldRegeneration()
    {
      // This text holds a fixed number joined with a localized unit and does not depend on the
      // island or its building.
      var result = "5 " + LanguageManager.Instance.GetTextValue("Measure_PerSecond");
      return result;
    }

    private static string GetBuildingRegenerationShieldStart()
    {
      // Like the regeneration rate, this is a fixed number joined with a localized unit.
      var result = "5 " + LanguageManager.Instance.GetTextValue("Measure_SecondsAfterHit");
      return result;
    }

    private static IslandGraphicDataStorage.IslandGraphicData GetIslandGraphicData(IslandIdEnum islandID)
    {
      return IslandGraphicDataStorage.GetDataByIslandId(islandID);
    }

    private static LogicCharacterData GetMainBuildingData(IslandIdEnum islandID)
    {
      IslandGraphicDataStorage.IslandGraphicData islandGraphicData = GetIslandGraphicData(islandID);
      // The level depends only on the league, so every island is shown at the same league-based
      // level, as in IslandInfoController.
      var mainBuildingLevel = GameCore.Instance.DataStorage.GetMainBuildingLevel(GameCore.Instance.UserStorage.League);
      LogicCharacterData mainBuilding = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(islandGraphicData.MainBuildingCardId, mainBuildingLevel);
      return mainBuilding;
    }
  }
}
