/*
 * Reports game and session events to AppsFlyer, Google Analytics and Unity Analytics. Most Log
 * methods follow one pattern: _Prepare clears the shared _json object and stamps it with user id,
 * session id and local time, the method adds its own fields, and _Send forwards that one payload
 * to all three services under an event group and an event name. Initialize must run first, because
 * it stores the user id, creates the Google Analytics component and opens the first session.
 * Show/Close pairs measure how long something stayed open through a Timers store keyed by name,
 * and shop events read where the shop was opened from off a stack filled by AddCallPlace. Payloads
 * are built in the shared _json and _array fields, so each event must be fully sent before the
 * next one starts building.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards;
using Assets.Scripts.UI_new.InBattle.SwapMenu;
using AppsFlyerSDK;
using UnityEngine;
using UnityEngine.Analytics;

#endregion

namespace Core.Analytics
{
    /// <summary>
    /// Implements IAnalytics by fanning each event out to three services. Apart from the user and
    /// session ids, its state is scratch space (_json, _array) and the bookkeeping that pairs Show
    /// and Close calls (_timers, _callPlace, _callPlaces).
    /// </summary>
    public class AnalyticsRelease : IAnalytics
    {
        #region Inner classes

        /// <summary>
        /// Start times grouped by key, with a stack per key, so nested Show calls under the same
        /// key pair with their Close calls last-in-first-out. Example: Show at 10 s, Show at 12 s,
        /// then Close at 15 s reports 3, and a later Close at 20 s reports 10.
        /// </summary>
        private class Timers
        {
            /// <summary>
            /// A key is present only while its stack holds at least one start time; Pop removes the
            /// key when it takes the last value.
            /// </summary>
            private Dictionary<string, Stack<float>> storage = new Dictionary<string, Stack<float>>();

            /// <summary>
            /// Pushes onto the key's existing stack, or creates a one-element stack for a new key.
            /// </summary>
            public void Add(string key, float value)
            {
                if (storage.ContainsKey(key))
                    storage[key].Push(value);
                else
                {
                    var stack = new Stack<float>();
                    stack.Push(value);
                    storage.Add(key, stack);
                }
            }

            /// <summary>
            /// Returns the newest start time for the key, or 0 when the key has no pending start.
            /// Callers compute Time.time minus this value, so a Close with no matching Show reports
            /// the whole time since startup: a Close at 95 s reports a duration of 95.
            /// </summary>
            public float Pop(string key)
            {
                var result = 0f;

                if (storage.ContainsKey(key))
                {
                    if (storage[key].Count > 1)
                    {
                        result = storage[key].Pop();
                    }
                    else
                    {
                        result = storage[key].Pop();
                        // Dropping the emptied stack keeps the invariant that every stored key has
                        // a value to pop.
                        storage.Remove(key);
                    }
                }

                return result;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created in Initialize. LogSessionStop is the only method that checks it for null, so
        /// every other method that reaches Google Analytics (including every call to _Send) depends
        /// on Initialize having run.
        /// </summary>
        private GoogleAnalyticsV4 _googleAnalytics;

        /// <summary>
        /// Replaced by a fresh GUID on each LogSessionStart and stamped into every payload built by
        /// _Prepare, so events are grouped by session.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Set by Initialize and replaced only by UpdateUser when isNew is true.
        /// </summary>
        private string _userId;
        /// <summary>
        /// One-shot source label for the card information popup. LogCardInfoShow and
        /// LogCardInfoClose both read it, and Close resets it to an empty string.
        /// </summary>
        private string _callPlace;

        /// <summary>
        /// Reused payload for every event. Each Log method clears it, through _Prepare or directly,
        /// before adding fields, so no data from one event carries into the next.
        /// </summary>
        private readonly JSONObject _json = new JSONObject(JSONObject.Type.OBJECT);
        /// <summary>
        /// Reused list of card ids or item objects. It is cleared before each fill and then
        /// attached to _json as the "cards", "reward" or "tasks" field.
        /// </summary>
        private readonly JSONObject _array = new JSONObject(JSONObject.Type.ARRAY);

        /// <summary>
        /// Where the shop screens were opened from. AddCallPlace pushes a label, Show methods Peek
        /// at it, and LogCloseScreenShop and LogShopSingleClose Pop it. Peek and Pop throw
        /// InvalidOperationException on an empty Stack&lt;T&gt;, so a label must be pushed before
        /// those calls.
        /// </summary>
        private Stack<string> _callPlaces = new Stack<string>();

        /// <summary>
        /// Pending start times for the Show/Close pairs. Each pair uses one key literal (for
        /// example "screen_cards"), and both methods of a pair must use the same spelling for the
        /// duration to match.
        /// </summary>
        private Timers _timers = new Timers();

        #endregion

        #region Methods

        /// <summary>
        /// Resets _json and writes the three base fields every standard event carries. Any
        /// event-specific field must be added after this call, because the Clear would erase it.
        /// </summary>
        private void _Prepare()
        {
            _json.Clear();
            
            // Base data
            
            _json.AddField("user_id", _userId);
            _json.AddField("session_id", _sessionId);
            // DateTime.Now is the device's local time, and ToString() formats it with the current
            // culture, so the text layout depends on device settings.
            _json.AddField("time", DateTime.Now.ToString());
        }


        /// <summary>
        /// Sends the current _json to all three services. AppsFlyer and Google receive it as a
        /// compact JSON string (Google under category eventGroup, action eventName, value 0), and
        /// Unity receives it as a dictionary. Callers must finish adding fields before calling.
        /// </summary>
        private void _Send(string eventGroup, string eventName)
        {
            // AppsFlyer
            AppsFlyer.trackEvent(eventName, _json.Print(false));
            
            // Google
            _googleAnalytics.LogEvent(eventGroup, eventName, _json.Print(false), 0);

            // Unity
            UnityEngine.Analytics.Analytics.CustomEvent(eventName, _json.ToObjDictionary());
        }

        #endregion

        #region Methods of IAnalytics

        /// <summary>
        /// Must be the first call: it stores the user id, configures AppsFlyer with this app's
        /// bundle identifier, creates the Google Analytics object, and then logs session_start,
        /// which needs that object.
        /// </summary>
        public void Initialize(Guid userId)
        {
            _userId = userId.ToString();
            
            AppsFlyer.init(@"YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID(Application.identifier);
            AppsFlyer.loadConversionData(@"StartUp");

            // Loads the GAv4 prefab from Resources and instantiates a copy. The cast assumes
            // Resources.Load found an object of that type.
            _googleAnalytics = (GoogleAnalyticsV4)UnityEngine.Object.Instantiate(
                Resources.Load(@"Prefabs/GoogleAnalyticsV4/GAv4", typeof(GoogleAnalyticsV4)));
            _googleAnalytics.bundleVersion = Options.Version.GetVersion();
            // Turns on uncaught exception reporting in the Google Analytics component before the
            // session starts.
            _googleAnalytics.UncaughtExceptionReporting = true;
            
            // Runs last, because LogSessionStart calls StartSession on the object created above.
            LogSessionStart();
        }

        /// <summary>
        /// Starts a new logical session: the fresh id goes into _sessionId before _Prepare, so
        /// session_start already carries the new id.
        /// </summary>
        public void LogSessionStart()
        {
            _sessionId = Guid.NewGuid().ToString();
            _Prepare();
            // StartSession is called before _Send, so the session_start event is logged inside the
            // newly started Google session.
            _googleAnalytics.StartSession();
            _Send(@"session", @"session_start");
        }

        /// <summary>
        /// Sends session_stop to each service directly instead of through _Send, so the Google part
        /// can be skipped when Initialize never created the component.
        /// </summary>
        public void LogSessionStop()
        {
            _Prepare();
            AppsFlyer.trackEvent(@"session_stop", _json.Print(false));
            if (_googleAnalytics != null)
            {
                _googleAnalytics.StopSession();
                _googleAnalytics.LogEvent(@"session", @"session_stop", _json.Print(false), 0);
            }
            UnityEngine.Analytics.Analytics.CustomEvent(@"session_stop", _json.ToObjDictionary());
        }

        /// <summary>
        /// Logs the pause or resume, then tracks tutorial timing. The pause event is sent before
        /// the tutorial calls, because those calls run _Prepare and would clear the pause payload.
        /// </summary>
        public void LogSessionPause(bool isPaused)
        {
            _Prepare();
            _json.AddField("paused", isPaused);
            AppsFlyer.trackEvent(@"session_pause", _json.Print(false));
            // StopSession runs for both values of isPaused.
            _googleAnalytics.StopSession();
            _googleAnalytics.LogEvent(@"session", @"session_pause", _json.Print(false), 0);
            UnityEngine.Analytics.Analytics.CustomEvent(@"session_pause", _json.ToObjDictionary());

            // Tutorial
            if (isPaused)
            {
                // Reset tutorial time
                if (Tutor.isTutorActive)
                    LogTutorialExitStep(Tutor.activeStepNumber);
            }
            else
            {
                // Start tutorial time
                LogTutorialEnterStep(Tutor.activeStepNumber);
            }
        }
        
        /// <summary>
        /// Accepts a device token and does nothing with it.
        /// </summary>
        public void RegisterUninstallApple(byte[] token)
        {
        }

        /// <summary>
        /// Uses AppsFlyer's purchase event and Unity's Transaction call, and sends nothing to
        /// Google. _json is cleared without base fields, so no user or session id goes with it.
        /// Revenue and quantity are sent as strings. Example: revenue 4.99m and quantity 1 become
        /// "4.99" and "1".
        /// </summary>
        public void LogInAppPurchase(string productId, decimal revenue, string currency, int quantity)
        {
            _json.Clear();
            _json.AddField("af_currency", currency);
            _json.AddField("af_revenue", revenue.ToString());
            _json.AddField("af_quantity", quantity.ToString());
            AppsFlyer.trackRichEvent("af_purchase", _json.ToDictionary());

            // The receipt and signature arguments are passed as null.
            UnityEngine.Analytics.Analytics.Transaction(productId, revenue, currency, null, null);
        }

        public void LogRestoreNetwork()
        {
            _Prepare();
            _Send(@"network", @"network_restored");
        }

        /// <summary>
        /// Changes the stored user id only for a new user. For an existing user nothing is stored
        /// or sent.
        /// </summary>
        public void UpdateUser(Guid userId, bool isNew)
        {
            if (isNew)
            {
                _userId = userId.ToString();

                // _Prepare runs after _userId is replaced, so user_update already carries the new
                // id.
                _Prepare();
                _Send(@"user", @"user_update");
            }
        }

        /// <summary>
        /// This method and the two that follow send the same payload shape and differ only in event
        /// name. The enter and exit variants are also called from LogSessionPause.
        /// </summary>
        public void LogTutorialStep(int stepId)
        {
            _Prepare();
            _json.AddField("tutorial_step", stepId);
            _Send(@"tutorial", @"tutorial_step_id");
        }

        public void LogTutorialEnterStep(int stepId)
        {
            _Prepare();
            _json.AddField("tutorial_step", stepId);
            _Send(@"tutorial", @"tutorial_enter_step_id");
        }

        public void LogTutorialExitStep(int stepId)
        {
            _Prepare();
            _json.AddField("tutorial_step", stepId);
            _Send(@"tutorial", @"tutorial_exit_step_id");
        }

        /// <summary>
        /// Records a screen view with Google's LogScreen and a Unity "screen" event. Nothing goes
        /// to AppsFlyer, and the payload has no base fields.
        /// </summary>
        public void LogChangeMenu(string name)
        {
            _googleAnalytics.LogScreen(name);

            _json.Clear();
            _json.AddField("screen", name);
            UnityEngine.Analytics.Analytics.CustomEvent(@"screen", _json.ToObjDictionary());
        }

        /// <summary>
        /// Starts the "common_popup" timer before sending. All common popups share this key, so
        /// nested popups pair by order, not by popup name.
        /// </summary>
        public void LogShowCommonPopup(string popup)
        {
            _timers.Add("common_popup", Time.time);

            _Prepare();
            _json.AddField("popup", popup);
            _Send(@"popup", @"common_popup_show");
        }

        public void LogCloseCommonPopup(string popup)
        {
            _Prepare();
            _json.AddField("popup", popup);
            // Time.time is in seconds, so the duration is in seconds. Example: shown at 40.0,
            // closed at 52.5, duration 12.5.
            _json.AddField("duration", Time.time - _timers.Pop("common_popup"));
            _Send(@"popup", @"common_popup_close");
        }

        public void LogResourceHintShow(string type)
        {
            _timers.Add("resource_hint", Time.time);

            _Prepare();
            _json.AddField("type", type);
            _Send(@"resources", @"resource_hint_show");
        }

        public void LogResourceHintClose(string type)
        {
            _Prepare();
            _json.AddField("type", type);
            _json.AddField("duration", Time.time - _timers.Pop("resource_hint"));
            _Send(@"resources", @"resource_hint_close");
        }

        #region Debug. For android wars shenanigans

        /// <summary>
        /// Forwards a raw string to all three services. AppsFlyer and Google receive the text
        /// unchanged, while Unity gets it wrapped in a one-field "data" object.
        /// </summary>
        public void LogDeveloperData(string data)
        {
            AppsFlyer.trackEvent(@"developer_data", data);
            
            _googleAnalytics.LogEvent(@"developer", @"developer_data", data, 0);
            
            _json.Clear();
            _json.AddField("data", data);
            UnityEngine.Analytics.Analytics.CustomEvent(@"developer_data", _json.ToObjDictionary());
        }

        #endregion

        #region Cards

        public void LogShowScreenCards()
        {
            _timers.Add("screen_cards", Time.time);

            _Prepare();
            _Send(@"card", @"screen_cards_show");
        }

        public void LogCloseScreenCards()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("screen_cards"));
            _Send(@"card", @"screen_cards_close");
        }
        
        /// <summary>
        /// Card ids are sent as the enum's integer value, and the extend type as its enum name.
        /// </summary>
        public void LogCardExtendClick(CardData card, CardExtendType type) 
        {
            _Prepare();
            _json.AddField("card_id", (int)card.Id);
            _json.AddField("type", type.ToString());
            _Send(@"card", @"card_extend_click");
        }
        
        public void LogCardManageClick(CardData card, CardManageType type)
        {
            _Prepare();
            _json.AddField("card_id", (int)card.Id);
            _json.AddField("type", type.ToString());
            _Send(@"card", @"card_manage_click");
        }

        public void LogCardClick(CardData card, bool isInDeck) 
        {
            _Prepare();
            _json.AddField("card_id", (int)card.Id);
            _json.AddField("is_in_deck",isInDeck);
            _Send(@"card", @"card_click");
        }

        /// <summary>
        /// Sets the source label for the next card information popup only. LogCardInfoClose resets
        /// it to empty, so a later popup without a new SetCallPlace call sends an empty "from".
        /// </summary>
        public void SetCallPlace(string callPlace)
        {
            _callPlace = callPlace;
        }

        /// <summary>
        /// Starts the "card_information" timer and records the card id, whether the player owns the
        /// card, and the current source label.
        /// </summary>
        public void LogCardInfoShow(CardData card)
        {
            _timers.Add("card_information", Time.time);

            _Prepare();
            _json.AddField("card_id", (int) card.Id);
            _json.AddField("avaliable", card.HasThisCard);
            _json.AddField("from", _callPlace);
            _Send(@"card", @"card_information_popup_show");
        }

        public void LogCardInfoClose(CardData card)
        {
            _Prepare();
            _json.AddField("card_id", (int)card.Id);
            _json.AddField("avaliable", card.HasThisCard);
            _json.AddField("from", _callPlace);
            _json.AddField("duration", Time.time - _timers.Pop("card_information"));
            // Reset after the "from" field has been written, so the close event still reports the
            // label the popup was opened with.
            _callPlace = string.Empty;
            _Send(@"card", @"card_information_popup_close");
        }
        
        /// <summary>
        /// Cards are copied into _array as integers before _Prepare. That order is fine, because
        /// _Prepare clears only _json.
        /// </summary>
        public void LogChangeDeck(byte deckIndex, IslandIdEnum islandId, List<CardIdEnum> cards)
        {
            _array.Clear();
            foreach (var card in cards)
                _array.Add((int)card);

            _Prepare();
            _json.AddField("deck_id", deckIndex);
            _json.AddField("island_id", (int) islandId);
            // Attaches the filled _array as the "cards" field. The deck index is sent as a number,
            // and the island as its enum value.
            _json.AddField("cards", _array);
            _Send(@"deck", @"change_deck");
        }
        
        public void LogClearDeck(byte deckIndex)
        {
            _Prepare();
            _json.AddField("deck_id", deckIndex);
            _Send(@"deck", @"clear_deck");
        }
        
        public void LogUpgradeCard(CardData card, int newLevel)
        {
            _Prepare();
            _json.AddField("card_id", (int) card.Id);
            _json.AddField("new_level", newLevel);
            _Send(@"card", @"upgrade_card");
        }
        
        public void LogIslandButtonClick()
        {
            _Prepare();
            _Send(@"card", @"island_button_click");
        }
        
        public void LogIslandImageClick()
        {
            _Prepare();
            _Send(@"card", @"island_image_click");
        }

        #endregion

        #region Islands

        /// <summary>
        /// The scroll direction is sent as the ScrollSide enum name.
        /// </summary>
        public void LogScrollIslandInPopup(IslandIdEnum islandId, ScrollSide side)
        {
            _Prepare();
            _json.AddField("island_id", (int)islandId);
            _json.AddField("side", side.ToString());
            _Send(@"island", @"select_island_popup_scroll");
        }
        
        public void LogSelectIsland(IslandIdEnum islandId)
        {
            _Prepare();
            _json.AddField("island_id", (int)islandId);
            _Send(@"island", @"select_island");
        }

        public void LogShowSelectIslandPopup(IslandIdEnum islandId)
        {
            _timers.Add("select_island_popup", Time.time);

            _Prepare();
            _json.AddField("island_id", (int)islandId);
            _Send(@"island", @"select_island_popup_show");
        }

        public void LogCloseSelectIslandPopup(IslandIdEnum islandId)
        {
            _Prepare();
            _json.AddField("island_id", (int)islandId);
            _json.AddField("duration", Time.time - _timers.Pop("select_island_popup"));
            _Send(@"island", @"select_island_popup_close");
        }

        #endregion

        #region Battle

        /// <summary>
        /// Battle-screen pair: the time between these two calls is reported as the close event's
        /// duration.
        /// </summary>
        public void LogShowScreenBattle()
        {
            _timers.Add("screen_battle", Time.time);

            _Prepare();
            _Send(@"battle", @"screen_battle_show");
        }

        public void LogCloseScreenBattle()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("screen_battle"));
            _Send(@"battle", @"screen_battle_close");
        }

        public void LogTrainingCombat()
        {
            _Prepare();
            _Send(@"battle", @"training_combat_click");
        }

        public void LogStartSearchCombat()
        {
            _Prepare();
            _Send(@"battle", @"start_search_combat");
        }

        public void LogCancelSearchCombat()
        {
            _Prepare();
            _Send(@"battle", @"cancel_search_combat");
        }

        #endregion

        #region Dot menu

        public void LogOpenDotMenu()
        {
            _Prepare();
            _Send(@"dot_menu", @"open_dot_menu");
        }

        public void LogCloseDotMenu()
        {
            _Prepare();
            _Send(@"dot_menu", @"close_dot_menu");
        }

        public void LogDotMenuJump(DotMenuJumps menu)
        {
            _Prepare();
            _json.AddField("menu", menu.ToString());
            _Send(@"dot_menu", @"dot_menu_jump");
        }

        #endregion

        #region Leagues

        public void LogShowLeaguesMenu()
        {
            _timers.Add("leagues_menu", Time.time);

            _Prepare();
            _Send(@"leagues", @"leagues_menu_show");
        }

        public void LogCloseLeaguesMenu()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("leagues_menu"));
            _Send(@"leagues", @"leagues_menu_close");
        }

        public void LogShowLeagueInfo(int leagueId)
        {
            _timers.Add("select_league_info", Time.time);

            _Prepare();
            _json.AddField("league_id", leagueId);
            _Send(@"leagues", @"select_league_info_show");
        }

        public void LogCloseLeagueInfo(int leagueId)
        {
            _Prepare();
            _json.AddField("league_id", leagueId);
            _json.AddField("duration", Time.time - _timers.Pop("select_league_info"));
            _Send(@"leagues", @"select_league_info_close");
        }

        #endregion

        #region Combat

        /// <summary>
        /// Times how long the in-battle scene stayed open, separately from the "combat" timer that
        /// LogStartCombat starts.
        /// </summary>
        public void LogShowInBattle(Guid combatId)
        {
            _timers.Add("in_battle", Time.time);

            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _Send(@"combat", @"scene_inbattle_show");
        }

        public void LogCloseInBattle(Guid combatId)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("duration", Time.time - _timers.Pop("in_battle"));
            _Send(@"combat", @"scene_inbattle_close");
        }

        /// <summary>
        /// Starts the "combat" timer, which is closed by LogCombatEnded or LogCombatInterrupted. If
        /// both are called for one start, the second finds no pending time and reports Time.time as
        /// its duration.
        /// </summary>
        public void LogStartCombat(Guid combatId, IslandIdEnum islandId, List<CardIdEnum> cards)
        {
            _timers.Add("combat", Time.time);

            _array.Clear();
            foreach (var card in cards)
                _array.Add((int) card);

            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("island_id", (int) islandId);
            _json.AddField("cards", _array);
            _Send(@"combat", @"start_combat");
        }

        /// <summary>
        /// The winner is sent as its enum name, and the duration comes from the "combat" timer
        /// started in LogStartCombat.
        /// </summary>
        public void LogCombatEnded(Guid combatId, Winner winner, byte towerHealt = 0)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("winner", winner.ToString());
            _json.AddField("duration", Time.time - _timers.Pop("combat"));
            
            // tower_health is added only when somebody won. For Winner.Nobody it is omitted even
            // if a value was passed. When the caller leaves it out, it defaults to 0.
            if (winner != Winner.Nobody)
                _json.AddField("tower_health", towerHealt);
            
            _Send(@"combat", @"combat_ended");
        }

        /// <summary>
        /// Uses the same "combat" timer key as LogCombatEnded, so this call consumes the start time
        /// instead.
        /// </summary>
        public void LogCombatInterrupted(Guid combatId, CombatInterruptReason reason)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("reason", reason.ToString());
            _json.AddField("duration", Time.time - _timers.Pop("combat"));
            _Send(@"combat", @"combat_interrupted");
        }

        public void LogShowCombatResult(Guid combatId)
        {
            _timers.Add("combat_result", Time.time);

            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _Send(@"combat", @"combat_result_show");
        }

        public void LogCloseCombatResult(Guid combatId)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("duration", Time.time - _timers.Pop("combat_result"));
            _Send(@"combat", @"combat_result_close");
        }

        /// <summary>
        /// Returns early, sending nothing, while the battle manager is recalculating.
        /// </summary>
        public void LogCombatUnitSpawn(Guid combatId, GameObjectBase obj)
        {
            // Not sent during recalculation
            if (GameCore.Instance.BattleManager.RecalculationInProgress)
                return;
            
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("card_id", (int) obj.LogicalObject.GetCardId());
            // Labels the unit "Enemy" when its player type differs from the local player's type,
            // and "Player" otherwise.
            _json.AddField("owner", GameCore.Instance.BattleManager.PlayerType != obj.LogicalObject.GetPlayerType()
                ? "Enemy"
                : "Player");
            _Send(@"combat", @"combat_unit_spawn");
        }

        /// <summary>
        /// Same recalculation guard as the spawn event. The payload also carries the unit's reward
        /// as an integer.
        /// </summary>
        public void LogCombatUnitDie(Guid combatId, GameObjectBase obj)
        {
            // Not sent during recalculation
            if (GameCore.Instance.BattleManager.RecalculationInProgress)
                return;
            
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("card_id", (int) obj.LogicalObject.GetCardId());
            _json.AddField("reward", (int) obj.LogicalObject.GetReward());
            _Send(@"combat", @"combat_unit_die");
        }

        public void LogPutCardToHand(Guid combatId, CardData cardData)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("card_id", (int) cardData.Id);
            _Send(@"combat", @"put_card_to_hand");
        }

        /// <summary>
        /// Lists the card ids offered for exchange, then starts the "exchange_cards" timer.
        /// </summary>
        public void LogShowExchangeCards(Guid combatId, CardSwapData[] swapData)
        {
            _array.Clear();

            foreach (var data in swapData)
                _array.Add((int) data.Card.CardData.Id);

            _timers.Add("exchange_cards", Time.time);

            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("cards", _array);
            _Send(@"combat", @"exchange_cards_show");
        }

        /// <summary>
        /// Rebuilds the card list from the swap data passed at close time, so the close event
        /// reports the cards as they are at that point.
        /// </summary>
        public void LogCloseExchangeCards(Guid combatId, CardSwapData[] swapData)
        {
            _array.Clear();

            foreach (var data in swapData)
                _array.Add((int) data.Card.CardData.Id);

            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("cards", _array);
            _json.AddField("duration", Time.time - _timers.Pop("exchange_cards"));
            _Send(@"combat", @"exchange_cards_close");
        }

        public void LogShowEmojiPane(Guid combatId)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _Send(@"combat", @"show_emoji_pane");
        }

        public void LogHideEmojiPane(Guid combatId)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _Send(@"combat", @"hide_emoji_pane");
        }

        public void LogShowEmoji(Guid combatId, byte emojiId)
        {
            _Prepare();
            _json.AddField("combat_id", combatId.ToString());
            _json.AddField("emoji_id", emojiId);
            _Send(@"combat", @"show_emoji");
        }

        #endregion

        #region Expeditions

        public void LogShowScreenExpeditions()
        {
            _timers.Add("screen_expeditions", Time.time);

            _Prepare();
            _Send(@"expeditions", @"screen_expeditions_show");
        }

        public void LogCloseScreenExpeditions()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("screen_expeditions"));
            _Send(@"expeditions", @"screen_expeditions_close");
        }

        /// <summary>
        /// The expedition id is sent as a number. The later expedition events send it alongside
        /// their own fields: oil spent, discarded time, or durations.
        /// </summary>
        public void LogExpeditionStart(uint expeditionId)
        {
            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _Send(@"expeditions", @"start_expedition");
        }

        public void LogExpeditionImmediate(uint expeditionId, int oil)
        {
            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _json.AddField("oil", oil);
            _Send(@"expeditions", @"immediate_expedition");
        }

        public void LogExpeditionBoost(uint expeditionId, uint discardTime)
        {
            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _json.AddField("discard_time", discardTime);
            _Send(@"expeditions", @"boost_expedition");
        }

        public void LogTakeExpeditionReward(uint expeditionId)
        {
            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _Send(@"expeditions", @"take_expedition_reward");
        }

        public void LogShowExpeditionInfo(uint expeditionId)
        {
            _timers.Add("expedition_info", Time.time);

            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _Send(@"expeditions", @"expedition_info_show");
        }

        public void LogCloseExpeditionInfo(uint expeditionId)
        {
            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _json.AddField("duration", Time.time - _timers.Pop("expedition_info"));
            _Send(@"expeditions", @"expedition_info_close");
        }

        /// <summary>
        /// Builds one JSON object per initialized reward with its type, its count as an integer,
        /// and a card id only for card rewards. Uninitialized slots are skipped, so the array can
        /// be shorter than rewards.
        /// </summary>
        public void LogShowTakeCards(uint expeditionId, RewardCard[] rewards)
        {
            _timers.Add("expedition_take_cards", Time.time);

            _array.Clear();

            foreach (var reward in rewards)
            {
                // Skipped before GetReward is called on the slot.
                if (!reward.Initialized)
                    continue;

                var item = new JSONObject(JSONObject.Type.OBJECT);
                item.AddField("type", reward.GetReward().RewardType.ToString());
                // The cast to ExpeditionRewardCard is made only when the reward type is Card.
                if (reward.GetReward().RewardType == ExpeditionRewardTypeEnum.Card)
                    item.AddField("card_id: ", (int) ((ExpeditionRewardCard) reward.GetReward()).CardId);
                item.AddField("count", (int) reward.GetReward().Count);
                _array.Add(item);
            }

            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _json.AddField("reward", _array);
            _Send(@"expeditions", @"expedition_take_cards_show");
        }
        
        public void LogCloseTakeCards(uint expeditionId)
        {
            _Prepare();
            _json.AddField("expedition_id", expeditionId);
            _json.AddField("duration", Time.time - _timers.Pop("expedition_take_cards"));
            _Send(@"expeditions", @"expedition_take_cards_close");
        }

        #endregion

        #region Shop

        /// <summary>
        /// Pushes a source label for the shop screens. Each Close method that pops should be
        /// matched by one push, or a later event reads the wrong label.
        /// </summary>
        public void AddCallPlace(string callPlace)
        {
            _callPlaces.Push(callPlace);
        }  
        
        /// <summary>
        /// Reads the top label without removing it, so the matching close event can report the same
        /// source.
        /// </summary>
        public void LogShowScreenShop()
        {
            _timers.Add("screen_shop", Time.time);

            _Prepare();
            _json.AddField("from", _callPlaces.Peek());
            _Send(@"shop", @"screen_shop_show");
        }

        public void LogCloseScreenShop()
        {
            _Prepare();
            // Pops the label that LogShowScreenShop reported, which exposes the previous source
            // for any outer shop screen.
            _json.AddField("from", _callPlaces.Pop());
            _json.AddField("duration", Time.time - _timers.Pop("screen_shop"));
            _Send(@"shop", @"screen_shop_close");
        }

        public void LogShopSingleShow(string type)
        {
            _timers.Add("shop_single", Time.time);
            
            _Prepare();
            _json.AddField("type", type);
            _json.AddField("from", _callPlaces.Peek());
            _Send(@"shop", @"shop_single_show");
        }

        public void LogShopSingleClose(string type)
        {
            _Prepare();
            _json.AddField("type", type);
            _json.AddField("from", _callPlaces.Pop());
            _json.AddField("duration", Time.time - _timers.Pop("shop_single"));
            _Send(@"shop", @"shop_single_close");
        }

        /// <summary>
        /// Peeks at the current source label and starts the "purchase_info" timer.
        /// </summary>
        public void LogPurchaseInfoShow(string type)
        {
            _timers.Add("purchase_info", Time.time);

            _Prepare();
            _json.AddField("type", type);
            _json.AddField("from", _callPlaces.Peek());
            _Send(@"shop", @"purchase_info_show");
        }

        public void LogPurchaseInfoClose(string type)
        {
            _Prepare();
            _json.AddField("type", type);
            // Uses Peek rather than Pop, so the label stays on the stack.
            _json.AddField("from", _callPlaces.Peek());
            _json.AddField("duration", Time.time - _timers.Pop("purchase_info"));
            _Send(@"shop", @"purchase_info_close");
        }

        /// <summary>
        /// Records a completed purchase with the current source label. The product id field depends
        /// on the purchase type, and a type other than Internal or External adds no product_id.
        /// </summary>
        public void LogPurchaseDone(string type, ProductId productId)
        {
            _Prepare();
            _json.AddField("type", type);
            _json.AddField("from", _callPlaces.Peek());
            switch (productId.GetPurchaseType())
            {
                case PurchaseTypeEnum.Internal:
                    _json.AddField("product_id", (productId as InternalProductId).Id);
                    break;
                case PurchaseTypeEnum.External:
                    _json.AddField("product_id", (productId as ExternalProductId).Id);
                    break;
            }

            
            _Send(@"shop", @"purchase_done");
        }

        #endregion

        #region Loyalty

        public void LogLoyaltyShow()
        {
            _timers.Add("loyalty", Time.time);

            _Prepare();
            _Send(@"loyalty", @"loyalty_show");
        }
        
        public void LogLoyaltyClose()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("loyalty"));
            _Send(@"loyalty", @"loyalty_close");
        }
        
        /// <summary>
        /// For card rewards it sends the first card's id and CardsForAdd cast to float. Other
        /// reward types send ResourcesCount as the count.
        /// </summary>
        public void LogLoyaltyTakeReward(LoyaltyReward reward)
        {
            _Prepare();
            _json.AddField("type", reward.Type.ToString());
            if (reward.Type == RewardType.Card)
            {
                // First() throws InvalidOperationException when the reward has no cards.
                _json.AddField("card_id: ", (int) reward.Reward.Cards.First().Id);
                _json.AddField("count", (float) reward.CardsForAdd);
            }
            else
            {
                _json.AddField("count", reward.ResourcesCount);
            }
            _Send(@"loyalty", @"loyalty_take_reward");
        }
        
        public void LogLoyaltyStartTry(ushort number)
        {
            _Prepare();
            _json.AddField("number", number);
            _Send(@"loyalty", @"loyalty_start_try");
        }

        #endregion
        
        #region Rating

        public void LogRatingsShow()
        {
            _timers.Add("ratings", Time.time);

            _Prepare();
            _Send(@"ratings", @"ratings_show");
        }
        
        public void LogRatingsClose()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("ratings"));
            _Send(@"ratings", @"ratings_close");
        }

        /// <summary>
        /// Player ids are sent as unsigned 64-bit numbers, both when the player info opens and when
        /// it closes.
        /// </summary>
        public void LogRatingsPlayerInfoShow(ulong playerId)
        {
            _timers.Add("ratings_player_info", Time.time);

            _Prepare();
            _json.AddField("player_id", playerId);
            _Send(@"ratings", @"ratings_player_info_show");
        }
        
        public void LogRatingsPlayerInfoClose(ulong playerId)
        {
            _Prepare();
            _json.AddField("player_id", playerId);
            _json.AddField("duration", Time.time - _timers.Pop("ratings_player_info"));
            _Send(@"ratings", @"ratings_player_info_close");
        }
        #endregion
        
        #region Settings

        public void LogSettingsShow()
        {
            _timers.Add("settings", Time.time);

            _Prepare();
            _Send(@"settings", @"settings_show");
        }
        
        public void LogSettingsClose()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("settings"));
            _Send(@"settings", @"settings_close");
        }
        
        public void LogSettingsGameCenter()
        {
            _Prepare();
            _Send(@"settings", @"settings_game_center");
        }
        
        public void LogSettingsNameShow()
        {
            _timers.Add("settings_name", Time.time);

            _Prepare();
            _Send(@"settings", @"settings_name_show");
        }
        
        /// <summary>
        /// Only an empty string counts as unchanged, and that is also the default. is_changed is
        /// written as the text "true" or "false", not as a boolean. new_name is added only when the
        /// name changed.
        /// </summary>
        public void LogSettingsNameClose(string name = "")
        {
            _Prepare();
            if (name == String.Empty)
            {
                _json.AddField("is_changed","false");
            }
            else
            {
                _json.AddField("is_changed","true");
                _json.AddField("new_name", name);
            }

            _json.AddField("duration", Time.time - _timers.Pop("settings_name"));
            _Send(@"settings", @"settings_name_close");
        }
        
        public void LogSettingsLanguage(string language)
        {
            _Prepare();
            _json.AddField("language", language);
            _Send(@"settings", @"settings_language");
        }
        
        /// <summary>
        /// The volume is forwarded exactly as the settings screen passes it.
        /// </summary>
        public void LogSettingsMusicVolume(float volume)
        {
            _Prepare();
            _json.AddField("volume", volume);
            _Send(@"settings", @"settings_music_volume");
        }
        
        public void LogSettingsMusicSwitch(bool available)
        {
            _Prepare();
            _json.AddField("available", available);
            _Send(@"settings", @"settings_music_switch");
        }
        
        public void LogSettingsSoundEffectSwitch(bool available)
        {
            _Prepare();
            _json.AddField("available", available);
            _Send(@"settings", @"settings_sound_effect_switch");
        }
        
        public void LogSettingsEmojiSwitch(bool available)
        {
            _Prepare();
            _json.AddField("available", available);
            _Send(@"settings", @"settings_emoji_switch");
        }
        
        public void LogSettingsConfidentiality()
        {
            _Prepare();
            _Send(@"settings", @"settings_confidentiality");
        }
        
        public void LogSettingsTermsOfUse()
        {
            _Prepare();
            _Send(@"settings", @"settings_terms_of_use");
        }
        #endregion
        #region Daily Task
        
        /// <summary>
        /// Adds one object per task with its key and raw progress value, plus the icon number.
        /// Dictionary order decides the order of the array entries.
        /// </summary>
        public void LogDailyTaskShow(Dictionary<string,float> tasks, int icon)
        {
            _timers.Add("dailytask", Time.time);
            
            _Prepare();
            // Cleared after _Prepare. This is safe because _Prepare touches only _json.
            _array.Clear();
            foreach (var task in tasks)
            {
                var item = new JSONObject(JSONObject.Type.OBJECT);
                item.AddField("task", task.Key);
                item.AddField("progress", task.Value);
                _array.Add(item);
            }
            _json.AddField("tasks", _array);
            _json.AddField("icon", icon);
            _Send(@"dailytask", @"dailytask_show");
        }
        
        public void LogDailyTaskClose()
        {
            _Prepare();
            _json.AddField("duration", Time.time - _timers.Pop("dailytask"));
            _Send(@"dailytask", @"dailytask_close");
        }
        
        /// <summary>
        /// Old and new progress values are sent unscaled, unlike the swap event below.
        /// </summary>
        public void LogDailyTaskNotification(string task, float progressOld, float progressNew)
        {
            _Prepare();
            _json.AddField("task", task);
            _json.AddField("progress_old", progressOld);
            _json.AddField("progress_new", progressNew);
            _Send(@"dailytask", @"dailytask_notification");
        }
        
        public void LogDailyTaskNotificationCompleted(string task)
        {
            _Prepare();
            _json.AddField("task", task);
            _Send(@"dailytask", @"dailytask_notification_completed");
        }
        
        public void LogDailyTaskCompleted(string task)
        {
            _Prepare();
            _json.AddField("task", task);
            _Send(@"dailytask", @"dailytask_completed");
        }
        
        public void LogDailyTaskSwap(string task, float progress)
        {
            _Prepare();
            _json.AddField("task", task);
            // Progress is multiplied by 100 before sending. Example: 0.35 becomes 35, while the
            // show and notification events send the raw 0.35.
            _json.AddField("progress", progress*100);
            _Send(@"dailytask", @"dailytask_swap");
        }
        #endregion
        
        #endregion
    }
}
