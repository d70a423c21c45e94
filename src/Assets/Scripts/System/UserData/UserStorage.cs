/*
 * Holds the local player's profile (identity, rank and league, currencies, oil, ratings and a few
 * flags) and mirrors it in PlayerPrefs. The static InitUserId must run before construction. The
 * constructor then loads every value through the Get*Value helpers, which write back defaults for
 * missing keys, and hooks Save to application pause and quit. Server BackendUserData messages
 * overwrite the fields through the setters, and each setter or Update* call raises Changed with a
 * snapshot unless lockChangeSignal is set. The Coins, Oil and Premium getters subtract amounts
 * reserved by PreparedActionsManager from the raw Cell values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LorbeRen;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using EventRaiser = Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.Popups;
using JetBrains.Annotations;
using UnityEngine;
using ZergRush;

using Debug = UnityEngine.Debug;

namespace Assets.Scripts.System.UserData
{
    public class UserStorage
    {
        /// <summary>
        /// Process-wide id shared by every instance; set by InitUserId or SetNewUserId and read
        /// back through UserId.
        /// </summary>
        public static Guid userId = Guid.Empty;
        /// <summary>
        /// True when InitUserId found no parsable stored id and generated a new one, or whatever
        /// value was last passed to SetNewUserId.
        /// </summary>
        public static bool isNewUser = false;
        
        /// <summary>
        /// Raw balances before pending withdrawals are subtracted; these are public Cell fields, so
        /// writing their value from outside skips OnChanged.
        /// </summary>
        public Cell<int> _coins = new Cell<int>();
        public Cell<int> _premium = new Cell<int>();
        public Cell<int> _oil = new Cell<int>();
        public Cell<int> _oilMaxValue = new Cell<int>();
        
        public event EventHandler<UserDataEventArgs> Changed;
        public uint supportId;

        /// <summary>
        /// Per-booster purchase counts keyed by booster index; SetUserData replaces the whole
        /// dictionary with the one from the server message.
        /// </summary>
        private Dictionary<uint, uint> _boostersBoughtToday;

        /// <summary>
        /// While true, OnChanged returns at once, which lets SetUserData apply many fields and then
        /// raise Changed a single time.
        /// </summary>
        private bool lockChangeSignal;

        /// <summary>
        /// Switches to another account id. Deleting these keys makes Load fall back to its defaults
        /// and store them; Load itself raises no Changed event. The push-notification, rate-us and
        /// key_user_id keys are not deleted, so they keep their stored values, and the new id
        /// reaches PlayerPrefs only when Save runs.
        /// </summary>
        public void SetNewUserId(Guid id, bool isNewUser)
        {
            userId = id;
            UserStorage.isNewUser = isNewUser;

            PlayerPrefs.DeleteKey("key_user_name");
            PlayerPrefs.DeleteKey("key_user_name_changed");
            PlayerPrefs.DeleteKey("key_rank");
            PlayerPrefs.DeleteKey("key_max_rank");
            PlayerPrefs.DeleteKey("key_league");
            PlayerPrefs.DeleteKey("key_wins");
            PlayerPrefs.DeleteKey("key_coins"); 
            PlayerPrefs.DeleteKey("key_oil");
            PlayerPrefs.DeleteKey("key_oil_max_value");
            PlayerPrefs.DeleteKey("key_premium_currency"); 
            PlayerPrefs.DeleteKey("key_premium_bonus");
            PlayerPrefs.DeleteKey("key_premium_bonus_timestamp");
            PlayerPrefs.DeleteKey("key_leaderboard_id");
            PlayerPrefs.DeleteKey("key_region_number");
            PlayerPrefs.DeleteKey("key_regional_rating");
            PlayerPrefs.DeleteKey("key_global_rating");
            PlayerPrefs.DeleteKey("key_regional_rating_delta");
            PlayerPrefs.DeleteKey("key_global_rating_delta");
            PlayerPrefs.DeleteKey("key_favorite_card_id");
            PlayerPrefs.DeleteKey("key_favorite_island_id");
            Load();

            GameCore.Instance.Analytics.UpdateUser(id, isNewUser);
        }

        public Guid UserId { get { return userId; } }
        public string UserName { get; private set; }
        public bool UserNameChanged { get; private set; }
        public ulong LeaderboardId { get; private set; }
        public ushort Rank { get; private set; }
        public ushort MaxRank { get; private set; }
        public uint Wins { get; private set; }
        public byte League { get; private set; }

        /// <summary>
        /// Derived from MaxRank on every read, so it follows UpdateMaxRank without separate
        /// storage.
        /// </summary>
        public byte MaxLeague
        {
            get { return PlayerRankConst.GetLeagueByRank(MaxRank); }
        }

        /// <summary>
        /// Copied from League in SetUserData whenever server profile data is applied.
        /// </summary>
        public byte LeagueBeforeBattle { get; set; }
        
        /// <summary>
        /// Example: a raw balance of 100 with 30 reserved gives 70; with 150 reserved, Mathf.Max
        /// clamps the result to 0 before the uint cast.
        /// </summary>
        public uint Coins =>
            (uint) Mathf.Max(0, _coins.value - GameCore.Instance.PreparedActionsManager.CoinsWithdraw());

        /// <summary>
        /// Raw oil minus the oil reserved by PreparedActionsManager, cast to byte.
        /// </summary>
        public byte Oil => (byte) (_oil.value - GameCore.Instance.PreparedActionsManager.OilWithdraw());

        public byte OilMaxValue => (byte) _oilMaxValue.value;

        public uint Premium => (uint)Mathf.Max(0, _premium.value - GameCore.Instance.PreparedActionsManager.PremiomWithdraw());

        public int PremiumBonus { get; private set; }
        public ulong PremiumBonusTimestamp { get; private set; }
        public uint RegionNumber { get; private set; }
        public ulong RegionalRating { get; private set; }
        public ulong GlobalRating { get; private set; }
        public long RegionalRatingDelta { get; private set; }
        public long GlobalRatingDelta { get; private set; }
        public long GlobalRatingDeltaCurrent { get; private set; }
        public uint FavoriteCardId { get; private set; }
        public uint FavoriteIslandId { get; private set; }
        public string UnvalidatedPurchases { get; private set; }
        public List<IslandIdEnum> AvailableIslands { get; private set; }

        /// <summary>
        /// Returns 0 for a booster index with no recorded purchase.
        /// </summary>
        public uint GetBoosterPurchasesCount(uint boosterIndex)
        {
            return _boostersBoughtToday.ContainsKey(boosterIndex) ? _boostersBoughtToday[boosterIndex] : 0;
        }

        public bool DoesUserKnowAboutPushNotifications { get; private set; }

        public int BattlesWinBeforeRateUs { get; private set; }

        /// <summary>
        /// Each Set* method stores one value and raises Changed through OnChanged; none of them
        /// persist anything, since writing to PlayerPrefs happens only in Save.
        /// </summary>
        public void SetUserName(string userName)
        {
            UserName = userName;
            OnChanged();
        }

        public void SetCoins(uint coins)
        {
            _coins.value = (int) coins;
            OnChanged();
        }

        public void SetOil(byte oil)
        {
            if (UIConstants.instance != null && _oil.value > oil)
                SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.oilGain);
            _oil.value = oil;
            OnChanged();
        }

        public void SetOilMaxValue(byte value)
        {
            _oilMaxValue.value = value;
            OnChanged();
        }

        public void SetPremium(uint premium)
        {
            _premium.value = (int) premium;
            OnChanged();
        }

        public void SetPremiumBonus(int premiumBonus)
        {
            PremiumBonus = premiumBonus;
            OnChanged();
        }

        public void SetPremiumBonusTimeStamp(ulong premiumBonusTimestamp)
        {
            PremiumBonusTimestamp = premiumBonusTimestamp;
            OnChanged();
        }

        public void SetRank(ushort rank)
        {
            Rank = rank;
            OnChanged();
        }

        public void SetLeague(byte league)
        {
            League = league;
            OnChanged();
        }

        private void SetLeaderboardId(ulong leaderboardId)
        {
            LeaderboardId = leaderboardId;
            OnChanged();
        }

        public void SetRegionNumber(uint regionNumber)
        {
            RegionNumber = regionNumber;
            OnChanged();
        }

        public void SetRegionalRating(ulong regionalRating)
        {
            RegionalRating = regionalRating;
            OnChanged();
        }

        public void SetGlobalRating(ulong globalRating)
        {
            GlobalRating = globalRating;
            OnChanged();
        }

        public void SetRegionalRatingDelta(long regionalRatingDelta)
        {
            RegionalRatingDelta = regionalRatingDelta;
            OnChanged();
        }

        public void SetGlobalRatingDelta(long globalRatingDelta)
        {
            GlobalRatingDelta = globalRatingDelta;
            OnChanged();
        }

        public void SetMaxRank(ushort maxRank)
        {
            MaxRank = maxRank;
            OnChanged();
        }

        public void SetWins(uint wins)
        {
            Wins = wins;
            OnChanged();
        }

        public void SetFavoriteCardId(uint favoriteCardId)
        {
            FavoriteCardId = favoriteCardId;
            OnChanged();
        }

        public void SetFavoriteIslandId(uint favoriteIsnaldId)
        {
            FavoriteIslandId = favoriteIsnaldId;
            OnChanged();
        }

        public void SetUnvalidatedPurchases(string data)
        {
            UnvalidatedPurchases = data;
            OnChanged();
        }

        public void SetUserKnowsAboutPushNotifications(bool value)
        {
            DoesUserKnowAboutPushNotifications = value;
            OnChanged();
        }

        public void SetBattlesWinBeforeRateUs(int value)
        {
            BattlesWinBeforeRateUs = value;
            OnChanged();
        }


        /// <summary>
        /// UserNameChanged is set even when the name is the same. Only a different name raises
        /// Changed and sends an UpdateUserName message with no payload.
        /// </summary>
        public void ChangeUserName(string newName)
        {
            UserNameChanged = true;

            if (UserName == newName)
                return;

            UserName = newName;
            OnChanged();

            MessageManager.Instance.SendMessage(MessageTypeEnum.UpdateUserName, null);
        }

        /// <summary>
        /// Rank never drops below 1, and League is recomputed from the new rank. Example: Rank 3
        /// with value -5 gives Max(-2, 1) = 1.
        /// </summary>
        public ushort UpdateRank(short value)
        {
            Rank = (ushort) Mathf.Max(Rank + value, 1);
            League = PlayerRankConst.GetLeagueByRank(Rank);
            OnChanged();

            return Rank;
        }

        /// <summary>
        /// Adds a signed step directly to League; unlike UpdateRank it does not consult
        /// PlayerRankConst.
        /// </summary>
        public byte UpdateLeague(sbyte value)
        {
            League = (byte) (League + value);
            OnChanged();

            return League;
        }

        /// <summary>
        /// Adds to the raw balance (a negative value spends) and plays the coin sound only on a
        /// gain; the return value is the net Coins after reservations.
        /// </summary>
        public uint UpdateCoins(int value)
        {
            _coins.value += value;
            if (value > 0)
            {
                if (UIConstants.instance != null)
                {
                    SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.coinGain);
                }
            }
            OnChanged();

            return Coins;
        }

        /// <summary>
        /// Fills oil up to _oilMaxValue at most. Example: oil 10, max 12, adding 5 stores 12. The
        /// gain sound plays for any non-zero amount, even when oil is already full.
        /// </summary>
        public byte AddOil(byte oil)
        {
            if (UIConstants.instance != null && oil > 0)
                SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.oilGain);
            
            if (_oil.value + oil > _oilMaxValue.value)
            {
                _oil.value = _oilMaxValue.value;

            }
            else
            {
                _oil.value += oil;
            }
           
            OnChanged();

            return Oil;
        }

        /// <summary>
        /// Subtracts from the raw oil value and returns the net Oil after reservations.
        /// </summary>
        public byte SpendOil(byte oil)
        {
            _oil.value -= oil;
            OnChanged();

            return Oil;
        }

        /// <summary>
        /// Follows the same pattern as UpdateCoins for premium currency, using the premium gain
        /// sound.
        /// </summary>
        public uint UpdatePremium(int value)
        {
            _premium.value += value;
            if (value > 0)
            {
                if (UIConstants.instance != null)
                {
                    SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.premiumGain);
                }
            }
            OnChanged();

            return Premium;
        }

        public int UpdatePremiumBonus(int value)
        {
            PremiumBonus += value;
            OnChanged();

            return PremiumBonus;
        }

        /// <summary>
        /// Only ever raises MaxRank; a lower or equal value leaves it unchanged and fires no event.
        /// </summary>
        public ushort UpdateMaxRank(ushort value)
        {
            if (MaxRank < value)
            {
                MaxRank = value;
                OnChanged();
            }

            return MaxRank;
        }

        public ushort UpdateWins(ushort value = 1)
        {
            Wins += value;
            OnChanged();

            return MaxRank;
        }

        /// <summary>
        /// Creates the entry at 0 on the first purchase, then increments it. This raises no Changed
        /// event, and Save does not write the counts.
        /// </summary>
        public uint IncreaseBoostersPurchasesCount(uint boosterIndex)
        {
            if (!_boostersBoughtToday.ContainsKey(boosterIndex))
            {
                _boostersBoughtToday.Add(boosterIndex, 0);
            }
            _boostersBoughtToday[boosterIndex] += 1;

            return _boostersBoughtToday[boosterIndex];
        }

        /// <summary>
        /// A value of -1 freezes this counter: it is returned unchanged and no event fires.
        /// Otherwise the counter goes up by one.
        /// </summary>
        public int UpdateBattlesWinBeforeRateUs()
        {
            if (BattlesWinBeforeRateUs != -1)
            {
                BattlesWinBeforeRateUs += 1;
                OnChanged();
            }

            return BattlesWinBeforeRateUs;
        }

        /// <summary>
        /// AvailableIslands is assigned only in OnMessageReceived, when a UserIslandsData message
        /// arrives.
        /// </summary>
        public bool IsIslandAvailable(IslandIdEnum islandId)
        {
            return AvailableIslands.Contains(islandId);
        }

        /// <summary>
        /// Sends a snapshot of the main fields, with Coins, Oil and Premium already net of
        /// reservations; nothing is sent while lockChangeSignal is set.
        /// </summary>
        private void OnChanged()
        {
            if (lockChangeSignal)
                return;

            if (Changed != null)
                Changed(this, new UserDataEventArgs(UserId, UserName, Rank, League, Coins, Oil, Premium, PremiumBonus, PremiumBonusTimestamp));
        }

        /// <summary>
        /// Reads every persisted field. Each Get*Value call also writes its default when the key is
        /// absent, so a first run leaves all these keys populated. GlobalRating defaults to a
        /// random value in [10000, 20000), and that value is stored and kept on later runs.
        /// </summary>
        private void Load()
        {
            UserName = GetStringValue("key_user_name", "Player");
            UserNameChanged = GetBoolValue("key_user_name_changed", false);
            Rank = GetUInt16Value("key_rank", 1);
            MaxRank = GetUInt16Value("key_max_rank", 5);
            League = (byte)GetInt32Value("key_league", 1);
            Wins = GetUInt32Value("key_wins", 0);
            _coins.value = GetInt32Value("key_coins", 130);
            _oil.value = GetInt32Value("key_oil", 12);
            _oilMaxValue.value = GetInt32Value("key_oil_max_value", 12);
            _premium.value = GetInt32Value("key_premium_currency", 200);
            PremiumBonus = GetInt32Value("key_premium_bonus", 0);
            PremiumBonusTimestamp = GetUInt64Value("key_premium_bonus_timestamp", 0);
            LeaderboardId = GetUInt64Value("key_leaderboard_id", 9999);
            RegionNumber = GetUInt16Value("key_region_number", 0);
            RegionalRating = GetUInt64Value("key_regional_rating", 0);
            GlobalRating = GetUInt64Value("key_global_rating", (ulong)UnityEngine.Random.Range(10000,20000));
            RegionalRatingDelta = GetInt64Value("key_regional_rating_delta", 0);
            GlobalRatingDelta = GetInt64Value("key_global_rating_delta", 0);
            FavoriteCardId = GetUInt32Value("key_favorite_card_id", 0);
            FavoriteIslandId = GetUInt32Value("key_favorite_island_id", 0);

            DoesUserKnowAboutPushNotifications = GetBoolValue("key_user_knows_about_push_notifications", false);

            BattlesWinBeforeRateUs = GetInt32Value("key_battles_win_before_rate_us", 0);
        }

        /// <summary>
        /// Writes the current state and flushes it with PlayerPrefs.Save; the constructor
        /// subscribes this to application pause and quit. The user name and booster counts are not
        /// written here.
        /// </summary>
        private void Save()
        {
            SetStringValue("key_user_id", UserId.ToString());
            SetBoolValue("key_user_name_changed", UserNameChanged);
            SetUInt16Value("key_rank", Rank);
            SetUInt32Value("key_max_rank", MaxRank);
            SetInt32Value("key_league", League);
            SetUInt32Value("key_wins", Wins);
            SetInt32Value("key_coins", _coins.value);
            SetInt32Value("key_oil", _oil.value);
            SetInt32Value("key_oil_max_value", _oilMaxValue.value);
            SetInt32Value("key_premium_currency", _premium.value);
            SetInt32Value("key_premium_bonus", PremiumBonus);
            SetUInt64Value("key_premium_bonus_timestamp", PremiumBonusTimestamp);
            SetUInt64Value("key_leaderboard_id", LeaderboardId);
            SetUInt32Value("key_region_number", RegionNumber);
            SetUInt64Value("key_regional_rating", RegionalRating);
            SetUInt64Value("key_global_rating", GlobalRating);
            SetInt64Value("key_regional_rating_delta", RegionalRatingDelta);
            SetInt64Value("key_global_rating_delta", GlobalRatingDelta);
            SetUInt32Value("key_favorite_card_id", FavoriteCardId);
            SetUInt32Value("key_favorite_island_id", FavoriteIslandId);
            SetBoolValue("key_user_knows_about_push_notifications", DoesUserKnowAboutPushNotifications);
            SetInt32Value("key_battles_win_before_rate_us", BattlesWinBeforeRateUs);

            PlayerPrefs.Save();
        }

        /// <summary>
        /// Byte-reverses the first three GUID fields (4, 2 and 2 bytes) relative to the layout
        /// ToByteArray produces, which stores those fields little-endian; bytes 8 to 15 keep their
        /// order. Applying it twice returns the input.
        /// </summary>
        public static Guid transformGuid(Guid guidVal)
        {
            byte[] bytes_1 = guidVal.ToByteArray();
            byte[] bytes_2 = guidVal.ToByteArray();

            bytes_1[0] = bytes_2[3];
            bytes_1[1] = bytes_2[2];
            bytes_1[2] = bytes_2[1];
            bytes_1[3] = bytes_2[0];
            bytes_1[4] = bytes_2[5];
            bytes_1[5] = bytes_2[4];
            bytes_1[6] = bytes_2[7];
            bytes_1[7] = bytes_2[6];

            return new Guid(bytes_1);
        }

        /// <summary>
        /// Expects InitUserId to have run; otherwise it only logs an exception and continues with
        /// Guid.Empty. It loads the stored state, then subscribes Save to pause and quit and
        /// OnMessageReceived to incoming messages.
        /// </summary>
        [UsedImplicitly]
        public UserStorage()
        {
            if (userId == Guid.Empty)
                Debug.LogException(new Exception(GetType().Name + ": InitUserId() must be called prior to create class instance."));

            if (Tutor.Tutor.isTutorActive)
            {
                _oilMaxValue.value = 12;
            }
            // Created before Load so that GetBoosterPurchasesCount works before any server data
            // arrives.
            _boostersBoughtToday = new Dictionary<uint, uint>();
            Load();
            OnChanged();

            EventRaiser.ApplicationEvents.applicationPaused.Listen(Save);
            EventRaiser.ApplicationEvents.applicationQuit.Listen(Save);
            MessageManager.Instance.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// Loads the persisted id at most once per process. A missing or unparsable value makes the
        /// Guid constructor throw; that is caught, and a fresh id is then generated, stored and
        /// flushed at once.
        /// </summary>
        public static void InitUserId()
        {
            if (userId == Guid.Empty)
            {
                try
                {
                    userId = new Guid(GetStringValue("key_user_id"));
                }
                catch
                {
                    Debug.Log("Failed to load user id from userprefs.");

                    userId = Guid.Empty;
                }
                isNewUser = userId == Guid.Empty;

                if (isNewUser)
                {
                    userId = Guid.NewGuid();
                    SetStringValue("key_user_id", userId.ToString());
                    PlayerPrefs.Save();
                }
            }
        }
        
        /// <summary>
        /// Because of Conditional, calls to this method are removed unless CONFIGURATION_DEBUG is
        /// defined.
        /// </summary>
        [Conditional("CONFIGURATION_DEBUG")]
        private static void PrintGUID()
        {
            Debug.LogFormat("GUID: {0}, isNewUser: {1}", userId, isNewUser);
        }

        /// <summary>
        /// BackendUserData goes through SetUserData and then raises one more Changed;
        /// UserIslandsData replaces AvailableIslands without raising Changed. Other message types,
        /// and messages whose object is not the expected class, are ignored.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.BackendUserData:
                {
                    var message = e.Message as MessageBackendUserData;
                    if (message != null)
                    {
                        SetUserData(message);
                        OnChanged();
                    }
                    break;
                }
                case ReceivedMessageTypeEnum.UserIslandsData:
                {
                    var message = e.Message as MessageUserIslandsData;
                    if (message != null)
                    {
                        AvailableIslands = message.Islands;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// While the tutorial is active, the server's profile fields are left untouched; the
        /// support id, global rating and max oil are applied in every case. Otherwise the fields
        /// are set under lockChangeSignal so that a single Changed fires, and LeagueBeforeBattle is
        /// reset to the new League.
        /// </summary>
        private void SetUserData(MessageBackendUserData message)
        {
            if (!Tutor.Tutor.isTutorActive)
            {
                lockChangeSignal = true;
                SetUserName(message.Name);
                SetRank(message.Rank);
                SetMaxRank(message.MaxRank);
                SetLeague(message.League);
                SetWins(message.Wins);
                SetCoins(message.Coins);
                SetOil(message.Oil);
                SetPremium(message.Premium);
                SetPremiumBonus(message.PremiumBonus);
                SetPremiumBonusTimeStamp(message.PremiumBonusTimestamp);
                SetLeaderboardId(message.LeaderbordId);
                SetRegionNumber(message.RegionNumber);
                SetRegionalRating(message.RegionalRating);
                SetRegionalRatingDelta(message.RegionalRatingDelta);
                SetGlobalRatingDelta(message.GlobalRatingDelta);
                GlobalRatingDeltaCurrent = message.GlobalRatingDeltaCurrent;
                SetFavoriteCardId(message.FavoriteCardId);
                SetFavoriteIslandId(message.FavoriteIslandId);
                _boostersBoughtToday = message.BoostersBoughtToday;
                LeagueBeforeBattle = League;
                lockChangeSignal = false;
                OnChanged();                
 
            }

            Debug.Log("global ratign : " + message.GlobalRating);
            supportId = message.SupportId;
            // These two setters run outside the lock, so each raises its own Changed event.
            SetGlobalRating(message.GlobalRating);
            SetOilMaxValue(message.MaxOil);
        }

        public static void SetStringValue(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        /// <summary>
        /// A missing key gets the default written back, so the next read finds it.
        /// </summary>
        public static string GetStringValue(string key, string defaultValue = "")
        {
            if (PlayerPrefs.HasKey(key))
                return PlayerPrefs.GetString(key);

            PlayerPrefs.SetString(key, defaultValue);
            return defaultValue;
        }

        public static void SetBoolValue(string key, bool value)
        {
            // Bools are stored as the ints 0 or 1; GetBoolValue treats any non-zero int as true.
            PlayerPrefs.SetInt(key, Convert.ToInt32(value));
        }

        public static bool GetBoolValue(string key, bool defaultValue = false)
        {
            if (PlayerPrefs.HasKey(key))
                return Convert.ToBoolean(PlayerPrefs.GetInt(key));

            PlayerPrefs.SetInt(key, Convert.ToInt32(defaultValue));
            return defaultValue;
        }

        public static void SetUInt16Value(string key, UInt16 value)
        {
            PlayerPrefs.SetString(key, value.ToString());
        }

        /// <summary>
        /// UInt16, UInt32, Int64 and UInt64 values are stored as decimal strings. If the stored
        /// text does not parse, TryParse leaves result at 0, so a non-numeric value reads as 0
        /// rather than as the default.
        /// </summary>
        public static UInt16 GetUInt16Value(string key, UInt16 defaultValue = 0)
        {
            if (PlayerPrefs.HasKey(key))
            {
                UInt16 result;
                UInt16.TryParse(PlayerPrefs.GetString(key), out result);

                return result;
            }

            PlayerPrefs.SetString(key, defaultValue.ToString());
            return defaultValue;
        }

        public static void SetInt32Value(string key, Int32 value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        /// <summary>
        /// Int32 values use PlayerPrefs' native int storage rather than strings.
        /// </summary>
        public static Int32 GetInt32Value(string key, Int32 defaultValue = 0)
        {
            if (PlayerPrefs.HasKey(key))
                return PlayerPrefs.GetInt(key);

            PlayerPrefs.SetInt(key, defaultValue);
            return defaultValue;
        }

        public static void SetUInt32Value(string key, UInt32 value)
        {
            PlayerPrefs.SetString(key, value.ToString());
        }

        public static UInt32 GetUInt32Value(string key, UInt32 defaultValue = 0)
        {
            if (PlayerPrefs.HasKey(key))
            {
                UInt32 result;
                UInt32.TryParse(PlayerPrefs.GetString(key), out result);

                return result;
            }

            PlayerPrefs.SetString(key, defaultValue.ToString());
            return defaultValue;
        }

        public static void SetInt64Value(string key, Int64 value)
        {
            PlayerPrefs.SetString(key, value.ToString());
        }

        public static Int64 GetInt64Value(string key, Int64 defaultValue = 0)
        {
            if (PlayerPrefs.HasKey(key))
            {
                Int64 result;
                Int64.TryParse(PlayerPrefs.GetString(key), out result);

                return result;
            }

            PlayerPrefs.SetString(key, defaultValue.ToString());
            return defaultValue;
        }

        public static void SetUInt64Value(string key, UInt64 value)
        {
            PlayerPrefs.SetString(key, value.ToString());
        }

        public static UInt64 GetUInt64Value(string key, UInt64 defaultValue = 0)
        {
            if (PlayerPrefs.HasKey(key))
            {
                UInt64 result;
                UInt64.TryParse(PlayerPrefs.GetString(key), out result);

                return result;
            }

            PlayerPrefs.SetString(key, defaultValue.ToString());
            return defaultValue;
        }
    }
}
