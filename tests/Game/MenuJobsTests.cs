using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System;
using Assets.Scripts.System.Cards;
using Assets.Scripts.UI_new.ChildMenus.Battle;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.CardInfo;
using Assets.Scripts.UI_new.Popups.ChangeName;
using Assets.Scripts.UI_new.Popups.LeagueInfo;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.NegativeReview;
using Assets.Scripts.UI_new.Popups.Options;
using Assets.Scripts.UI_new.Popups.PlayerProfile;
using Assets.Scripts.UI_new.Popups.RateUs;
using Assets.Scripts.UI_new.Popups.Ratings;
using Assets.Scripts.UI_new.Popups.ResourceHint;
using Assets.Scripts.UI_new.Popups.SelectIsland;
using Assets.Scripts.UI_new.Popups.UpgradeCard;
using LorbeRen;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Game
{
    /// <summary>
    /// Helpers shared by the test classes below; Cards reads GameCore.Instance on each call, so the
    /// helpers follow whatever the current session has loaded.
    /// </summary>
    static class MenuUi
    {
        static CardManager Cards => GameCore.Instance.CardManager;

        /// <summary>A deck edit as the deck screen makes it (it must be accepted locally), and the server's answer.</summary>
        public static MessageBackendUpdateDeck DeckEdit(Func<bool> edit) =>
            GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () => Assert.True(edit()));

        /// <summary>
        /// Reads the TextMeshPro text of a child found by a slash-separated path under the
        /// component; if the child is missing, Find returns null and the GetComponent call throws,
        /// which fails the test.
        /// </summary>
        public static string Text(Component popup, string child) => popup.transform.Find(child).GetComponent<TextMeshProUGUI>().text;

        /// <summary>The message popup opened last and still open, and its text.</summary>
        public static (PopupMessage Popup, string Text) OpenMessage()
        {
            // Closed message popups can still be found as objects, so the filter keeps only open
            // ones; Last throws when no open message popup exists, which fails the test.
            var popup = Object.FindObjectsOfType<PopupMessage>().Last(p => !p.IsClosed);
            return (popup, Text(popup, "Message"));
        }

        /// <summary>Closes the card's open upgrade popup as the player's click does; false when none is open.</summary>
        public static bool CloseUpgradeOf(CardIdEnum card)
        {
            // Matches the popup by its Name text, which in these tests reads as the key
            // "CardName_" plus the card's numeric id; LastOrDefault gives null when none is open,
            // so the method reports false instead of throwing.
            var popup = Object.FindObjectsOfType<PopupUpgradeCard>().LastOrDefault(p => !p.IsClosed && Text(p, "Name") == "CardName_" + (int)card);
            popup?.Close();
            return popup != null;
        }

        /// <summary>The options popup as the dot menu opens it (the boot scene holds the SocialLogin that it reads).</summary>
        public static PopupOptions Options()
        {
            // Prepares the boot scene's SocialLogin before the options popup opens, since the
            // popup reads it.
            SystemBootScene.SocialLogin();
            // A throwaway DropDownMenu is created only to call OpenPopupOptions; each call of this
            // helper adds another such object to the scene.
            new GameObject("DropDownMenu").AddComponent<DropDownMenu>().OpenPopupOptions();
            return GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupOptions>();
        }

        /// <summary>An owned card that the upgrade table lets go up from level 1 with the copies and coins there are.</summary>
        public static UserCard Upgradable() => Cards.GetUserCards().First(c =>
        {
            // The step gives the copies and coins needed to leave the card's level; the null check
            // skips cards with no entry for their level and rarity, and First throws if no owned
            // card at level 1 can pay both.
            var step = GameCore.Instance.DataStorage.GetCardUpgradingData(c.Level, c.CardData.Rarity);
            return c.Level == 1 && step != null && c.Quantity >= step.CardsCount && GameCore.Instance.UserStorage.Coins >= step.UpgradingCost;
        });
    }

    [Collection("Game")]
    public class MenuDeckTests
    {
        readonly GameSession _session;
        /// <summary>
        /// The fixture is kept for LogIn, which repeats the login so the test can see what the
        /// server stored.
        /// </summary>
        public MenuDeckTests(GameSession session) { _session = session; }

        static CardManager Cards => GameCore.Instance.CardManager;

        [Fact]
        public void DeckEditsAndTheActiveDeckAreConfirmedByTheServerAndKeptAtTheNextLogin()
        {
            // deck is the CurrentDeck object itself, and the edits below change it in place, which
            // is why its counts are read again after each reply.
            var deck = Cards.CurrentDeck;
            var removed = deck.ActiveCards.Last();
            // A Result of 0 is the server's acceptance; the 30-card deck drops to 29.
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.RemoveCardFromCurrentDeck(removed)).Result);
            Assert.Equal(29, deck.ActiveCards.Count);
            // An owned card other than the removed one that the deck's own rules still accept, so
            // the add is not refused locally before anything is sent.
            var added = Cards.GetUserCards().Select(c => c.CardData).First(c => c.Id != removed.Id && deck.CanAddCard(c));
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(added)).Result);
            Assert.Contains(added, deck.Cards);
            // The swap takes added out and puts removed back, so the deck no longer holds added;
            // edited records this list to compare after the next login.
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.SwapCardsInCurrentDeck(added, removed)).Result);
            var edited = deck.GetCardsId(true);
            Assert.DoesNotContain(added.Id, edited);

            // Picks deck 1 when the current deck is 0 and deck 0 otherwise, so SetActiveDeck
            // always asks for a change.
            byte other = (byte)(deck.Id == 0 ? 1 : 0);
            Assert.Equal(0, GameSession.Reply<MessageBackendSetActiveDeck>(ReceivedMessageTypeEnum.ActiveDeckChanged, () => Cards.SetActiveDeck(other)).Result);
            Assert.Equal(other, Cards.CurrentDeck.Id);

            // LogIn runs the whole login again over the same session, refilling the managers from
            // the server; both the active deck choice and the edited cards must survive it.
            _session.LogIn();
            Assert.Equal(other, Cards.CurrentDeck.Id);
            // Switches back to the edited deck before comparing its cards, which also leaves the
            // original deck active for the other tests in the collection.
            GameSession.Reply<MessageBackendSetActiveDeck>(ReceivedMessageTypeEnum.ActiveDeckChanged, () => Cards.SetActiveDeck(deck.Id));
            Assert.Equal(edited, Cards.CurrentDeck.GetCardsId(true));
        }

        [Fact]
        public void ADeckEditTheServerRefusesIsRolledBackAndShown()
        {
            var deck = Cards.CurrentDeck;
            // Removing one card first makes room, so the add of an unowned card below passes the
            // local checks and can only be refused by the server.
            var removed = deck.ActiveCards.Last();
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.RemoveCardFromCurrentDeck(removed)).Result);
            var before = deck.GetCardsId(true);
            // HQ_40_Arctic is used as a card the player does not own, and the null check guards
            // that premise.
            var unowned = Cards.GetCardDataById(CardIdEnum.HQ_40_Arctic);
            Assert.Null(Cards.GetUserCardDataById(unowned.Id));

            var changes = new List<CardManagerChangedArgs>();
            EventHandler<CardManagerChangedArgs> listen = (s, e) => changes.Add(e);
            // The handler is attached only around the refused edit, so changes holds just the
            // events that edit raised, and one of them must carry the server's error code.
            Cards.Changed += listen;
            var refusal = MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(unowned));
            Cards.Changed -= listen;

            Assert.NotEqual(0, refusal.Result);
            // The rollback restores the deck to its state after the first removal, 29 cards, not
            // to the full deck.
            Assert.Equal(before, deck.GetCardsId(true));
            Assert.Contains(changes, c => c.Result == refusal.Result);
            var shown = MenuUi.OpenMessage();
            // The message text is the key PopupMessage_ followed by the MessageConsts name of the
            // refusal code.
            Assert.Equal("PopupMessage_" + (MessageConsts)refusal.Result, shown.Text);
            shown.Popup.Close();
            // A refused swap of one of several copies for the unowned card.
            var copied = deck.ActiveCards.GroupBy(c => c).First(g => g.Count() > 1).Key;
            // One of the duplicated copies is swapped for the unowned card; the server refuses it,
            // and the deck again matches before.
            Assert.NotEqual(0, MenuUi.DeckEdit(() => Cards.SwapCardsInCurrentDeck(copied, unowned)).Result);
            Assert.Equal(before, deck.GetCardsId(true));
            MenuUi.OpenMessage().Popup.Close();
            // Putting the removed card back restores the 30-card deck that the other tests expect.
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(removed)).Result);
            Assert.Equal(30, deck.ActiveCards.Count);
        }

        [Fact]
        public void TheDeckScreenRefusesCardsOverTheRarityLimitOrMissingAndAnyEditWhileOneAwaitsTheServer()
        {
            var deck = Cards.CurrentDeck;
            var limits = GameCore.Instance.DataStorage;
            // A card whose copies in the deck already reach its rarity's limit; First throws if no
            // card is at its limit.
            var full = deck.ActiveCards.GroupBy(c => c).First(g => g.Count() == limits.GetCardLimitInDeckByRarity(g.Key.Rarity)).Key;
            // An owned card that is not in the deck, or the unowned HQ_40_Arctic when every owned
            // card is already in it; either way the deck cannot remove it.
            var missing = Cards.GetUserCards().Select(c => c.CardData).FirstOrDefault(c => !deck.Cards.Contains(c))
                ?? Cards.GetCardDataById(CardIdEnum.HQ_40_Arctic);
            var before = deck.GetCardsId(true);
            // All three edits must be refused locally, returning false, and the deck must stay as
            // it was.
            Assert.False(Cards.AddCardInCurrentDeck(full));
            Assert.False(Cards.SwapCardsInCurrentDeck(deck.ActiveCards.First(c => c != full), full));
            Assert.False(Cards.RemoveCardFromCurrentDeck(missing));
            Assert.Equal(before, deck.GetCardsId(true));

            // Reply runs the whole action before stepping any frame, so every call after the
            // accepted removal happens while its answer is still pending: the add, the clear and
            // the deck switch are all refused.
            var reply = GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () =>
            {
                Assert.True(Cards.RemoveCardFromCurrentDeck(full));
                Assert.False(Cards.AddCardInCurrentDeck(full));
                Assert.False(Cards.ClearCurrentDeck());
                Cards.SetActiveDeck((byte)(deck.Id == 0 ? 1 : 0));
                // SetActiveDeck gives nothing to assert on, so the test checks that the same deck
                // object is still current.
                Assert.Same(deck, Cards.CurrentDeck);
            });
            Assert.Equal(0, reply.Result);
            // Adding full back restores the deck as the test found it.
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(full)).Result);
        }

        /// <summary>
        /// The island popup as the menu start preloads it and the Cards menu opens it: the arrows page through the islands (the
        /// title and lock follow the page, a locked island's page has no Select), and the island chosen is kept by the server.
        /// </summary>
        [Fact]
        public void TheIslandPopupPagesThroughTheIslandsAndTheChosenOneIsKeptByTheServer()
        {
            var deck = Cards.CurrentDeck;
            var old = deck.Islandid;
            var user = GameCore.Instance.UserStorage;
            if (GameObject.FindWithTag("CanvasRootPopup") == null) // the Menu scene's popup canvas, which sizes the pages
                new GameObject("CanvasRootPopup") { tag = "CanvasRootPopup" }.AddComponent<RectTransform>();
            var popups = GameCore.Instance.PopupManager;
            var popup = popups.CreatePopup<PopupSelectIsland>(null, true); // MenuController.OnGetUserData
            // Each IslandInfoController child is one page, and at is the index of the page shown;
            // GoTo assumes the arrows move through them in this order.
            var pages = popup.GetComponentsInChildren<IslandInfoController>();
            // The content's layout group sets the pages side by side; the engine stand-in lays out nothing, so the test does.
            for (int i = 0; i < pages.Length; i++)
                pages[i].RectTransform.anchoredPosition = new Vector2((i + 0.5f) * pages[i].GetWidth(), 0);
            popups.OpenSingletonPopup<PopupSelectIsland>(); // MenuCards' island button
            // The popup opens on the deck's current island, which the name check confirms.
            int at = Array.FindIndex(pages, p => p.IslandId == old);
            Assert.Equal(pages[at].IslandName, MenuUi.Text(popup, "Name"));
            // Moves one page per arrow click and waits for the title to follow; on each page the
            // Lock shows exactly when the island is unavailable, and the page's Select button
            // exactly when it is available.
            void GoTo(int to)
            {
                while (at != to)
                {
                    if (to < at) { popup.OnLeftArrowClick(); at--; }
                    else { popup.OnRightArrowClick(); at++; }
                    GameSession.Until(() => MenuUi.Text(popup, "Name") == pages[at].IslandName);
                    bool open = user.IsIslandAvailable(pages[at].IslandId);
                    Assert.Equal(!open, popup.transform.Find("Lock").gameObject.activeSelf);
                    Assert.Equal(open, pages[at].transform.Find("Select").gameObject.activeSelf);
                }
            }
            // Going back to the first page checks the left arrow on every page in between.
            GoTo(0);
            // The arrow's scroll moves the pages one way to the next island, with no flashing back.
            var scroll = popup.GetComponentInChildren<ScrollToChild>();
            var seen = new List<float>();
            popup.OnRightArrowClick(); at++;
            // Records the scroll's normalised position over 20 frames after one right click; each
            // reading must be at least the one before, so the scroll never moves back toward the
            // previous page.
            for (int i = 0; i < 20; i++) { EngineLoop.Step(); seen.Add(scroll.GetNormalizedPosition()); }
            Assert.True(seen.Zip(seen.Skip(1), (a, b) => b >= a).All(up => up));
            GoTo(pages.Length - 1);
            // At least one page must be locked, so the hidden Select and the shown Lock were
            // really checked along the way.
            Assert.Contains(pages, p => !user.IsIslandAvailable(p.IslandId));
            // The first available island other than the current one; FindIndex gives -1 when there
            // is none, and GoTo would then index outside pages.
            int chosen = Array.FindIndex(pages, p => p.IslandId != old && user.IsIslandAvailable(p.IslandId));
            GoTo(chosen);
            var island = pages[chosen].IslandId;
            // Select sends the island change, which is answered as DeckUpdated; after it the popup
            // is closed and IslandManager follows the chosen island.
            Assert.Equal(0, GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, pages[chosen].OnButtonSelectClick).Result);
            Assert.True(popup.IsClosed);
            Assert.Equal(island, GameCore.Instance.IslandManager.CurrentIsland.Id);

            _session.LogIn();
            // After a fresh login, both the deck and IslandManager must report the chosen island.
            Assert.Equal(island, Cards.CurrentDeck.Islandid);
            Assert.Equal(island, GameCore.Instance.IslandManager.CurrentIsland.Id);
            // Restores the old island on the server for the other tests.
            GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () => Cards.ChangeIslandInCurrentDeck(old));
        }
    }

    [Collection("Game")]
    public class MenuCardUpgradeTests
    {
        readonly GameSession _session;
        public MenuCardUpgradeTests(GameSession session) { _session = session; }

        static CardManager Cards => GameCore.Instance.CardManager;

        /// <summary>
        /// The card info as the deck screen opens it for a card of the deck: the level and the stats of the data the server sent,
        /// then its upgrade button, whose upgrade the server confirms, and the popup shows the new level.
        /// </summary>
        [Fact]
        public void TheCardInfoShowsTheStatsAndItsUpgradeButtonRaisesTheLevelAndSpendsCopiesAndCoins()
        {
            // card is the live UserCard, so its Level and Quantity change in place when the reply
            // is applied; the starting values are copied first.
            var card = MenuUi.Upgradable();
            var data = GameCore.Instance.DataStorage;
            var step = data.GetCardUpgradingData(card.Level, card.CardData.Rarity);
            int level = card.Level, quantity = card.Quantity;
            uint coins = GameCore.Instance.UserStorage.Coins;
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(card.CardData, true, 0));
            // Texts stay as localisation keys here, so the name line joins the card's name key and
            // the level key with the level number.
            Assert.Equal($"CardName_{(int)card.CardId}, Popup_CardInfo_Level {level}", MenuUi.Text(popup, "Name"));
            int Health(int l) => data.GetGameObjectDataByCardId<LogicCharacterData>(card.CardId, (byte)l).Health.ToInt();
            var hp = popup.GetComponentsInChildren<Field>().Single(f => MenuUi.Text(f, "Title") == "Popup_CardInfo_HP");
            // The HP field shows the current level's health and, as its upgrade, the difference to
            // the next level's; with 100 and 110 it reads "100" and "+10".
            Assert.Equal((Health(level).ToString(), "+" + (Health(level + 1) - Health(level))), (MenuUi.Text(hp, "Value"), MenuUi.Text(hp, "Upgrade")));
            Assert.Equal(step.UpgradingCost.ToString(), MenuUi.Text(popup, "Upgrade/Cost"));

            // The popup's own upgrade button sends the request, and Reply returns once the
            // UpgradeCard answer arrives.
            var reply = GameSession.Reply<MessageBackendCardUpgraded>(ReceivedMessageTypeEnum.UpgradeCard, popup.OnButtonUpgradeClick);
            Assert.Equal(0, reply.Result);
            Assert.Equal(level + 1, card.Level);
            // Copies drop by the step's CardsCount and coins by its UpgradingCost; with 5 copies
            // and a need of 2, 3 remain.
            Assert.Equal(quantity - (int)step.CardsCount, card.Quantity);
            Assert.Equal(coins - step.UpgradingCost, GameCore.Instance.UserStorage.Coins);
            Assert.Equal($"CardName_{(int)card.CardId}, Popup_CardInfo_Level {level + 1}", MenuUi.Text(popup, "Name"));
            // The upgrade leaves an upgrade popup open for the card, which is closed here so later
            // lookups of open popups do not find it.
            Assert.True(MenuUi.CloseUpgradeOf(card.CardId));
            popup.ButtonClose();

            // A fresh login shows that the server kept the level, the copies and the coins.
            _session.LogIn();
            Assert.Equal(level + 1, Cards.GetUserCardDataById(card.CardId).Level);
            Assert.Equal(quantity - (int)step.CardsCount, Cards.GetUserCardDataById(card.CardId).Quantity);
            Assert.Equal(coins - step.UpgradingCost, GameCore.Instance.UserStorage.Coins);
        }

        /// <summary>A card whose copies pass its upgrade's need counts in the deck button's upgrade badge, as one that meets it does.</summary>
        [Fact]
        public void ACardWithMoreCopiesThanItsUpgradeNeedsCountsAsUpgradable()
        {
            var card = Cards.GetUserCardDataById(CardIdEnum.Troop_07_RocketGirl); // one copy in the seed
            int need = (int)GameCore.Instance.DataStorage.GetCardUpgradingData(card.Level, card.CardData.Rarity).CardsCount;
            int quantity = card.Quantity, upgradable = CardManager.cardsForUpgrade.value;
            // UpdateQuantity takes a change, not a total: with 1 copy and a need of 2 it adds 2,
            // leaving 3, one more than the upgrade needs.
            card.UpdateQuantity(need + 1 - quantity);
            // The counter must rise by exactly one, so copies above the need count the card as
            // upgradable.
            Assert.Equal(upgradable + 1, CardManager.cardsForUpgrade.value);
            // The opposite change restores both the copies and the counter.
            card.UpdateQuantity(quantity - need - 1);
            Assert.Equal(upgradable, CardManager.cardsForUpgrade.value);
        }

        /// <summary>A card info opened read-only, as an island's unit preview opens it, shows no upgrade button when the user data changes.</summary>
        [Fact]
        public void AReadOnlyCardInfoShowsNoUpgradeButtonWhenTheUserDataChanges()
        {
            var us = GameCore.Instance.UserStorage;
            // The card chosen could be upgraded, so a hidden button can only come from opening the
            // info with false.
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(MenuUi.Upgradable().CardData, false, -1));
            // Setting the name to itself is the user data change that the test relies on, and it
            // leaves the name the same for later tests.
            us.SetUserName(us.UserName);
            // The state is read before the close and asserted after it, so the popup is closed
            // even when the assertion fails.
            bool shown = popup.transform.Find("Upgrade").gameObject.activeSelf;
            popup.ButtonClose();
            Assert.False(shown);
        }

        /// <summary>The card info's upgrade button refuses a card with fewer copies than its next level needs, and says so.</summary>
        [Fact]
        public void TheCardInfosUpgradeButtonRefusesACardShortOfCopies()
        {
            var card = Cards.GetUserCardDataById(CardIdEnum.Troop_07_RocketGirl); // one copy in the seed; no reward gives it below league 2
            int level = card.Level;
            // Guards the premise: the card has fewer copies than its next level needs.
            Assert.True(card.Quantity < GameCore.Instance.DataStorage.GetCardUpgradingData(card.Level, card.CardData.Rarity).CardsCount);
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(card.CardData, true, 0));
            // The refusal message is read with no frames stepped, so the button shows it at once.
            popup.OnButtonUpgradeClick();
            var shown = MenuUi.OpenMessage();
            Assert.Equal("PopupMessage_" + MessageConsts.SheetPopupInfo_HaveNotCards, shown.Text);
            shown.Popup.Close();
            popup.ButtonClose();
            // The same UserCard object still has its old level.
            Assert.Equal(level, card.Level);
        }

        [Fact]
        public void AnUpgradeTheServerRefusesChangesNothingAndIsShown()
        {
            var unowned = CardIdEnum.HQ_40_Arctic;
            uint coins = GameCore.Instance.UserStorage.Coins;
            // The request goes straight through MessageManager with the card id as its data, so
            // only the server can refuse it.
            var reply = GameSession.Reply<MessageBackendCardUpgraded>(ReceivedMessageTypeEnum.UpgradeCard,
                () => MessageManager.Instance.SendMessage(MessageTypeEnum.UpgradeCard, new SendingMessageData((uint)unowned)));
            Assert.NotEqual(0, reply.Result);
            Assert.Null(Cards.GetUserCardDataById(unowned));
            Assert.Equal(coins, GameCore.Instance.UserStorage.Coins);
            var shown = MenuUi.OpenMessage();
            // The refusal still opens the message keyed as PopupMessage_ plus the MessageConsts
            // name of the code.
            Assert.Equal("PopupMessage_" + (MessageConsts)reply.Result, shown.Text);
            shown.Popup.Close();
        }

        /// <summary>
        /// The reward screens hand the reward's cards to the manager in exchange mode; the stand-in settles a reward
        /// when it grants it, so the finalize only carries the upgrades chosen on the reward screen.
        /// </summary>
        [Fact]
        public void RewardCardsExchangedForCoinsAndForAnUpgradeAreAppliedOnTheServersAccept()
        {
            var exchange = GameCore.Instance.RewardCardsExchangeManager;
            var card = MenuUi.Upgradable();
            var other = Cards.GetUserCards().First(c => c != card);
            var step = GameCore.Instance.DataStorage.GetCardUpgradingData(card.Level, card.CardData.Rarity);
            int level = card.Level, quantity = card.Quantity;
            uint coins = GameCore.Instance.UserStorage.Coins;

            // The card gets exactly the copies its upgrade takes before UpgradeCard uses them, so
            // its quantity ends where it started; three copies of another card are then exchanged.
            exchange.AddCardQuantity(card.CardId, (ushort)step.CardsCount);
            exchange.UpgradeCard(card.CardId);
            exchange.ExchangeCard(other.CardId, 3);
            // CardsUpgradeDict maps the card id to the number of upgrades chosen, here one.
            Assert.Equal(1u, exchange.CardsUpgradeDict[(uint)card.CardId]);
            var reply = GameSession.Reply<MessageFinalizePreparedAction>(ReceivedMessageTypeEnum.FinalizePreparedAction,
                () => MessageManager.Instance.SendMessage(MessageTypeEnum.FinalizePreparedAction, new SendingMessageData(exchange.CardsUpgradeDict)));
            Assert.Equal(0, reply.Result);
            // The pending changes are committed locally only after the server accepts, and this
            // empties CardsUpgradeDict.
            exchange.ApplyExchangeActions();

            Assert.Equal(level + 1, card.Level);
            Assert.Equal(quantity, card.Quantity);
            // Each exchanged copy returns its rarity's return cost; with a cost of 5, the 3 copies
            // give 15 coins, which are added to what the upgrade left.
            uint returned = 3 * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(other.CardData.Rarity);
            Assert.Equal(coins - step.UpgradingCost + returned, GameCore.Instance.UserStorage.Coins);
            Assert.Empty(exchange.CardsUpgradeDict);
            Assert.True(MenuUi.CloseUpgradeOf(card.CardId));
            _session.LogIn();
            Assert.Equal(level + 1, Cards.GetUserCardDataById(card.CardId).Level);
        }

        [Fact]
        public void ARevertedExchangeUndoesTheUpgradeAndTheAddedCardsAndDropsCardsItCreated()
        {
            var exchange = GameCore.Instance.RewardCardsExchangeManager;
            var card = MenuUi.Upgradable();
            var step = GameCore.Instance.DataStorage.GetCardUpgradingData(card.Level, card.CardData.Rarity);
            int level = card.Level, quantity = card.Quantity;
            uint coins = GameCore.Instance.UserStorage.Coins;
            // The card must start unowned, so that its creation by the exchange and its removal by
            // the revert can both be seen.
            Assert.Null(Cards.GetUserCardDataById(CardIdEnum.HQ_40_Arctic));

            exchange.AddCardQuantity(card.CardId, (ushort)step.CardsCount);
            exchange.UpgradeCard(card.CardId);
            exchange.AddCardQuantity(CardIdEnum.HQ_40_Arctic, 2);
            // Adding copies of an unowned card creates its UserCard, here with 2 copies.
            Assert.Equal(2, Cards.GetUserCardDataById(CardIdEnum.HQ_40_Arctic).Quantity);
            // The revert is checked with no frames stepped: the level, copies and coins return,
            // and the card the exchange created is dropped.
            exchange.RevertExchangeActions();

            Assert.Equal(level, card.Level);
            Assert.Equal(quantity, card.Quantity);
            Assert.Equal(coins, GameCore.Instance.UserStorage.Coins);
            Assert.Null(Cards.GetUserCardDataById(CardIdEnum.HQ_40_Arctic));
            Assert.Empty(exchange.CardsUpgradeDict);
            // The upgrade's popup for the card stays open even after the revert, so it is closed
            // here.
            Assert.True(MenuUi.CloseUpgradeOf(card.CardId));
        }
    }

    [Collection("Game")]
    public class MenuPlayerTests
    {
        readonly GameSession _session;
        public MenuPlayerTests(GameSession session) { _session = session; }

        /// <summary>A player's profile as a ratings row's tap opens it, then the player's own from the ratings popup's button.</summary>
        [Fact]
        public void TheProfilesOfAPlayerInTheRatingsAndOfOneselfShowTheirFavouriteCardAndIsland()
        {
            var us = GameCore.Instance.UserStorage;
            PopupRatings ratings = null;
            // Creating the ratings popup requests the leaderboard, and Reply waits for it so the
            // rows exist.
            GameSession.Reply<MessageBackendCurrentLeaderBoard>(ReceivedMessageTypeEnum.CurrentLeaderBoard,
                () => ratings = GameCore.Instance.PopupManager.CreatePopup<PopupRatings>());
            // A row of another player; First throws if the board lists only the player.
            var row = ratings.GetComponentsInChildren<PlayerRatingController>().First(r => MenuUi.Text(r, "Name") != us.UserName);
            // Tapping the row requests that player's profile, and the reply's PlayerProfile holds
            // what the popup must show.
            var sent = GameSession.Reply<MessageBackendUserProfile>(ReceivedMessageTypeEnum.UserProfile, row.ShowPlayerProfile).PlayerProfile;
            var other = Economy.Popup<PopupPlayerProfile>();
            Assert.Equal(MenuUi.Text(row, "Name"), MenuUi.Text(other, "Name"));
            Assert.Equal("CardName_" + sent.FavoriteCardId, MenuUi.Text(other, "FavoriteCard"));
            Assert.Equal("IslandName_" + sent.FavoriteIslandId, MenuUi.Text(other, "FavoriteIsland"));
            Assert.NotEmpty(sent.ProfileCardDataSet);
            // One card view for each entry of the profile's card set.
            Assert.Equal(sent.ProfileCardDataSet.Count, other.GetComponentsInChildren<InfoCardPlayerProfile>().Length);
            other.Close();

            // The ratings popup's button opens the player's own profile, which is checked against
            // the local user, cards and island.
            ratings.OpenPlayerProfile();
            var mine = Economy.Popup<PopupPlayerProfile>();
            Assert.Equal(us.UserName, MenuUi.Text(mine, "Name"));
            Assert.Equal("CardName_" + us.FavoriteCardId, MenuUi.Text(mine, "FavoriteCard"));
            Assert.Equal("IslandName_" + us.FavoriteIslandId, MenuUi.Text(mine, "FavoriteIsland"));
            Assert.Equal("IslandName_" + (int)GameCore.Instance.IslandManager.CurrentIsland.Id, MenuUi.Text(mine, "CurrentIsland"));
            Assert.StartsWith(GameCore.Instance.CardManager.GetUserCards().Count + "/", MenuUi.Text(mine, "Cards"));
            // One card view per distinct card of the active deck, so duplicated cards show once.
            Assert.Equal(GameCore.Instance.CardManager.CurrentDeck.ActiveCards.Distinct().Count(), mine.GetComponentsInChildren<InfoCardPlayerProfile>().Length);
            mine.Close();
            ratings.Close();
        }

        /// <summary>The player's own profile when the active deck was cleared and one card picked into it.</summary>
        [Fact]
        public void OnesOwnProfileListsAPartlyFilledActiveDecksCardOnce()
        {
            var cards = GameCore.Instance.CardManager;
            byte old = cards.CurrentDeck.Id;
            // Only deck 2 is cleared and refilled, so any other deck is left as it was.
            GameSession.Reply<MessageBackendSetActiveDeck>(ReceivedMessageTypeEnum.ActiveDeckChanged, () => cards.SetActiveDeck(2));
            // The card is picked before the clear, since afterwards the deck holds none.
            var picked = cards.CurrentDeck.ActiveCards.First();
            Assert.Equal(0, MenuUi.DeckEdit(cards.ClearCurrentDeck).Result);
            Assert.Equal(0, MenuUi.DeckEdit(() => cards.AddCardInCurrentDeck(picked)).Result);

            var mine = GameCore.Instance.PopupManager.CreatePopup<PopupPlayerProfile>(new PopupPlayerProfileInitArgs());
            // Exactly one card view for the single card in the deck.
            Assert.Single(mine.GetComponentsInChildren<InfoCardPlayerProfile>());
            mine.Close();
            // Deck 2 keeps its one card; only the active deck is switched back.
            GameSession.Reply<MessageBackendSetActiveDeck>(ReceivedMessageTypeEnum.ActiveDeckChanged, () => cards.SetActiveDeck(old));
        }

        /// <summary>A league's info as the battle menu's league list opens it: its rank, island, bonuses and cards, and a card's info.</summary>
        [Fact]
        public void TheLeagueInfoShowsTheLeaguesRankIslandBonusesAndCards()
        {
            const byte league = 2;
            var leagues = new GameObject("Leagues").AddComponent<PopupLeagues>(); // the battle menu's league list, a Menu scene object
            leagues.OnLeagueClicked(league);
            var popup = Economy.Popup<PopupLeagueInfo>();
            var pivot = popup.transform.Find("Scroll/Content/L" + league);
            // The league's LeagueInfo content appears under its pivot only after frames have run,
            // hence the wait.
            GameSession.Until(() => pivot.GetComponentInChildren<LeagueInfo>() != null);
            var info = pivot.GetComponentInChildren<LeagueInfo>();
            // The rank line is the league's minimum rank followed by "+".
            Assert.Equal(PlayerRankConst.GetMinimumRankOfLeague(league) + "+", MenuUi.Text(info, "Content/Top/Rank"));
            // The island shown is the first whose minimum league is this one.
            var island = GameCore.Instance.IslandManager.GetIslandsByMinimumLeague(league).First().Id;
            Assert.Equal("IslandName_" + (int)island, MenuUi.Text(info, "Content/Top/Island"));
            Assert.Equal(GameCore.Instance.DataStorage.CoinsByLeague(league).ToString(), MenuUi.Text(info, "Content/Top/Coins"));
            Assert.Equal(GameCore.Instance.CardManager.GetAvailableCardsCountByLeague(league).ToString(), MenuUi.Text(info, "Content/Top/Cards"));
            var cards = info.GetComponentsInChildren<LeagueInfoCard>();
            var opened = GameCore.Instance.CardManager.GetCardsDataByLeague(league);
            // One card view per card the league opens.
            Assert.Equal(opened.Count, cards.Length);
            cards[0].OpenCardInfo();
            var card = Economy.Popup<PopupCardsInformation>();
            // A card's tap opens its info; the name starts with the card's key and a comma, before
            // the level part.
            Assert.StartsWith($"CardName_{(int)opened[0].Id},", MenuUi.Text(card, "Name"));
            card.ButtonClose();
            popup.Close();
            // The league list was built only for this test, so it is destroyed.
            Object.Destroy(leagues.gameObject);
        }

        [Fact]
        public void ANewNameIsKeptByTheServer()
        {
            var us = GameCore.Instance.UserStorage;
            var old = us.UserName;
            // ChangeUserName sends the new name, and Reply waits for the UpdateUserName answer.
            var reply = GameSession.Reply<MessageBackendUpdateUserName>(ReceivedMessageTypeEnum.UpdateUserName, () => us.ChangeUserName("Renamed"));
            Assert.Equal(0, reply.Result);
            Assert.Equal("Renamed", us.UserName);

            // After a fresh login the server must still hold the new name.
            _session.LogIn();
            Assert.Equal("Renamed", us.UserName);
            GameSession.Reply<MessageBackendUpdateUserName>(ReceivedMessageTypeEnum.UpdateUserName, () => us.ChangeUserName(old));
        }

        [Fact]
        public void TheRenamePopupTrimsTheNameAndRefusesOneShorterThanTwoLetters()
        {
            var us = GameCore.Instance.UserStorage;
            var old = us.UserName;
            var options = MenuUi.Options();
            // The rename popup opens with the current name in its field.
            options.ChangeName();
            var popup = GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupChangeName>();
            var field = popup.GetComponentInChildren<TMP_InputField>();
            Assert.Equal(old, field.text);

            // " x " trims to one letter, below the two-letter minimum, so the popup stays open,
            // the name is unchanged and the MinimalNameLength message shows at once.
            field.text = " x ";
            popup.ButtonChangeClick();
            Assert.False(popup.IsClosed);
            Assert.Equal(old, us.UserName);
            var shown = MenuUi.OpenMessage();
            Assert.Equal("PopupMessage_" + MessageConsts.MinimalNameLength, shown.Text);
            shown.Popup.Close();

            // The surrounding spaces are trimmed, so the server receives and keeps "Bo".
            field.text = "  Bo  ";
            Assert.Equal(0, GameSession.Reply<MessageBackendUpdateUserName>(ReceivedMessageTypeEnum.UpdateUserName, popup.ButtonChangeClick).Result);
            Assert.Equal("Bo", us.UserName);
            Assert.True(popup.IsClosed);
            options.Close();
            GameSession.Reply<MessageBackendUpdateUserName>(ReceivedMessageTypeEnum.UpdateUserName, () => us.ChangeUserName(old));
        }

        [Fact]
        public void TheRatingsPopupShowsTheLadderByPlaceWithThePlayerOnTop()
        {
            var us = GameCore.Instance.UserStorage;
            PopupRatings popup = null;
            var board = GameSession.Reply<MessageBackendCurrentLeaderBoard>(ReceivedMessageTypeEnum.CurrentLeaderBoard,
                () => popup = GameCore.Instance.PopupManager.CreatePopup<PopupRatings>());
            Func<Transform, string, string> text = (t, child) => t.Find(child).GetComponent<TextMeshProUGUI>().text;

            // The popup's own header shows the player's name and rank.
            Assert.Equal(us.UserName, text(popup.transform, "Name"));
            Assert.Equal(us.Rank.ToString(), text(popup.transform, "Rank"));
            var rows = popup.GetComponentsInChildren<PlayerRatingController>().Select(r => r.transform).ToList();
            // The rows appear in the reply's order.
            Assert.Equal(board.LeaderBoard.Select(r => r.Name), rows.Select(r => text(r, "Name")));
            // Place texts end with a period that is trimmed before parsing, so "1." gives 1.
            var places = rows.Select(r => int.Parse(text(r, "Place").TrimEnd('.'))).ToList();
            Assert.Equal(1, places[0]);
            // Places must already be in ascending order from 1, and the board must show more than
            // one row.
            Assert.Equal(places.OrderBy(p => p), places);
            Assert.True(places.Count > 1);
            popup.Close();
        }

        /// <summary>A reply as long as the board's limit of 50 keeps all its rows, the last one too.</summary>
        [Fact]
        public void ARatingsReplyAsLongAsTheBoardKeepsItsLastRow()
        {
            PopupRatings popup = null;
            GameSession.Reply<MessageBackendCurrentLeaderBoard>(ReceivedMessageTypeEnum.CurrentLeaderBoard,
                () => popup = GameCore.Instance.PopupManager.CreatePopup<PopupRatings>());
            // A hand-built board of exactly 50 rows with its limit set to 50, processed as if the
            // server had sent it.
            var board = new MessageBackendCurrentLeaderBoard(new Header(Header.MsgMagic, OpcodeTypeEnum.BackendCurrentLeaderBoardBe2Fe, 0)) { LeaderBoardLimit = 50 };
            for (int i = 0; i < 50; i++)
                board.AddRatingData(new Assets.Scripts.System.Rating.PlayerRating { Rating = (ulong)i + 1, Id = 9000 + (ulong)i, Name = "Rival" + i, Rank = (ushort)(1000 - i) });
            // ProcessMessage delivers it to the open popup with no frames stepped, so the rows are
            // read at once.
            MessageManager.Instance.ProcessMessage(board);
            var names = popup.GetComponentsInChildren<PlayerRatingController>().Select(r => MenuUi.Text(r, "Name")).ToList();
            popup.Close();
            // The fiftieth row, Rival49, must still be shown.
            Assert.Contains("Rival49", names);
        }
    }

    [Collection("Game")]
    public class MenuOptionsTests
    {
        /// <summary>
        /// The fixture is accepted but not kept; the collection already ensures the game is booted.
        /// </summary>
        public MenuOptionsTests(GameSession session) { }

        /// <summary>
        /// Plays a new looping clip with no time limit and finds its AudioSource by that clip;
        /// Single throws unless exactly one source holds it.
        /// </summary>
        static (uint Id, AudioSource Source) Play(SoundTypes type)
        {
            var clip = SystemBootScene.Clip(60);
            uint id = SoundManager.PlaySound(type, clip, loop: true, maxPlayTime: -1);
            return (id, Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == clip));
        }

        [Fact]
        public void TheOptionsPopupsSwitchesAndVolumeApplyToWhatPlaysAndAreShownAndKeptForTheNextStart()
        {
            var options = GameCore.Instance.GameOptions;
            int volume = options.MusicVolume;
            bool music = options.MusicAvailable, sfx = options.SoundEffectsAvailable, vfx = options.VisualEffectsAvailable, emotions = options.EmotionsAvailable;
            SystemBootScene.SoundManager();
            var tune = Play(SoundTypes.Music);
            var click = Play(SoundTypes.UI);
            var popup = MenuUi.Options();
            var slider = popup.GetComponentInChildren<Slider>();
            // The finally stops both sounds and restores every option even if an assertion fails,
            // since the options are stored and read at the next start.
            try
            {
                popup.ChangeMusicAvailability(true);
                popup.ChangeSoundEffectsAvailability(true);
                slider.value = 100;
                popup.UpdateMusicVolume();
                // full is the music volume at slider 100.
                float full = tune.Source.volume;
                Assert.True(full > 0 && click.Source.volume > 0);
                slider.value = 50;
                popup.UpdateMusicVolume();
                // At slider 50 the volume is a quarter of full, so it follows the square of the
                // slider: (50/100)² = 0.25, checked to 3 decimals.
                Assert.Equal(full / 4, tune.Source.volume, 3);
                popup.ChangeMusicAvailability(false);
                popup.ChangeSoundEffectsAvailability(false);
                popup.ChangeVisualEffectsAvailability(false);
                popup.ChangeEmotionsAvailability(false);
                // With music off, the slider is disabled.
                Assert.False(slider.interactable);
                slider.value = 80;
                popup.UpdateMusicVolume(); // the volume stays while the music is off
                // Both sources are at 0 once switched off.
                Assert.Equal(0f, tune.Source.volume);
                Assert.Equal(0f, click.Source.volume);
                popup.Close();

                var next = new GameOptions(); // as the next start reads them
                // The stored volume is 50, not the 80 set while music was off.
                Assert.Equal(50, next.MusicVolume);
                Assert.False(next.MusicAvailable || next.SoundEffectsAvailable || next.VisualEffectsAvailable || next.EmotionsAvailable);
                popup = MenuUi.Options();
                Assert.Equal(50, popup.GetComponentInChildren<Slider>().value);
                // Every switch shows off.
                Assert.All(popup.GetComponentsInChildren<Switch>(), s => Assert.False(s.GetState()));
            }
            finally
            {
                popup.Close();
                SoundManager.StopSound(tune.Id);
                SoundManager.StopSound(click.Id);
                options.SetMusicVolume(volume);
                options.SetMusicAvailability(music);
                options.SetSoundEffectsAvailability(sfx);
                options.SetVisualEffectsAvailability(vfx);
                options.SetEmotionsAvailability(emotions);
            }
        }

        [Fact]
        public void TheNextLanguageOfTheShippedListIsLoadedAnnouncedAndKept()
        {
            var languages = GameCore.Instance.LanguageManager;
            var shipped = languages.GetSupportedLanguages().Select(l => l.languageCode).ToList();
            // The shipped list is exactly "en" then "ru", so the next language wraps around: from
            // index 1 the next is (1 + 1) % 2 = 0.
            Assert.Equal(new[] { "en", "ru" }, shipped);
            var start = languages.CurrentlyLoadedCulture.languageCode;
            var announced = new List<string>();
            ChangeLanguageEventHandler listen = m => announced.Add(m.CurrentlyLoadedCulture.languageCode);
            var popup = MenuUi.Options();
            // The user id line is the key followed by two groups of four hex digits joined by a
            // hyphen.
            Assert.Matches("^Popup_Options_UserId[0-9A-F]{4}-[0-9A-F]{4}$", popup.transform.Find("UserId").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Options_GC_Button_Auth", popup.transform.Find("GC/Text").GetComponent<TextMeshProUGUI>().text); // sign-in is offered
            languages.OnChangeLanguage += listen;
            try
            {
                // One press loads the next language and raises OnChangeLanguage exactly once.
                popup.SetNextLanguage();
                var next = languages.CurrentlyLoadedCulture.languageCode;
                Assert.Equal(shipped[(shipped.IndexOf(start) + 1) % shipped.Count], next);
                Assert.Equal(new[] { next }, announced);
                // A new GameOptions reads the stored language, so the choice is kept for the next
                // start.
                Assert.Equal(next, new GameOptions().Language);
            }
            finally
            {
                popup.Close();
                languages.OnChangeLanguage -= listen;
                // Sets the starting language back through GameOptions.
                GameCore.Instance.GameOptions.SetLanguage(start);
            }
        }
    }

    [Collection("Game")]
    public class MenuPromptTests
    {
        readonly GameSession _session;
        public MenuPromptTests(GameSession session) { _session = session; }

        static PopupRateUs RateUs()
        {
            // ShowRateUs opens the popup, and the helper fetches it from the popup manager.
            PopupRateUs.ShowRateUs();
            return GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupRateUs>();
        }

        [Fact]
        public void ThreeStarsOrFewerSendTheWrittenReviewAndMoreSendTheRatingAndOpenTheStore()
        {
            var us = GameCore.Instance.UserStorage;
            // The win counter and the server's review count are saved, so the test looks only at
            // the reviews it sends and can restore the counter.
            int wins = us.BattlesWinBeforeRateUs, sent = _session.Server.Reviews.Length;
            var popup = RateUs();
            // Rating with no star chosen shows the DidNotSelectRating message.
            popup.OnButtonRateClick();
            var shown = MenuUi.OpenMessage();
            Assert.Equal("PopupMessage_" + MessageConsts.DidNotSelectRating, shown.Text);
            shown.Popup.Close();
            popup.OnStarClicked(3);
            popup.OnStarClicked(1);
            // A second of frames passes before the stars' scales are read.
            EngineLoop.RunFor(1);
            Assert.Equal(new[] { 1.0, 1, 0, 0, 0 }, popup.GetComponentsInChildren<Image>().Select(i => Math.Round(i.rectTransform.localScale.x)));
            // With one star, the rating opens the negative review popup rather than the store.
            popup.OnButtonRateClick();
            var review = GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupNegativeReview>();
            review.GetComponentInChildren<InputField>().text = "Too hard";
            review.OnSendButtonClick();
            GameSession.Until(() => _session.Server.Reviews.Length == sent + 1);
            // The server stores 2 after OnStarClicked(1), and later 5 after OnStarClicked(4): the
            // value sent is the clicked number plus one.
            Assert.Equal(((byte)2, "Too hard"), _session.Server.Reviews.Last());
            Assert.True(popup.IsClosed && review.IsClosed);
            Assert.Equal(-1, us.UpdateBattlesWinBeforeRateUs()); // rated: wins no longer count towards asking again

            popup = RateUs();
            popup.OnStarClicked(4);
            var log = new System.IO.StringWriter();
            var console = Console.Out;
            // Console output is captured around the click because OpenURL here writes its URL to
            // the console; the original writer is restored in the finally.
            Console.SetOut(log);
            try { popup.OnButtonRateClick(); }
            finally { Console.SetOut(console); }
            Assert.Contains("Application.OpenURL: " + SharedConst.RATEUS_URL, log.ToString());
            GameSession.Until(() => _session.Server.Reviews.Length == sent + 2);
            // Four stars send 5 with an empty review text.
            Assert.Equal(((byte)5, ""), _session.Server.Reviews.Last());
            // Restores the win counter that rating set to -1.
            us.SetBattlesWinBeforeRateUs(wins);
        }

        [Fact]
        public void AResourceIconOfTheTopPanelShowsItsHintAndATapOnItAgainClosesIt()
        {
            var go = new GameObject("TopPanel");
            // The panel is built inactive so its fields are set before the engine activates it, as
            // the Menu scene holds it.
            go.SetActive(false);
            var panel = go.AddComponent<TopPanelController>();
            // One icon object stands for all four resource icons; its count is a text on the
            // panel's own object.
            var icon = new HudResourceIcon { count = go.AddComponent<TextMeshProUGUI>(), plusButton = new GameObject("Plus") };
            (panel._oilIcon, panel._oilMaxIcon, panel._goldIcon, panel._premiumIcon) = (icon, icon, icon, icon);
            // _canShowHints and _resourceGroup are private, so they are set by reflection.
            foreach (var (field, value) in new (string, object)[] { ("_canShowHints", true), ("_resourceGroup", go.AddComponent<Canvas>()) })
                typeof(TopPanelController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, value);
            go.SetActive(true); // as the Menu scene holds it

            // A tap on the coins icon opens its hint, and 0.6 seconds of frames let it reach full
            // scale.
            panel.OnIconResourceClick((int)ResourceTypeEnum.Coins);
            EngineLoop.RunFor(0.6f);
            var hint = GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupResourceHint>();
            Func<string, string> text = child => hint.transform.Find(child).GetComponent<TextMeshProUGUI>().text;
            Assert.Equal(("ResourceHint_Coins_Title", "ResourceHint_Coins_Text"), (text("Title"), text("Hint")));
            Assert.Equal(Vector3.one, hint.transform.localScale);
            // A second tap on the same icon closes the hint within 0.3 seconds, and the manager no
            // longer lists it.
            panel.OnIconResourceClick((int)ResourceTypeEnum.Coins);
            EngineLoop.RunFor(0.3f);
            Assert.True(hint.IsClosed);
            Assert.Null(GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupResourceHint>());
            // The panel was built only for this test, so it is destroyed.
            Object.Destroy(go);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
