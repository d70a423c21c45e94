/*
 * Implements IAnalytics with an empty body in every method, so each tracking call made through it
 * returns at once, records nothing and keeps none of its arguments. Because it holds no state,
 * calls may come in any order, even before Initialize.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards;
using Assets.Scripts.UI_new.InBattle.SwapMenu;

namespace Core.Analytics
{
    public class AnalyticsDebug : IAnalytics
    {
        /// <summary>
        /// The user id is not stored, so there is no link between this call and later ones.
        /// </summary>
        public void Initialize(Guid userId)
        {
        }

        /// <summary>
        /// Session start, stop and pause leave no trace, so no session length can come out of this
        /// class.
        /// </summary>
        public void LogSessionStart()
        {
        }

        public void LogSessionStop()
        {
        }

        public void LogSessionPause(Boolean isPaused)
        {
        }

        /// <summary>
        /// The token array is not read, so a null or empty array is accepted without error.
        /// </summary>
        public void RegisterUninstallApple(Byte[] token)
        {
        }

        /// <summary>
        /// Revenue, currency and quantity are dropped unchecked; zero or negative amounts raise no
        /// error.
        /// </summary>
        public void LogInAppPurchase(String productId, Decimal revenue, String currency, Int32 quantity)
        {
        }

        public void LogRestoreNetwork()
        {
        }

        public void UpdateUser(Guid userId, Boolean isNew)
        {
        }

        /// <summary>
        /// Tutorial step ids for step, enter and exit are all ignored.
        /// </summary>
        public void LogTutorialStep(Int32 stepId)
        {
        }

        public void LogTutorialEnterStep(Int32 stepId)
        {
        }

        public void LogTutorialExitStep(Int32 stepId)
        {
        }

        /// <summary>
        /// Menu, popup and hint names are discarded; null strings are never dereferenced.
        /// </summary>
        public void LogChangeMenu(String name)
        {
        }

        public void LogShowCommonPopup(String popup)
        {
        }

        public void LogCloseCommonPopup(String popup)
        {
        }

        public void LogResourceHintShow(String type)
        {
        }

        public void LogResourceHintClose(String type)
        {
        }

        public void LogDeveloperData(String data)
        {
        }

        public void LogShowScreenCards()
        {
        }
        public void LogCloseScreenCards()
        {
        }
        /// <summary>
        /// Card actions receive CardData references but read no property of them, so null cards
        /// pass through.
        /// </summary>
        public void LogCardExtendClick(CardData card, CardExtendType type)
        {
        }
        public void LogCardManageClick(CardData card, CardManageType type)
        {
        }
        public void LogCardClick(CardData card, Boolean isInDeck)
        {
        }
        /// <summary>
        /// Neither this nor AddCallPlace keeps a call place, so no later event is tagged with one.
        /// </summary>
        public void SetCallPlace(String callPlace)
        {
        }
        public void LogCardInfoShow(CardData card)
        {
        }
        public void LogCardInfoClose(CardData card)
        {
        }
        /// <summary>
        /// The card id list is not read or copied, so the caller may keep changing it.
        /// </summary>
        public void LogChangeDeck(Byte deckIndex, IslandIdEnum islandId, List<CardIdEnum> cards)
        {
        }
        public void LogClearDeck(Byte deckIndex)
        {
        }
        public void LogUpgradeCard(CardData card, Int32 newLevel)
        {
        }
        
        public void LogIslandButtonClick()
        {
        }
        public void LogIslandImageClick()
        {
        }
        public void LogScrollIslandInPopup(IslandIdEnum islandId, ScrollSide side)
        {
        }
        public void LogSelectIsland(IslandIdEnum islandId)
        {
        }
        public void LogShowSelectIslandPopup(IslandIdEnum islandId)
        {
        }
        public void LogCloseSelectIslandPopup(IslandIdEnum islandId)
        {
        }

        public void LogShowScreenBattle()
        {
        }
        public void LogCloseScreenBattle()
        {
        }
        public void LogTrainingCombat()
        {
        }
        public void LogStartSearchCombat()
        {
        }
        public void LogCancelSearchCombat()
        {
        }
        public void LogOpenDotMenu()
        {
        }
        public void LogCloseDotMenu()
        {
        }
        public void LogDotMenuJump(DotMenuJumps menu)
        {
        }
        public void LogShowLeaguesMenu()
        {
        }
        public void LogCloseLeaguesMenu()
        {
        }
        public void LogShowLeagueInfo(Int32 leagueId)
        {
        }
        public void LogCloseLeagueInfo(Int32 leagueId)
        {
        }
        public void LogShowInBattle(Guid combatId)
        {
        }
        public void LogCloseInBattle(Guid combatId)
        {
        }
        public void LogStartCombat(Guid combatId, IslandIdEnum islandId, List<CardIdEnum> cards)
        {
        }
        /// <summary>
        /// The default towerHealt of 0 applies only when the call is made through this class's
        /// type; through IAnalytics the interface's own declaration supplies any default.
        /// </summary>
        public void LogCombatEnded(Guid combatId, Winner winner, Byte towerHealt = 0)
        {
        }

        public void LogCombatInterrupted(
	        Guid combatId,
	        CombatInterruptReason reason)
        {
        }
        public void LogShowCombatResult(Guid combatId)
        {
        }
        public void LogCloseCombatResult(Guid combatId)
        {
        }
        /// <summary>
        /// Spawned and dying units are not kept, so these calls hold no reference to a unit.
        /// </summary>
        public void LogCombatUnitSpawn(Guid combatId, GameObjectBase obj)
        {
        }
        public void LogCombatUnitDie(Guid combatId, GameObjectBase obj)
        {
        }
        public void LogPutCardToHand(Guid combatId, CardData cardData)
        {
        }
        /// <summary>
        /// Swap data arrays are neither read nor kept, for show and close alike.
        /// </summary>
        public void LogShowExchangeCards(Guid combatId, CardSwapData[] swapData)
        {
        }
        public void LogCloseExchangeCards(Guid combatId, CardSwapData[] swapData)
        {
        }
        public void LogShowEmojiPane(Guid combatId)
        {
        }
        public void LogHideEmojiPane(Guid combatId)
        {
        }
        public void LogShowEmoji(Guid combatId, Byte emojiId)
        {
        }

        public void LogShowScreenExpeditions()
        {
        }
        public void LogCloseScreenExpeditions()
        {
        }
        /// <summary>
        /// Expedition ids, oil spent and boost time are dropped without checks.
        /// </summary>
        public void LogExpeditionStart(UInt32 expeditionId)
        {
        }
        public void LogExpeditionImmediate(UInt32 expeditionId, Int32 oil)
        {
        }
        public void LogExpeditionBoost(UInt32 expeditionId, UInt32 discardTime)
        {
        }
        public void LogTakeExpeditionReward(UInt32 expeditionId)
        {
        }
        public void LogShowExpeditionInfo(UInt32 expeditionId)
        {
        }
        public void LogCloseExpeditionInfo(UInt32 expeditionId)
        {
        }
        /// <summary>
        /// The reward array is not read, so null is accepted.
        /// </summary>
        public void LogShowTakeCards(UInt32 expeditionId, RewardCard[] rewards)
        {
        }
        public void LogCloseTakeCards(UInt32 expeditionId)
        {
        }

        public void LogShowScreenShop()
        {
        }
        public void LogCloseScreenShop()
        {
        }
        public void AddCallPlace(String callPlace)
        {
        }
        public void LogShopSingleShow(String type)
        {
        }
        public void LogShopSingleClose(String type)
        {
        }
        public void LogPurchaseInfoShow(String type)
        {
        }
        public void LogPurchaseInfoClose(String type)
        {
        }
        /// <summary>
        /// The product id of a finished purchase is not recorded.
        /// </summary>
        public void LogPurchaseDone(String type, ProductId productId)
        {
        }

        public void LogLoyaltyShow()
        {
        }
        public void LogLoyaltyClose()
        {
        }
        /// <summary>
        /// Loyalty reward objects and try numbers are ignored.
        /// </summary>
        public void LogLoyaltyTakeReward(LoyaltyReward reward)
        {
        }
        public void LogLoyaltyStartTry(UInt16 number)
        {
        }

        public void LogRatingsShow()
        {
        }
        public void LogRatingsClose()
        {
        }
        /// <summary>
        /// Player ids for ratings info are ignored.
        /// </summary>
        public void LogRatingsPlayerInfoShow(UInt64 playerId)
        {
        }
        public void LogRatingsPlayerInfoClose(UInt64 playerId)
        {
        }

        public void LogSettingsShow()
        {
        }
        public void LogSettingsClose()
        {
        }
        public void LogSettingsGameCenter()
        {
        }
        public void LogSettingsNameShow()
        {
        }
        /// <summary>
        /// As with LogCombatEnded, this default applies only through the class type.
        /// </summary>
        public void LogSettingsNameClose(String name = "")
        {
        }
        public void LogSettingsLanguage(String language)
        {
        }
        /// <summary>
        /// Volume is not range-checked; any Single, including NaN, is accepted.
        /// </summary>
        public void LogSettingsMusicVolume(Single volume)
        {
        }
        public void LogSettingsMusicSwitch(Boolean available)
        {
        }
        public void LogSettingsSoundEffectSwitch(Boolean available)
        {
        }
        public void LogSettingsEmojiSwitch(Boolean available)
        {
        }
        public void LogSettingsConfidentiality()
        {
        }
        public void LogSettingsTermsOfUse()
        {
        }

        /// <summary>
        /// The task progress dictionary is not enumerated, so changes the caller makes to it have
        /// no effect here.
        /// </summary>
        public void LogDailyTaskShow(Dictionary<String, Single> tasks, Int32 icon)
        {
        }
        public void LogDailyTaskClose()
        {
        }
        /// <summary>
        /// Old and new progress values are not compared or kept.
        /// </summary>
        public void LogDailyTaskNotification(String task, Single progressOld, Single progressNew)
        {
        }
        public void LogDailyTaskNotificationCompleted(String task)
        {
        }
        public void LogDailyTaskCompleted(String task)
        {
        }
        public void LogDailyTaskSwap(String task, Single progress)
        {
        }
    }
}
