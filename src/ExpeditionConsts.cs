/// <summary>
/// Localization keys for the expedition menu texts, which can be resolved with the Localize string
/// extension. Four of them end with an underscore, so they read as prefixes that take a suffix
/// before lookup. The other four are complete keys.
/// </summary>
public static class ExpeditionConsts
{
	public const string ExpeditionNameKey						= "Menu_Expeditions_Expedition_Text_Name_";
	public const string ExpeditionDescriptionClosedKey			= "Menu_Expeditions_Expedition_Text_Description_Closed_";
	public const string ExpeditionDescriptionOpenedKey			= "Menu_Expeditions_Expedition_Text_Description_Opened_";

	public const string ExpeditionTimeKey						= "Menu_Expeditions_Expedition_Time_Text_";

	public const string ExpeditionResourcesStartedKey			= "Menu_Expeditions_ExpeditionOrderWindow_Resources_Text_TimeLeft";
	public const string ExpeditionResourcesNotStartedKey		= "Menu_Expeditions_ExpeditionOrderWindow_Resources_Text_Resources";

	public const string ExpeditionButtonStartKey				= "Menu_Expeditions_ExpeditionOrderWindow_Button_Start";
	public const string ExpeditionButtonCompleteKey				= "Menu_Expeditions_ExpeditionOrderWindow_Button_Complete";
}
