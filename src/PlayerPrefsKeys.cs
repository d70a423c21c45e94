/*
 * Key names for values stored with Unity PlayerPrefs, grouped into core user and progress data and
 * game options. PlayerPrefs looks values up by exact string, so changing a key's text makes values
 * saved under the old text unreachable. Two constants with the same text would read and write the
 * same stored value. The using System directive supports the String alias on one key.
 */
using System;

public static class PlayerPrefsKeys
{
    #region core
    public const string KeyUserId = "key_user_id";
    public const string KeyUserName = "key_user_name";
    public const string KeyUserNameChanged = "key_user_name_changed";
	public const string KeyCoins = "key_coins";
	public const string KeyOil = "key_oil";
	/// <summary>
	/// String is the System alias of string, so this constant is an ordinary string like the
	/// others.
	/// </summary>
	public const String KeyLockedOil = "key_locked_oil";
	public const string KeyOilMaxValue = "key_oil_max_value";
	public const string KeyPremiumCurrency = "key_premium_currency";
    public const string KeyPremiumBonus = "key_premium_bonus";
    public const string KeyPremiumBonusTimestamp = "key_premium_bonus_timestamp";
    public const string KeyRank = "key_rank";
    public const string KeyMaxRank = "key_max_rank";
    public const string KeyLeague = "key_league";
    public const string KeyMaxLeague = "key_max_league";
    public const string KeyWins = "key_wins";
    public const string KeyLeaderboardID = "key_leaderboard_id";
    public const string KeyRegionNumber = "key_region_number";
    public const string KeyRegionalRating = "key_regional_rating";
    public const string KeyGlobalRating = "key_global_rating";
    public const string KeyRegionalRatingDelta = "key_regional_rating_delta";
    public const string KeyGlobalRatingDelta = "key_global_rating_delta";
    public const string KeyFavoriteCardId = "key_favorite_card_id";
    public const string KeyFavoriteIslandId = "key_favorite_island_id";
    public const string KeyUserKnowsAboutPushNotifications = "key_user_knows_about_push_notifications";
    public const string KeyBattlesWinBeforeRateUs = "key_battles_win_before_rate_us";
	public const string KeyLoyaltyPopupShowed = "key_loyalty_popup_showed";
	#endregion

	#region options
	/// <summary>
	/// The option keys all share the key_game_options_ prefix and _key suffix, which keeps them
	/// distinct from the core keys.
	/// </summary>
	public const string KeyOptionsLanguage = "key_game_options_language_key";
    public const string KeyOptionsMusicVolume = "key_game_options_music_volume_key";
    public const string KeyOptionsMusic = "key_game_options_music_key";
    public const string KeyOptionsSoundEffects = "key_game_options_sound_effects_key";
    public const string KeyOptionsVisualEffects = "key_game_options_visual_effects_key";
    public const string KeyOptionsEmotions = "key_game_options_emotions_key";
    #endregion
}
