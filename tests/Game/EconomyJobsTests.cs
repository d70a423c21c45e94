/*
 * End-to-end tests of the game's economy, driven through the game's own popups, managers and
 * message layer. They cover shop and store purchases, expeditions and their premium speed-up,
 * loyalty picks, daily tasks, connection keep-alive and push-notification registration. The static
 * Economy helpers play the player's taps: they open popups, start purchases, step frames with
 * GameSession.Until until the purchases manager reports a result, and check where bought cards
 * ended up. Most test classes sit in the xUnit "Game" collection, so they do not run in parallel
 * with each other, and they take a GameSession in their constructor. EconomyShortOfCurrencyTests
 * instead builds its own session from a seed rewritten with zero coins and premium, run through
 * FreshStart. Each test ends by asserting that EngineLoop recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Network.ServerConnections;
using Assets.Scripts.Shared;
using Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.PreparedActions;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.External;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.System.Purchases.PurchasedProducts;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Coins;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Oil;
using Assets.Scripts.UI_new.ChildMenus.Shop.Modules.Premium;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.BuyBooster;
using Assets.Scripts.UI_new.Popups.BuyResources;
using Assets.Scripts.UI_new.Popups.CardInfo;
using Assets.Scripts.UI_new.Popups.ExpeditionIsLaunched;
using Assets.Scripts.UI_new.Popups.Loyalty;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.NoConnection;
using Assets.Scripts.UI_new.Popups.SingleShop;
using Assets.Scripts.UI_new.Popups.TakeCardsFromShop;
using Assets.Scripts.UI_new.Popups.TakeResourcesFromShop;
using Assets.Scripts.UI_new.RewardingSystem;
using GeneratedModel;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Player-side helpers shared by the test classes below. They act on GameCore.Instance and step
    /// frames until the game reacts, so each call returns only after the awaited state is reached
    /// or GameSession.Until gives up.
    /// </summary>
    static class Economy
    {
        /// <summary>The open popup of a type, as the player sees it; null when none is open.</summary>
        public static T Popup<T>() where T : PopupBase => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(p => !p.IsClosed);

        /// <summary>Starts a purchase as the shop module's buy button does and steps frames until the manager reports it done.</summary>
        public static PurchasesManagerEventArgs Buy(ProductId id, PurchaseTypeEnum type) =>
            Buy(() => Assert.NotEqual(0u, GameCore.Instance.PurchasesManager.BuyProduct(id, type)));

        /// <summary>The player's tap on a buy button; steps frames until the manager reports the purchase done (null when none started).</summary>
        public static PurchasesManagerEventArgs Buy(Action tap)
        {
            var shop = GameCore.Instance.PurchasesManager;
            PurchasesManagerEventArgs done = null;
            // Only the ProductPurchaseDone event is kept; every other Changed event passes by, so
            // done stays null unless a purchase actually completes.
            EventHandler<PurchasesManagerEventArgs> handler = (s, e) => { if (e.EventType == PurchasesManagerEventType.ProductPurchaseDone) done = e; };
            // The handler is attached before the tap, so a purchase that completes inside the tap
            // itself still has its event caught.
            shop.Changed += handler;
            try
            {
                tap();
                // The wait stops at whichever comes first: the done event, or the manager's
                // in-progress flag being false. When the tap starts nothing, for instance a
                // refused oil buy or an unpaid store purchase, the wait ends without a done event
                // and the method returns null. A completed purchase can leave the flag true, as a
                // booster does until its cards are taken.
                GameSession.Until(() => done != null || !shop.purchasingInProgress.value);
            }
            finally { shop.Changed -= handler; }
            return done;
        }

        /// <summary>
        /// The player's taps on the bought cards' popup: once every card is shown, the tap finalizes them with the server.
        /// The Menu scene's popup canvas, over which surplus copies fly as coins, is played as the fixture plays PopupsRoot.
        /// </summary>
        public static void TakeCards(PopupTakeCardsFromShop popup)
        {
            Assert.NotNull(popup);
            // The coins of surplus copies fly over an object found by this tag. When none exists,
            // an empty object with a RectTransform is created under the tag so that lookup finds
            // something.
            if (GameObject.FindWithTag("CanvasRootPopup") == null)
                new GameObject("CanvasRootPopup") { tag = "CanvasRootPopup" }.AddComponent<RectTransform>();
            // The Length > 0 pattern keeps All from passing on an empty array before any card has
            // spawned. The wait ends only once cards exist and every one rests at its presentation
            // pivot, the point at which the tap is accepted.
            GameSession.Until(() => UnityEngine.Object.FindObjectsOfType<PurchasedCard>() is { Length: > 0 } shown
                && shown.All(c => c.State == PurchasedCardStateEnum.StayingOnPresentationPivot));
            // A single tap finalizes all shown cards; the wait below confirms that the popup
            // closed as a result.
            popup.OnClick();
            GameSession.Until(() => popup.IsClosed);
        }

        /// <summary>ProductBoosterController's buy button: the booster's popup with its cards' ui data.</summary>
        public static PopupBuyBooster OpenBooster(InternalProductBooster booster)
        {
            // The booster's first product part is cast to ProductPartCards; a booster whose first
            // part is of another kind throws InvalidCastException here.
            var part = (ProductPartCards)booster.ProductParts[0];
            // The popup gets the booster, the UI data looked up by the part's Type and KitType,
            // and the part itself, as the shop's buy button passes them.
            return GameCore.Instance.PopupManager.CreatePopup<PopupBuyBooster>(new PopupBuyBoosterInitArgs(booster,
                GameCore.Instance.PurchasesManager.GetProductPartUiData(part.Type, part.KitType), part));
        }

        /// <summary>
        /// Takes a snapshot of the quantity owned per card id, keyed as uint to match
        /// PurchasedCardData.CardId so SurplusCoins can compare the two. ToDictionary throws if the
        /// card manager lists the same id twice.
        /// </summary>
        public static Dictionary<uint, int> Owned() => GameCore.Instance.CardManager.GetUserCards().ToDictionary(c => (uint)c.CardId, c => c.Quantity);

        /// <summary>
        /// Checks that each taken card went to the collection, or, past what its next upgrade needs, to coins; returns those coins.
        /// The cards are a copy: the popup empties the purchase's list when it closes.
        /// </summary>
        public static long SurplusCoins(List<PurchasedCardData> cards, Dictionary<uint, int> owned)
        {
            long coins = 0;
            foreach (var card in cards)
            {
                // The card's data is read now, after the take, and compared with the snapshot
                // taken before the purchase.
                var now = GameCore.Instance.CardManager.GetUserCardDataById((CardIdEnum)card.CardId);
                // A card absent from the snapshot counts from zero through GetValueOrDefault, so a
                // newly won card counts in full as received.
                int received = now.Quantity - owned.GetValueOrDefault(card.CardId);
                // The collection may not gain more copies than were bought, or lose any.
                Assert.InRange(received, 0, card.CardsCount);
                // Copies bought but not received are paid out at the rarity's return cost. For
                // example, 5 copies bought, 3 received and a return cost of 10 give 2 * 10 = 20
                // coins.
                coins += (card.CardsCount - received) * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(now.CardData.Rarity);
            }
            return coins;
        }

        /// <summary>The player's tap on a button: it clicks only while active and interactable.</summary>
        public static void Tap(UnityEngine.UI.Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData());

        /// <summary>Closes the open message popup with its button and returns the message it showed.</summary>
        public static string CloseMessage()
        {
            var popup = Popup<PopupMessage>();
            Assert.NotNull(popup);
            // The first TextMeshProUGUI under the popup holds the shown message. The tests compare
            // it with "PopupMessage_" plus a MessageConsts key, which is the form of the text as
            // shown here.
            string text = popup.GetComponentInChildren<TextMeshProUGUI>().text;
            // Closing with the callback runs the action bound to the popup's button, as the
            // player's tap would, rather than only hiding the popup.
            popup.CloseWithCallback();
            return text;
        }
    }

    /// <summary>
    /// Shop purchases paid in the game's own currencies: boosters bought for coins and oil bought
    /// for premium, each followed through to the popup that hands out what was bought.
    /// </summary>
    [Collection("Game")]
    public class EconomyShopTests
    {
        readonly GameSession _session;
        public EconomyShopTests(GameSession session) { _session = session; }

        /// <summary>
        /// The property is evaluated on every access, so it reflects the booster's current cost,
        /// which rises after each buy.
        /// </summary>
        static InternalProductBooster Booster => GameCore.Instance.PurchasesManager
            .GetProducts<InternalProductBooster>(PurchaseTypeEnum.Internal, ProductTypeEnum.Booster, ProductTypeEnum.Booster).First();

        [Fact]
        public void ABoosterBoughtInItsPopupShowsItsCardsAndTheTapFinalizesThemIntoTheCollectionOrCoins()
        {
            var user = GameCore.Instance.UserStorage;
            var shop = GameCore.Instance.PurchasesManager;
            var booster = Booster;
            // Coins and price are captured before the purchase; every later coin check is relative
            // to them.
            uint coins = user.Coins, price = booster.GetProductCost();
            var owned = Economy.Owned();
            var popup = Economy.OpenBooster(booster);
            // The second text in the popup's hierarchy is its cost label; the index depends on the
            // prefab's child order.
            var cost = popup.GetComponentsInChildren<TextMeshProUGUI>()[1];
            Assert.Equal(price.ToString(), cost.text);
            // The popup shows one BoosterCard per card the booster's card part lists.
            Assert.Equal(((ProductPartCards)booster.ProductParts[0])._cards.Count, popup.GetComponentsInChildren<BoosterCard>().Length);
            var done = Economy.Buy(popup.OnButtonBuy);
            Assert.True(done.Successful);
            Assert.NotEmpty(done.PurchasedProduct.Cards);
            Assert.Equal(coins - price, user.Coins);
            // A bought booster costs more afterwards, and the popup's label follows the new cost.
            Assert.True(price < booster.GetProductCost());
            Assert.Equal(booster.GetProductCost().ToString(), cost.text);
            // The purchase stays in progress after the done event, until the cards are taken
            // below.
            Assert.True(shop.purchasingInProgress.value);

            // The list is copied because the take popup empties the purchase's list when it
            // closes.
            var cards = done.PurchasedProduct.Cards.ToList();
            Economy.TakeCards(Economy.Popup<PopupTakeCardsFromShop>());
            Assert.False(shop.purchasingInProgress.value);
            // Coins end at the starting coins minus the price plus the surplus. For example, 1000
            // - 200 + 30 = 830.
            Assert.Equal(coins - price + Economy.SurplusCoins(cards, owned), user.Coins);
            // The booster's own popup stays open beneath the take popup and is closed here.
            popup.Close();
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void BoosterCardsLeftUntakenComeBackAsAPreparedActionAtTheNextLogin()
        {
            var prepared = GameCore.Instance.PreparedActionsManager;
            // A login before the purchase, so that the login further down is the first one after
            // it.
            _session.LogIn();
            var owned = Economy.Owned();
            var done = Economy.Buy(Booster.Id, PurchaseTypeEnum.Internal);
            Assert.True(done.Successful);
            var cards = done.PurchasedProduct.Cards.ToList();
            // The game goes down before the player's tap.
            Economy.Popup<PopupTakeCardsFromShop>().Close();
            _session.LogIn();
            // After the next login the collection is unchanged, so the untaken cards were not
            // added.
            Assert.Equal(owned, Economy.Owned());
            // Coins are read after the login, since the surplus check below is relative to the
            // server's state at that point.
            uint coins = GameCore.Instance.UserStorage.Coins;

            // MenuController's first look at the menu start.
            Assert.True(prepared.CheckPreparedAction());
            Economy.TakeCards(Economy.Popup<PopupTakeCardsFromShop>());
            Assert.Equal(coins + Economy.SurplusCoins(cards, owned), GameCore.Instance.UserStorage.Coins);
            Assert.False(prepared.CheckPreparedAction());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OilBoughtInItsPopupFromTheSingleShopFliesToTheTankAndIsRefusedWhenTheTankWouldOverflow()
        {
            var user = GameCore.Instance.UserStorage;
            // Single throws unless the shop lists exactly one internal oil product.
            var oil = GameCore.Instance.PurchasesManager.GetProducts<InternalProduct>(PurchaseTypeEnum.Internal, ProductTypeEnum.Oil, ProductTypeEnum.Oil).Single();
            // TopPanelController's "+" beside the oil, then the oil pack's buy button in the shop it opens.
            var shop = GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(new PopupSingleShopInitArgs(ProductTypeEnum.Oil, false, 0));
            var pack = shop.GetComponentInChildren<ProductOilController>();
            int bought = 0;
            // The loop buys packs until the manager refuses one. bought counts the packs that went
            // through, and each success raises the oil, so the loop reaches the refusal.
            for (PurchasesManagerEventArgs done; ; bought++)
            {
                // Oil and premium are captured before each buy to check the success and the
                // refusal separately.
                byte before = user.Oil;
                uint premium = user.Premium;
                pack.OnButtonBuyClick();
                var buy = Economy.Popup<PopupBuyResources>();
                done = Economy.Buy(buy.OnButtonBuy);
                // A null result means no purchase started: the refusal path.
                if (done == null)
                {
                    // A refusal must come only when 10 more oil would exceed the tank's maximum.
                    // For example, with a maximum of 100, a buy at 91 oil is refused and a buy at
                    // 90 is not.
                    Assert.True(before + 10 > user.OilMaxValue);
                    // A refused buy neither charges premium nor adds oil.
                    Assert.Equal((before, premium), (user.Oil, user.Premium));
                    Assert.Equal("PopupMessage_" + MessageConsts.MenuShop_CantBuyTooMuch_Oil, Economy.CloseMessage());
                    Assert.True(buy.IsClosed);
                    break;
                }
                var delta = done.PurchasedProduct.CurrencyDelta;
                Assert.True(buy.IsClosed);
                // A successful buy charges the product's cost in premium.
                Assert.Equal(premium - oil.GetProductCost(), user.Premium);
                var popup = Economy.Popup<PopupTakeResourcesFromShop>();
                // The oil flies as particles: first their appearance is awaited, then the popup's
                // close, after which the oil is credited.
                GameSession.Until(() => UnityEngine.Object.FindObjectsOfType<ResourceParticle>().Length > 0);
                GameSession.Until(() => popup.IsClosed);
                // Oil grows by exactly the currency delta the purchase reported.
                Assert.Equal(before + delta.Oil, user.Oil);
            }
            // At least one pack must have gone through, so both the success and the refusal paths
            // ran.
            Assert.True(bought > 0);
            // The shop is closed through its module's close button, as the player closes it.
            shop.GetComponentInChildren<ShopModuleBase>().OnButtonCloseClick();
            Assert.True(shop.IsClosed);
            // Neither path may leave a purchase marked in progress.
            Assert.False(GameCore.Instance.PurchasesManager.purchasingInProgress.value);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Purchases of the external premium product through the store, both unpaid and paid.
    /// </summary>
    [Collection("Game")]
    public class EconomyStoreTests
    {
        public EconomyStoreTests(GameSession session) { }

        /// <summary>
        /// Single throws unless exactly one external premium product is listed.
        /// </summary>
        static ExternalProduct Premium => GameCore.Instance.PurchasesManager
            .GetProducts<ExternalProduct>(PurchaseTypeEnum.External, ProductTypeEnum.Premium, ProductTypeEnum.Premium).Single();

        [Fact]
        public void AStorePurchaseThatTheStoreLeavesUnpaidFailsAndGrantsNothing()
        {
            var shop = GameCore.Instance.PurchasesManager;
            // The store purchaser must be ready, or the buy below would fail for another reason.
            Assert.True(shop.InAppPurchaserIsReady);
            uint premium = GameCore.Instance.UserStorage.Premium;
            // Without payment, the buy yields no done event, so Buy returns null.
            Assert.Null(Economy.Buy(Premium.Id, PurchaseTypeEnum.External));
            Assert.False(shop.purchasingInProgress.value);
            Assert.Equal(premium, GameCore.Instance.UserStorage.Premium);
            // An unpaid store purchase ends without any message popup.
            Assert.Null(Economy.Popup<PopupMessage>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AStorePurchaseThatIsPaidGoesToTheServersReceiptCheckWhoseRefusalIsShownAndGrantsNothing()
        {
            uint premium = GameCore.Instance.UserStorage.Premium;
            // After this call, the buy below yields a done event rather than the null of the test
            // above.
            UnityPurchasing.TestPayNextPurchase();
            var done = Economy.Buy(Premium.Id, PurchaseTypeEnum.External);
            // The done event reports failure for the external purchase, and premium is left as it
            // was.
            Assert.False(done.Successful);
            Assert.Equal(PurchaseTypeEnum.External, done.PurchasedProduct.PurchaseType);
            Assert.False(GameCore.Instance.PurchasesManager.purchasingInProgress.value);
            Assert.Equal(premium, GameCore.Instance.UserStorage.Premium);
            // The refusal is shown to the player as a generic purchase error.
            Assert.Equal("PopupMessage_" + MessageConsts.SomePurchaseError, Economy.CloseMessage());
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    [Collection("Game")]
    public class EconomyExpeditionTests
    {
        public EconomyExpeditionTests(GameSession session) { }

        [Fact]
        public void AnExpeditionLaunchesAtTheOrderWindowsLargestOfferTicksIsSpedUpForPremiumWhenASecondLaunchIsRefusedAndItsRewardIsPicked()
        {
            var core = GameCore.Instance;
            var manager = core.ExpeditionManager;
            var user = core.UserStorage;
            Assert.False(manager.HasExpeditionLaunched());
            // The line's data supplies the oil cost per launch and the duration the countdown is
            // checked against.
            var line = core.DataStorage.GetExpeditionLineDataByLeagueAndLine(user.League, 1);
            // The order window's slider offers as many launches as the period has left; its max button takes them all.
            int most = (int)manager.GetExpeditionLaunchesLeft(1, user.League);
            // More than one launch must be left, so the multiplier actually differs from a single
            // launch.
            Assert.True(most > 1);
            byte oil = user.Oil;
            uint premium = user.Premium;
            var events = new List<ExpeditionManagerEventArgs>();
            // Every manager event is recorded; the checks below count the events by type.
            EventHandler<ExpeditionManagerEventArgs> listen = (s, e) => events.Add(e);
            manager.Changed += listen;
            // ExpeditionOrderWindow's start button.
            Action launch = () => MessageManager.Instance.SendMessage(MessageTypeEnum.LaunchExpedition, SendingMessageData.CreateLaunchExpeditionData(1, most));
            try
            {
                launch();
                GameSession.Until(manager.HasExpeditionLaunched);
                var expedition = manager.CurrentExpedition();
                Assert.Equal(most, expedition.Multiplier);
                // Launching with the maximum multiplier uses up every launch left in the period.
                Assert.Equal(0u, manager.GetExpeditionLaunchesLeft(1, user.League));
                // Oil drops by the line's cost times the multiplier. For example, a cost of 2 with
                // a multiplier of 3 takes 6 oil.
                Assert.Equal(oil - line.Cost * most, user.Oil);
                // Three countdown updates are awaited, so the first and last differ.
                GameSession.Until(() => events.Count(e => e.EventType == ExpeditionManagerEventType.CompleteTimeUpdated) >= 3);
                var left = events.Where(e => e.EventType == ExpeditionManagerEventType.CompleteTimeUpdated).Select(e => e.TotalSecondsLeft).ToList();
                // Remaining time falls between updates and starts no higher than the line's
                // duration.
                Assert.True(left.Last() < left.First() && left.First() <= line.Duration);

                // One expedition at a time: the server refuses, and the client shows the running one with its speed-up.
                launch();
                GameSession.Until(() => Economy.Popup<PopupExpeditionIsLaunched>() != null);
                var popup = Economy.Popup<PopupExpeditionIsLaunched>();
                // The speed-up price is computed for the running expedition and must be above zero
                // for the premium check to mean anything.
                uint cost = manager.CalculatePremiumCost(expedition);
                Assert.True(cost > 0);
                // The popup's second text is its price label, which must show the same cost.
                Assert.Equal(cost.ToString(), popup.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
                // The popup's speed-up pays the price and finishes the expedition.
                popup.FinishExpedition();
                GameSession.Until(() => manager.hasFinishedExpedition.value);
                Assert.True(popup.IsClosed);
                // The timer finishes it once: later ticks raise no second finish, and the set keeps it finished.
                EngineLoop.RunFor(2.5f);
                Assert.Single(events, e => e.EventType == ExpeditionManagerEventType.ActiveExpeditionFinished);
                Assert.Single(manager.GetFinishedExpeditionDataSet());
                // Premium falls by exactly the speed-up cost, and oil stays where the launch left
                // it.
                Assert.Equal(premium - cost, user.Premium);
                Assert.Equal(oil - line.Cost * most, user.Oil);

                // PanelTakeCards: the take button, then the tap once every card is taken.
                manager.StartPickExpeditionReward(expedition.InternalId, true);
                manager.FinishPickExpeditionReward(expedition);
                GameSession.Until(() => events.Any(e => e.EventType == ExpeditionManagerEventType.RewardPicked));
                // Once the reward is picked, no expedition stays active and the finished flag is
                // cleared.
                Assert.Empty(manager.GetActiveExpeditionDataSet());
                Assert.False(manager.hasFinishedExpedition.value);
                // Picking the reward costs no premium.
                Assert.Equal(premium - cost, user.Premium);
            }
            finally { manager.Changed -= listen; }
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>A player with no coins and no premium, at a first start of its own against a server seeded so.</summary>
    public class EconomyShortOfCurrencyTests
    {
        /// <summary>
        /// This runs inside its own session built from a modified seed, not the shared one; the
        /// test below calls it by name through FreshStart.
        /// </summary>
        public static string BuyAndSpeedUpShortOfCurrency()
        {
            // The seed file is read from the test's output directory and changed in memory.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            seed["player"]["coins"] = 0;
            seed["player"]["premium"] = 0;
            // A unique temp path keeps this seed from overwriting the shared seed.json or another
            // run's file.
            var seedPath = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(seedPath, seed.ToJsonString());
            // Disposing the session at the end of the block ends this player's session.
            using (new GameSession(seedPath))
            {
                var core = GameCore.Instance;
                // The premium shop is found through its product controller; null when none is
                // open, while SingleOrDefault throws if two are open.
                PopupSingleShop PremiumShop() => UnityEngine.Object.FindObjectsOfType<ProductPremiumController>().SingleOrDefault()?.GetComponentInParent<PopupSingleShop>();
                // The card info's upgrade button, with the copies there but no coins: the coins' shop.
                var card = core.CardManager.GetUserCards().First(c => c.Quantity >= core.DataStorage.GetCardUpgradingData(c.Level, c.CardData.Rarity).CardsCount);
                var info = core.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(card.CardData, true, 0));
                // With the copies there but zero coins, the upgrade button opens the coins' shop
                // instead of upgrading; that shop is then closed with its own button.
                info.OnButtonUpgradeClick();
                Economy.Popup<PopupSingleShop>().GetComponentInChildren<ShopModuleCoins>().OnButtonCloseClick();
                info.ButtonClose();
                EngineLoop.RunFor(1);
                // The booster's buy button opens the coins' shop, its pack ready to buy; that pack's buy button, the premium's shop.
                Economy.OpenBooster(core.PurchasesManager.GetProducts<InternalProductBooster>(PurchaseTypeEnum.Internal, ProductTypeEnum.Booster, ProductTypeEnum.Booster).First()).OnButtonBuy();
                var pack = Economy.Popup<PopupSingleShop>().GetComponentInChildren<ProductCoinsController>();
                // The coins pack shows a buy button, so it can be bought.
                Assert.NotNull(pack.GetComponentInChildren<UnityEngine.UI.Button>());
                pack.OnButtonBuyClick();
                // The coins pack costs premium the player lacks, so no purchase starts (checked
                // next) and the premium shop opens instead.
                Economy.Popup<PopupBuyResources>().OnButtonBuy();
                Assert.False(core.PurchasesManager.purchasingInProgress.value);
                PremiumShop().GetComponentInChildren<ShopModuleBase>().OnButtonCloseClick();

                // PopupExpeditionIsLaunched's speed-up, as in the expedition job: the premium's shop, and the expedition runs on.
                Action launch = () => MessageManager.Instance.SendMessage(MessageTypeEnum.LaunchExpedition, SendingMessageData.CreateLaunchExpeditionData(2, 1));
                launch();
                GameSession.Until(core.ExpeditionManager.HasExpeditionLaunched);
                launch();
                GameSession.Until(() => Economy.Popup<PopupExpeditionIsLaunched>() != null);
                Economy.Popup<PopupExpeditionIsLaunched>().FinishExpedition();
                // With zero premium, the speed-up opens the premium shop instead of finishing.
                Assert.NotNull(PremiumShop());
                EngineLoop.RunFor(1);
                // The expedition keeps running, and coins and premium both stay at zero, so
                // nothing was charged along the way.
                Assert.True(core.ExpeditionManager.HasExpeditionLaunched());
                Assert.Equal((0u, 0u), (core.UserStorage.Coins, core.UserStorage.Premium));
                Assert.Empty(EngineLoop.Exceptions);
            }
            return "";
        }

        [Fact]
        public void TheBuyButtonsAndTheSpeedUpShortOfCurrencyOpenTheShopOfTheCurrencyShort() =>
            FreshStart.Run<EconomyShortOfCurrencyTests>(nameof(BuyAndSpeedUpShortOfCurrency));
    }

    [Collection("Game")]
    public class EconomyExpeditionNotReadyTests
    {
        public EconomyExpeditionNotReadyTests(GameSession session) { }

        [Fact]
        public void ALimitedLineWithNoLaunchesLeftShowsTheCountdownToTheNextPeriod()
        {
            var line = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(GameCore.Instance.UserStorage.League, 1);
            Assert.True(line.MultiExpedition);
            // ExpeditionController.OnExpeditionClicked on a limited line with no launches left, with its row's time.
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupExpeditionIsNotReady>(new PopupExpeditionIsNotReadyInitArgs(line, "23:59:59"));
            var texts = popup.GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal(("Popup_ExpeditionIsNotReady_Text_Title_1", "23:59:59"), (texts[0].text, texts[1].text));
            string left = null;
            // Keeps the last period countdown string from the manager; events of other types keep
            // the previous value.
            EventHandler<ExpeditionManagerEventArgs> listen = (s, e) => left = e.EventType == ExpeditionManagerEventType.PeriodTimeUpdated ? e.PeriodTimeLeftString : left;
            GameCore.Instance.ExpeditionManager.Changed += listen;
            try { GameSession.Until(() => left != null); }
            finally { GameCore.Instance.ExpeditionManager.Changed -= listen; }
            // After the manager's first countdown tick, the popup's time text matches the
            // manager's string.
            Assert.Equal(left, texts[1].text);
            popup.Close();
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Loyalty picks through the popup and their finalization, including a pick whose finalization
    /// is refused and then offered again at login.
    /// </summary>
    [Collection("Game")]
    public class EconomyLoyaltyTests
    {
        readonly GameSession _session;
        public EconomyLoyaltyTests(GameSession session) { _session = session; }

        [Fact]
        public void ALoyaltyPickThroughThePopupIsFinalizedByItsExitAndOneLeftUnfinalizedIsOfferedAgain()
        {
            var manager = GameCore.Instance.LoyaltyManager;
            // The cost of the next try; its TryNumber is compared after each pick and after the
            // refund.
            var tryCost = manager.GetCurrentTryCost();
            Assert.NotNull(tryCost);
            int available = manager.GetAvailableLoyaltyRewards().Count;
            LoyaltyReward picked = null;
            bool finalized = false;
            // MenuController.CheckLoyalty at the menu start.
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupLoyalty>();
            var cards = popup.GetComponentsInChildren<RewardCardController>();
            // The player taps a card in the popup's state until the popup takes the tap (it lets taps pass while it waits or moves).
            void TapIn(PopupLoyaltyStateType state, RewardCardController card)
            {
                GameSession.Until(() => popup.state.value == state);
                GameSession.Until(() =>
                {
                    if (popup.state.value != state) return true;
                    card.OnCardClick();
                    return false;
                });
            }
            // Each Listen returns a subscription that the using blocks dispose, so these handlers
            // stop at the end of the block.
            using (manager.LoyaltyManagerEvents.loyaltyPicked.Listen(r => picked = r))
            using (manager.LoyaltyManagerEvents.rewardFinalized.Listen(() => finalized = true))
            {
                // The first tap shuffles the cards, the second picks the card touched, which turns up the server's reward.
                TapIn(PopupLoyaltyStateType.Opened, cards[0]);
                TapIn(PopupLoyaltyStateType.WaitingForUserSelection, cards[2]);
                GameSession.Until(() => picked != null);
                // The picked reward leaves the available pool, and the try number advances by one.
                Assert.False(picked.IsAvailable);
                Assert.Equal(available - 1, manager.GetAvailableLoyaltyRewards().Count);
                Assert.Equal(tryCost.TryNumber + 1, manager.GetCurrentTryCost().TryNumber);
                // The touched card is waited on until it shows the server's reward, which may
                // differ from the card's first face.
                GameSession.Until(() => cards[2].LoyaltyRewardWrapper.LoyaltyReward == picked);
                // Copies past what the card's next upgrade needs wait for the player's exchange into coins.
                var exchange = cards[2].GetComponentInChildren<RewardCardExchange>(true);
                // Either the card opens by itself, or an exchange of surplus copies is offered and
                // tapped below.
                GameSession.Until(() => cards[2].IsOpened || exchange.GetComponent<Animator>().GetBool("CanExchange"));
                if (!cards[2].IsOpened)
                    exchange.OnButtonExchangeClick();
                // Once the reward is shown, a tap puts it back; then the close button ends the picks.
                TapIn(PopupLoyaltyStateType.WaitingForResolveCard, cards[0]);
                GameSession.Until(() => popup.state.value == PopupLoyaltyStateType.Opened);
                // The close button is found by its child name "Close" and clicked only when active
                // and interactable.
                Economy.Tap(popup.transform.Find("Close").GetComponent<UnityEngine.UI.Button>());
                GameSession.Until(() => finalized);
            }
            // The events of the reward's collect clip and of the popup's Close clip, which the stand-in engine does not play.
            foreach (var (target, clipEvent) in new (object, string)[] { (cards[2], "OnCardReachedCollectPosition"), (popup, "OnAnimationCloseFinished") })
                target.GetType().GetMethod(clipEvent, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(target, null);
            Assert.True(popup.IsClosed);
            // What the popup credited is what the server keeps.
            var user = GameCore.Instance.UserStorage;
            // The popup's credits are captured, then a fresh login must return the same coins,
            // premium and collection.
            var (coins, premium, owned) = (user.Coins, user.Premium, Economy.Owned());
            _session.LogIn();
            Assert.Equal((coins, premium), (user.Coins, user.Premium));
            Assert.Equal(owned, Economy.Owned());

            // A pick left unfinalized as the game goes down: the next login offers it as a prepared action, which
            // CheckPreparedAction hands to the manager before it opens the popup, whose exit finalizes it.
            (picked, finalized) = (null, false);
            // The cost of this try, to check the refund against.
            var paid = manager.GetCurrentTryCost();
            using (manager.LoyaltyManagerEvents.loyaltyPicked.Listen(r => picked = r))
            using (manager.LoyaltyManagerEvents.rewardFinalized.Listen(() => finalized = true))
            {
                // The pick is started straight on the manager, without the popup.
                manager.PickLoyalty();
                GameSession.Until(() => picked != null);
                // A finalize that the server refuses gives the reward back and refunds what its try cost.
                var before = (user.Coins, user.Premium);
                // This finalize reply is built here and processed as if received from the backend.
                MessageManager.Instance.ProcessMessage(new MessageFinalizePreparedAction(new Header(Header.MsgMagic, OpcodeTypeEnum.BackendFinalizePreparedActionBe2Fe, 1), 1));
                // After the refusal the reward is available again and the try number is back to
                // the paid try.
                Assert.True(picked.IsAvailable);
                Assert.Equal(paid.TryNumber, manager.GetCurrentTryCost().TryNumber);
                // The refund goes to the try's resource. For example, a try costing 50 premium
                // raises premium by 50 and leaves coins alone.
                Assert.Equal(paid.ResourceType == ResourceTypeEnum.Premium ? (before.Coins, before.Premium + paid.Cost) : (before.Coins + paid.Cost, before.Premium), (user.Coins, user.Premium));
                finalized = false;
                // Captures the prepared-action data that the login receives.
                var offer = GameSession.Reply<MessageBackendPreparedActionData>(ReceivedMessageTypeEnum.PreparedActionData, _session.LogIn);
                var action = new PreparedActionLoyalty();
                // The offer must parse as a loyalty action naming exactly the picked reward.
                Assert.True(action.Init(new JSONObject(offer.Data)));
                Assert.Equal(new[] { picked.Id }, action.LoyaltyItemIds);
                // As at the menu start, the manager is handed the prepared items and then
                // finalizes them.
                manager.SetPreparedLoyaltyItems(action);
                manager.FinalizeLoyaltyPicking();
                GameSession.Until(() => finalized);
            }
            // Once finalized, the next login offers an empty prepared action, "{}".
            Assert.Equal("{}", GameSession.Reply<MessageBackendPreparedActionData>(ReceivedMessageTypeEnum.PreparedActionData, _session.LogIn).Data);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Daily task notifications, and a task swapped, completed and collected through its popups.
    /// </summary>
    [Collection("Game")]
    public class EconomyDailyTaskTests
    {
        readonly GameSession _session;
        public EconomyDailyTaskTests(GameSession session) { _session = session; }

        [Fact]
        public void ATaskThatProgressesAsTheLastNotificationFadesOutIsShownOnce()
        {
            // The Menu scene's part, blank: its MenuController once initialized, and the notification strip.
            GameSession.PlayMenuController().initialized = true;
            try
            {
                // The notification view is built by hand with the CanvasGroup and text fields it
                // uses.
                var view = new GameObject("Notification", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<DailyTaskNotificationView>();
                (view.group, view.taskName) = (view.GetComponent<CanvasGroup>(), view.gameObject.AddComponent<TextMeshProUGUI>());
                var strip = new GameObject("DailyTaskNotifications").AddComponent<DailyTaskNotifications>();
                (strip.notificationRoot, strip.normalNotificationPrefab) = (new GameObject("Root", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<RectTransform>(), view);
                // One frame lets the new components start before notifications are queued.
                EngineLoop.Run(1);
                // A task's progress, then another's as the first notification fades out (after 0.5 + 0.6 + 4 s).
                var enqueue = typeof(DailyTaskNotifications).GetMethod("EnqueueNotification", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // Each call makes a fresh wrapper with progress 1 of 3, so the two notifications
                // are separate objects.
                DailyTaskUIWrapper Progressed() => new DailyTaskUIWrapper { task = new DailyTask { type = DailyTaskType.LaunchFactory, targetValue = 3 }, progress = new ZergRush.Cell<int> { value = 1 }, goal = 3 };
                enqueue.Invoke(strip, new object[] { Progressed(), 0 });
                // 5.2 seconds is past 0.5 + 0.6 + 4 = 5.1, so the second notification arrives
                // while the first is fading out.
                EngineLoop.RunFor(5.2f);
                enqueue.Invoke(strip, new object[] { Progressed(), 0 });
                EngineLoop.RunFor(1f);
                // A single child under the root means the second progress shows as one
                // notification, not two.
                Assert.Equal(1, strip.notificationRoot.childCount);
            }
            finally { MenuController.current = null; }
        }

        [Fact]
        public void ADailyTaskIsSwappedAndCollectedThroughItsPopupsAndKeptByTheRefreshAndTheServer()
        {
            var pc = GameCore.Instance.playerController;
            var tasks = pc.dailyTasks;
            // The player has three tasks, and a swap must be allowed.
            Assert.Equal(3, tasks.current.Count);
            Assert.True(pc.player.canSwapTask.value);
            // The row of the task in group 0; FindIndex gives -1 when none exists, and the indexer
            // below then throws.
            int row = tasks.current.FindIndex(t => t.task.taskGroup == 0);
            var first = tasks.current[row].task;
            Assert.Equal(DailyTaskState.InProgress, first.state.value);

            // DailyTasksMenuButton.OnPressed: a row per task, whose buttons the player taps once the rows have slid in.
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupDailyTasks>();
            // Half a second lets the rows slide in before the row's view is fetched by the same
            // index as in tasks.current.
            DailyTaskView Row() { EngineLoop.RunFor(0.5f); return popup.taskRect.GetChild(row).GetComponent<DailyTaskView>(); }
            Economy.Tap(Row().replaceTask);
            // Swapping uses up the player's swap.
            GameSession.Until(() => !pc.player.canSwapTask.value);
            var swapped = tasks.current[row];
            Assert.NotSame(first, swapped.task);
            // The new task counts card upgrades and starts at zero, so the upgrade below completes
            // it.
            Assert.Equal(CounterType.CardUpgraded, swapped.task.counterId.type);
            Assert.Equal(0, swapped.progress.value);

            var data = GameCore.Instance.DataStorage;
            // Picks a card with the copies and the coins for its next upgrade; First throws if
            // there is none.
            var card = GameCore.Instance.CardManager.GetUserCards().First(c =>
                data.GetCardUpgradingData(c.Level, c.CardData.Rarity) is { } u && c.Quantity >= u.CardsCount && GameCore.Instance.UserStorage.Coins >= u.UpgradingCost);
            // PopupCardsInformation's upgrade button.
            MessageManager.Instance.SendMessage(MessageTypeEnum.UpgradeCard, new SendingMessageData((ushort)card.CardId));
            GameSession.Until(() => swapped.task.state.value == DailyTaskState.Ready);
            // A ready task has its progress at the goal.
            Assert.Equal(swapped.goal, swapped.progress.value);

            // The row's finish button; the card won opens its popup, which puts the copies the card's next upgrade needs
            // into the collection and, on its close, the rest into coins, as the server does at the next login.
            var reward = swapped.task.GetMeaningfulReward();
            Assert.Equal(GeneratedModel.RewardType.Card, reward.type);
            var id = (CardIdEnum)reward.auxId;
            var won = GameCore.Instance.CardManager.GetUserCardDataById(id);
            var user = GameCore.Instance.UserStorage;
            // Cards taken are the copies still missing for the next upgrade, never below zero. For
            // example, needing 4 with 1 owned takes 3, and with 6 owned takes 0.
            int taken = Math.Max(0, (int)data.GetCardUpgradingData(won.Level, won.CardData.Rarity).CardsCount - won.Quantity);
            // The rest of the reward becomes coins at the rarity's return cost. For example, a
            // reward of 5 with 3 taken and a cost of 10 gives 20.
            uint gold = (reward.count - (uint)taken) * data.GetCardReturnCostByRarity(won.CardData.Rarity);
            var expected = (won.Quantity + taken, user.Coins + gold);
            SystemBootScene.PersistentRefs(); // the card's popup plays the rarity's sound from them
            Economy.Tap(Row().finishTask);
            GameSession.Until(() => Economy.Popup<PopupDailyTaskCardReward>() != null);
            var prize = Economy.Popup<PopupDailyTaskCardReward>();
            // The popup shows the cards taken and the gold as "+" amounts.
            Assert.Equal(("+" + taken, "+" + gold), (prize.cardsCount.text, prize.goldCount.text));
            prize.Close(); // its close button
            Assert.Equal(DailyTaskState.Completed, swapped.task.state.value);
            // Quantity and coins match the expected values once the popup has closed.
            Assert.Equal(expected, (won.Quantity, user.Coins));
            popup.Close();

            // The refresh that the countdown's end sends from the menu (PlayerController.TryRefresh).
            var kept = tasks.Where(t => t.task.state.value != DailyTaskState.Completed).Select(t => t.task).ToList();
            // A refresh sent as a raw message with an empty body, whose DailyTaskData reply is
            // awaited.
            GameSession.Reply<Assets.Scripts.Network.Messages.Message>(ReceivedMessageTypeEnum.DailyTaskData,
                () => MessageManager.Instance.SendRawMessage(OpcodeTypeEnum.DailyTasks_RefreshDailyTasksFe2Ba, new byte[0]));
            // After the refresh there are still three tasks, and the group 0 task stays completed.
            Assert.Equal(3, tasks.current.Count);
            Assert.Equal(DailyTaskState.Completed, tasks.First(t => t.task.taskGroup == 0).task.state.value);
            Assert.All(kept, t => Assert.Contains(t, tasks.Select(w => w.task)));
            _session.LogIn();
            // After a fresh login, the server holds the same card quantity and coins the client
            // credited.
            Assert.Equal(expected, (GameCore.Instance.CardManager.GetUserCardDataById(id).Quantity, user.Coins));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Connection upkeep: the ping-pong keep-alive, a dropped connection, and a header split across
    /// two reads.
    /// </summary>
    [Collection("Game")]
    public class EconomyConnectionTests
    {
        readonly GameSession _session;
        public EconomyConnectionTests(GameSession session) { _session = session; }

        [Fact]
        public void PingsAnsweredByPongsKeepTheConnectionAndADroppedOneOffersTheRebootThatLogsInAgain()
        {
            SystemBootScene.SocialLogin(); // the reboot restarts it
            var statuses = new List<ConnectionStatusEnum>();
            int pongs = 0;
            // Records every connection status change and counts pongs; both subscriptions end with
            // the using block.
            using (ApplicationEvents.connectionStatusChanged.Listen(s => statuses.Add(s.Status)))
            using (MessageManager.Instance.PingPongEventStream.Listen(() => pongs++))
            {
                // Longer than the 10 s without a pong after which the client drops the connection.
                EngineLoop.RunFor(12);
                // Over 12 seconds, pongs keep arriving, the connection holds and no status change
                // is reported.
                Assert.True(pongs >= 2);
                Assert.True(MessageManager.Instance.IsConnected);
                Assert.Empty(statuses);

                _session.Server.DropConnections();
                // The lost status is awaited with a longer limit than the default.
                GameSession.Until(() => statuses.Contains(ConnectionStatusEnum.Lost), 20);
                Assert.False(MessageManager.Instance.IsConnected);
                // The Reboot button.
                Assert.Equal("PopupMessage_" + MessageConsts.BadInternetConnection, Economy.CloseMessage());
            }
            // The popups root must be gone before logging in again.
            GameSession.Until(() => GameObject.FindGameObjectWithTag("PopupsRoot") == null);
            _session.LogIn();
            Assert.True(MessageManager.Instance.IsConnected);
            // After the new login the client is connected and shows no no-connection popup.
            Assert.Null(Economy.Popup<PopupNoConnection>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AHeaderThatArrivesInTwoPartsIsReadAsOneMessage()
        {
            // Port 0 lets the operating system pick a free loopback port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var connection = new ConnectionBattle(MessageManager.Instance.network, null, Guid.Empty);
            // The connection targets the port the listener actually got.
            connection.SetConnectionParams("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var received = new List<Message>();
            connection.Changed += (s, e) => { if (e.ReceivedMessage != null) received.Add(e.ReceivedMessage); };
            connection.Connect();
            // The accepted socket plays the server; the listener is stopped since no other client
            // is expected.
            using var peer = listener.AcceptTcpClient();
            listener.Stop();
            // A pong: magic, opcode, length 0; its first 3 bytes come a few frames before the rest.
            var frame = new byte[8];
            BitConverter.TryWriteBytes(frame.AsSpan(0), Header.MsgMagic);
            BitConverter.TryWriteBytes(frame.AsSpan(4), (ushort)OpcodeTypeEnum.SharedPongAny2Fe);
            try
            {
                // Only the first 3 bytes are sent, so the header arrives incomplete.
                peer.GetStream().Write(frame, 0, 3);
                // Five frames pass with the partial header, then the remaining 5 bytes follow.
                EngineLoop.Run(5);
                peer.GetStream().Write(frame, 3, 5);
                GameSession.Until(() => received.Count > 0, 2);
                // The two writes must produce exactly one message, a pong.
                Assert.IsType<MessageSharedPong>(received.Single());
            }
            finally { connection.CloseConnection(); }
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    [Collection("Game")]
    public class EconomyPushNotificationTests
    {
        public EconomyPushNotificationTests(GameSession session) { }

        [Fact]
        public void TheMenuStartRegistersForNotificationsAndThePauseSavesIt()
        {
            var core = GameCore.Instance;
            // Registration marks the user as aware of push notifications.
            core.PushNotificationsManager.CheckRegistration();
            Assert.True(core.UserStorage.DoesUserKnowAboutPushNotifications);
            // A pause then a resume; the pause is what saves the flag.
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            // The saved flag is stored as integer 1 under its key in PlayerPrefs.
            Assert.Equal(1, PlayerPrefs.GetInt("key_user_knows_about_push_notifications"));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
