using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Cards;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System;
using Assets.Scripts.System.Cards;
using Assets.Scripts.UI_new.ChildMenus.Battle;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.ChangeName;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.NegativeReview;
using Assets.Scripts.UI_new.Popups.Options;
using Assets.Scripts.UI_new.Popups.PlayerProfile;
using Assets.Scripts.UI_new.Popups.RateUs;
using Assets.Scripts.UI_new.Popups.Ratings;
using Assets.Scripts.UI_new.Popups.ResourceHint;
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
    static class MenuUi
    {
        static CardManager Cards => GameCore.Instance.CardManager;

        /// <summary>A deck edit as the deck screen makes it (it must be accepted locally), and the server's answer.</summary>
        public static MessageBackendUpdateDeck DeckEdit(Func<bool> edit) =>
            GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () => Assert.True(edit()));

        static string Text(Component popup, string child) => popup.transform.Find(child).GetComponent<TextMeshProUGUI>().text;

        /// <summary>The message popup opened last and still open, and its text.</summary>
        public static (PopupMessage Popup, string Text) OpenMessage()
        {
            var popup = Object.FindObjectsOfType<PopupMessage>().Last(p => !p.IsClosed);
            return (popup, Text(popup, "Message"));
        }

        /// <summary>Closes the card's open upgrade popup as the player's click does; false when none is open.</summary>
        public static bool CloseUpgradeOf(CardIdEnum card)
        {
            var popup = Object.FindObjectsOfType<PopupUpgradeCard>().LastOrDefault(p => !p.IsClosed && Text(p, "Name") == "CardName_" + (int)card);
            popup?.Close();
            return popup != null;
        }

        /// <summary>The options popup as the dot menu opens it (the boot scene holds the SocialLogin that it reads).</summary>
        public static PopupOptions Options()
        {
            SystemBootScene.SocialLogin();
            new GameObject("DropDownMenu").AddComponent<DropDownMenu>().OpenPopupOptions();
            return GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupOptions>();
        }

        /// <summary>An owned card that the upgrade table lets go up from level 1 with the copies and coins there are.</summary>
        public static UserCard Upgradable() => Cards.GetUserCards().First(c =>
        {
            var step = GameCore.Instance.DataStorage.GetCardUpgradingData(c.Level, c.CardData.Rarity);
            return c.Level == 1 && step != null && c.Quantity >= step.CardsCount && GameCore.Instance.UserStorage.Coins >= step.UpgradingCost;
        });
    }

    [Collection("Game")]
    public class MenuDeckTests
    {
        readonly GameSession _session;
        public MenuDeckTests(GameSession session) { _session = session; }

        static CardManager Cards => GameCore.Instance.CardManager;

        [Fact]
        public void DeckEditsAndTheActiveDeckAreConfirmedByTheServerAndKeptAtTheNextLogin()
        {
            var deck = Cards.CurrentDeck;
            var removed = deck.ActiveCards.Last();
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.RemoveCardFromCurrentDeck(removed)).Result);
            Assert.Equal(29, deck.ActiveCards.Count);
            var added = Cards.GetUserCards().Select(c => c.CardData).First(c => c.Id != removed.Id && deck.CanAddCard(c));
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(added)).Result);
            Assert.Contains(added, deck.Cards);
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.SwapCardsInCurrentDeck(added, removed)).Result);
            var edited = deck.GetCardsId(true);
            Assert.DoesNotContain(added.Id, edited);

            byte other = (byte)(deck.Id == 0 ? 1 : 0);
            Assert.Equal(0, GameSession.Reply<MessageBackendSetActiveDeck>(ReceivedMessageTypeEnum.ActiveDeckChanged, () => Cards.SetActiveDeck(other)).Result);
            Assert.Equal(other, Cards.CurrentDeck.Id);

            _session.LogIn();
            Assert.Equal(other, Cards.CurrentDeck.Id);
            GameSession.Reply<MessageBackendSetActiveDeck>(ReceivedMessageTypeEnum.ActiveDeckChanged, () => Cards.SetActiveDeck(deck.Id));
            Assert.Equal(edited, Cards.CurrentDeck.GetCardsId(true));
        }

        [Fact]
        public void ADeckEditTheServerRefusesIsRolledBackAndShown()
        {
            var deck = Cards.CurrentDeck;
            var removed = deck.ActiveCards.Last();
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.RemoveCardFromCurrentDeck(removed)).Result);
            var before = deck.GetCardsId(true);
            var unowned = Cards.GetCardDataById(CardIdEnum.HQ_40_Arctic);
            Assert.Null(Cards.GetUserCardDataById(unowned.Id));

            var changes = new List<CardManagerChangedArgs>();
            EventHandler<CardManagerChangedArgs> listen = (s, e) => changes.Add(e);
            Cards.Changed += listen;
            var refusal = MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(unowned));
            Cards.Changed -= listen;

            Assert.NotEqual(0, refusal.Result);
            Assert.Equal(before, deck.GetCardsId(true));
            Assert.Contains(changes, c => c.Result == refusal.Result);
            var shown = MenuUi.OpenMessage();
            Assert.Equal("PopupMessage_" + (MessageConsts)refusal.Result, shown.Text);
            shown.Popup.Close();
            // A refused swap of one of several copies for the unowned card.
            var copied = deck.ActiveCards.GroupBy(c => c).First(g => g.Count() > 1).Key;
            Assert.NotEqual(0, MenuUi.DeckEdit(() => Cards.SwapCardsInCurrentDeck(copied, unowned)).Result);
            Assert.Equal(before, deck.GetCardsId(true));
            MenuUi.OpenMessage().Popup.Close();
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(removed)).Result);
            Assert.Equal(30, deck.ActiveCards.Count);
        }

        [Fact]
        public void TheDeckScreenRefusesCardsOverTheRarityLimitOrMissingAndAnyEditWhileOneAwaitsTheServer()
        {
            var deck = Cards.CurrentDeck;
            var limits = GameCore.Instance.DataStorage;
            var full = deck.ActiveCards.GroupBy(c => c).First(g => g.Count() == limits.GetCardLimitInDeckByRarity(g.Key.Rarity)).Key;
            var missing = Cards.GetUserCards().Select(c => c.CardData).FirstOrDefault(c => !deck.Cards.Contains(c))
                ?? Cards.GetCardDataById(CardIdEnum.HQ_40_Arctic);
            var before = deck.GetCardsId(true);
            Assert.False(Cards.AddCardInCurrentDeck(full));
            Assert.False(Cards.SwapCardsInCurrentDeck(deck.ActiveCards.First(c => c != full), full));
            Assert.False(Cards.RemoveCardFromCurrentDeck(missing));
            Assert.Equal(before, deck.GetCardsId(true));

            var reply = GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () =>
            {
                Assert.True(Cards.RemoveCardFromCurrentDeck(full));
                Assert.False(Cards.AddCardInCurrentDeck(full));
                Assert.False(Cards.ClearCurrentDeck());
                Cards.SetActiveDeck((byte)(deck.Id == 0 ? 1 : 0));
                Assert.Same(deck, Cards.CurrentDeck);
            });
            Assert.Equal(0, reply.Result);
            Assert.Equal(0, MenuUi.DeckEdit(() => Cards.AddCardInCurrentDeck(full)).Result);
        }

        [Fact]
        public void TheIslandChosenForTheDeckIsKeptByTheServer()
        {
            var deck = Cards.CurrentDeck;
            var old = deck.Islandid;
            var island = GameCore.Instance.IslandManager.GetIslandsOrderedByAvailabilityInLeagues()
                .First(i => i != old && GameCore.Instance.UserStorage.IsIslandAvailable(i));
            Assert.Equal(0, GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () => Cards.ChangeIslandInCurrentDeck(island)).Result);
            Assert.Equal(island, GameCore.Instance.IslandManager.CurrentIsland.Id);

            _session.LogIn();
            Assert.Equal(island, Cards.CurrentDeck.Islandid);
            Assert.Equal(island, GameCore.Instance.IslandManager.CurrentIsland.Id);
            GameSession.Reply<MessageBackendUpdateDeck>(ReceivedMessageTypeEnum.DeckUpdated, () => Cards.ChangeIslandInCurrentDeck(old));
        }
    }

    [Collection("Game")]
    public class MenuCardUpgradeTests
    {
        readonly GameSession _session;
        public MenuCardUpgradeTests(GameSession session) { _session = session; }

        static CardManager Cards => GameCore.Instance.CardManager;

        [Fact]
        public void AnUpgradeConfirmedByTheServerRaisesTheLevelAndSpendsCopiesAndCoins()
        {
            var card = MenuUi.Upgradable();
            var step = GameCore.Instance.DataStorage.GetCardUpgradingData(card.Level, card.CardData.Rarity);
            int level = card.Level, quantity = card.Quantity;
            uint coins = GameCore.Instance.UserStorage.Coins;

            var reply = GameSession.Reply<MessageBackendCardUpgraded>(ReceivedMessageTypeEnum.UpgradeCard,
                () => MessageManager.Instance.SendMessage(MessageTypeEnum.UpgradeCard, new SendingMessageData((ushort)card.CardId)));
            Assert.Equal(0, reply.Result);
            Assert.Equal(level + 1, card.Level);
            Assert.Equal(quantity - (int)step.CardsCount, card.Quantity);
            Assert.Equal(coins - step.UpgradingCost, GameCore.Instance.UserStorage.Coins);
            Assert.True(MenuUi.CloseUpgradeOf(card.CardId));

            _session.LogIn();
            Assert.Equal(level + 1, Cards.GetUserCardDataById(card.CardId).Level);
            Assert.Equal(quantity - (int)step.CardsCount, Cards.GetUserCardDataById(card.CardId).Quantity);
            Assert.Equal(coins - step.UpgradingCost, GameCore.Instance.UserStorage.Coins);
        }

        [Fact]
        public void AnUpgradeTheServerRefusesChangesNothingAndIsShown()
        {
            var unowned = CardIdEnum.HQ_40_Arctic;
            uint coins = GameCore.Instance.UserStorage.Coins;
            var reply = GameSession.Reply<MessageBackendCardUpgraded>(ReceivedMessageTypeEnum.UpgradeCard,
                () => MessageManager.Instance.SendMessage(MessageTypeEnum.UpgradeCard, new SendingMessageData((uint)unowned)));
            Assert.NotEqual(0, reply.Result);
            Assert.Null(Cards.GetUserCardDataById(unowned));
            Assert.Equal(coins, GameCore.Instance.UserStorage.Coins);
            var shown = MenuUi.OpenMessage();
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

            exchange.AddCardQuantity(card.CardId, (ushort)step.CardsCount);
            exchange.UpgradeCard(card.CardId);
            exchange.ExchangeCard(other.CardId, 3);
            Assert.Equal(1u, exchange.CardsUpgradeDict[(uint)card.CardId]);
            var reply = GameSession.Reply<MessageFinalizePreparedAction>(ReceivedMessageTypeEnum.FinalizePreparedAction,
                () => MessageManager.Instance.SendMessage(MessageTypeEnum.FinalizePreparedAction, new SendingMessageData(exchange.CardsUpgradeDict)));
            Assert.Equal(0, reply.Result);
            exchange.ApplyExchangeActions();

            Assert.Equal(level + 1, card.Level);
            Assert.Equal(quantity, card.Quantity);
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
            Assert.Null(Cards.GetUserCardDataById(CardIdEnum.HQ_40_Arctic));

            exchange.AddCardQuantity(card.CardId, (ushort)step.CardsCount);
            exchange.UpgradeCard(card.CardId);
            exchange.AddCardQuantity(CardIdEnum.HQ_40_Arctic, 2);
            Assert.Equal(2, Cards.GetUserCardDataById(CardIdEnum.HQ_40_Arctic).Quantity);
            exchange.RevertExchangeActions();

            Assert.Equal(level, card.Level);
            Assert.Equal(quantity, card.Quantity);
            Assert.Equal(coins, GameCore.Instance.UserStorage.Coins);
            Assert.Null(Cards.GetUserCardDataById(CardIdEnum.HQ_40_Arctic));
            Assert.Empty(exchange.CardsUpgradeDict);
            Assert.True(MenuUi.CloseUpgradeOf(card.CardId));
        }
    }

    [Collection("Game")]
    public class MenuPlayerTests
    {
        readonly GameSession _session;
        public MenuPlayerTests(GameSession session) { _session = session; }

        static MessageBackendCurrentLeaderBoard LeaderBoard() =>
            GameSession.Reply<MessageBackendCurrentLeaderBoard>(ReceivedMessageTypeEnum.CurrentLeaderBoard,
                () => MessageManager.Instance.SendMessage(MessageTypeEnum.GetCurrentLeaderBoard, new SendingMessageData(0)));

        static PlayerProfileData Profile(PlayerProfileDataGetter getter)
        {
            PlayerProfileData profile = null;
            using (getter)
            {
                getter.Changed += (s, e) => profile = e.PlayerProfile;
                getter.GetPlayerData();
                GameSession.Until(() => profile != null);
            }
            return profile;
        }

        [Fact]
        public void TheProfilesOfAPlayerInTheRatingsAndOfOneselfAreObtained()
        {
            var us = GameCore.Instance.UserStorage;
            var row = LeaderBoard().LeaderBoard.First(r => r.Id != us.LeaderboardId);
            var other = Profile(new PlayerProfileDataGetter(row.Id, row.Name, row.Rank));
            Assert.Equal(row.Id, other.Id);
            Assert.Equal(row.Name, other.Name);
            Assert.NotEmpty(other.ProfileCardDataSet);
            Assert.All(other.ProfileCardDataSet, c => Assert.NotNull(c.CardData));

            var mine = Profile(new PlayerProfileDataGetter());
            Assert.Equal(us.UserName, mine.Name);
            Assert.Equal(us.Rank, mine.Rank);
            Assert.Equal((uint)GameCore.Instance.CardManager.GetUserCards().Count, mine.CardsAvailable);
            Assert.Equal(GameCore.Instance.CardManager.CurrentDeck.ActiveCards.Distinct().Count(), mine.ProfileCardDataSet.Count);
        }

        [Fact]
        public void ANewNameIsKeptByTheServer()
        {
            var us = GameCore.Instance.UserStorage;
            var old = us.UserName;
            var reply = GameSession.Reply<MessageBackendUpdateUserName>(ReceivedMessageTypeEnum.UpdateUserName, () => us.ChangeUserName("Renamed"));
            Assert.Equal(0, reply.Result);
            Assert.Equal("Renamed", us.UserName);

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
            options.ChangeName();
            var popup = GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupChangeName>();
            var field = popup.GetComponentInChildren<TMP_InputField>();
            Assert.Equal(old, field.text);

            field.text = " x ";
            popup.ButtonChangeClick();
            Assert.False(popup.IsClosed);
            Assert.Equal(old, us.UserName);
            var shown = MenuUi.OpenMessage();
            Assert.Equal("PopupMessage_" + MessageConsts.MinimalNameLength, shown.Text);
            shown.Popup.Close();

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

            Assert.Equal(us.UserName, text(popup.transform, "Name"));
            Assert.Equal(us.Rank.ToString(), text(popup.transform, "Rank"));
            var rows = popup.GetComponentsInChildren<PlayerRatingController>().Select(r => r.transform).ToList();
            Assert.Equal(board.LeaderBoard.Select(r => r.Name), rows.Select(r => text(r, "Name")));
            var places = rows.Select(r => int.Parse(text(r, "Place").TrimEnd('.'))).ToList();
            Assert.Equal(1, places[0]);
            Assert.Equal(places.OrderBy(p => p), places);
            Assert.True(places.Count > 1);
            popup.Close();
        }
    }

    [Collection("Game")]
    public class MenuOptionsTests
    {
        public MenuOptionsTests(GameSession session) { }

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
            try
            {
                popup.ChangeMusicAvailability(true);
                popup.ChangeSoundEffectsAvailability(true);
                slider.value = 100;
                popup.UpdateMusicVolume();
                float full = tune.Source.volume;
                Assert.True(full > 0 && click.Source.volume > 0);
                slider.value = 50;
                popup.UpdateMusicVolume();
                Assert.Equal(full / 4, tune.Source.volume, 3);
                popup.ChangeMusicAvailability(false);
                popup.ChangeSoundEffectsAvailability(false);
                popup.ChangeVisualEffectsAvailability(false);
                popup.ChangeEmotionsAvailability(false);
                Assert.False(slider.interactable);
                slider.value = 80;
                popup.UpdateMusicVolume(); // the volume stays while the music is off
                Assert.Equal(0f, tune.Source.volume);
                Assert.Equal(0f, click.Source.volume);
                popup.Close();

                var next = new GameOptions(); // as the next start reads them
                Assert.Equal(50, next.MusicVolume);
                Assert.False(next.MusicAvailable || next.SoundEffectsAvailable || next.VisualEffectsAvailable || next.EmotionsAvailable);
                popup = MenuUi.Options();
                Assert.Equal(50, popup.GetComponentInChildren<Slider>().value);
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
            Assert.Equal(new[] { "en", "ru" }, shipped);
            var start = languages.CurrentlyLoadedCulture.languageCode;
            var announced = new List<string>();
            ChangeLanguageEventHandler listen = m => announced.Add(m.CurrentlyLoadedCulture.languageCode);
            var popup = MenuUi.Options();
            Assert.Matches("^Popup_Options_UserId[0-9A-F]{4}-[0-9A-F]{4}$", popup.transform.Find("UserId").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Options_GC_Button_Auth", popup.transform.Find("GC/Text").GetComponent<TextMeshProUGUI>().text); // sign-in is offered
            languages.OnChangeLanguage += listen;
            try
            {
                popup.SetNextLanguage();
                var next = languages.CurrentlyLoadedCulture.languageCode;
                Assert.Equal(shipped[(shipped.IndexOf(start) + 1) % shipped.Count], next);
                Assert.Equal(new[] { next }, announced);
                Assert.Equal(next, new GameOptions().Language);
            }
            finally
            {
                popup.Close();
                languages.OnChangeLanguage -= listen;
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
            PopupRateUs.ShowRateUs();
            return GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupRateUs>();
        }

        [Fact]
        public void ThreeStarsOrFewerSendTheWrittenReviewAndMoreSendTheRatingAndOpenTheStore()
        {
            var us = GameCore.Instance.UserStorage;
            int wins = us.BattlesWinBeforeRateUs, sent = _session.Server.Reviews.Length;
            var popup = RateUs();
            popup.OnButtonRateClick();
            var shown = MenuUi.OpenMessage();
            Assert.Equal("PopupMessage_" + MessageConsts.DidNotSelectRating, shown.Text);
            shown.Popup.Close();
            popup.OnStarClicked(3);
            popup.OnStarClicked(1);
            EngineLoop.RunFor(1);
            Assert.Equal(new[] { 1.0, 1, 0, 0, 0 }, popup.GetComponentsInChildren<Image>().Select(i => Math.Round(i.rectTransform.localScale.x)));
            popup.OnButtonRateClick();
            var review = GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupNegativeReview>();
            review.GetComponentInChildren<InputField>().text = "Too hard";
            review.OnSendButtonClick();
            GameSession.Until(() => _session.Server.Reviews.Length == sent + 1);
            Assert.Equal(((byte)2, "Too hard"), _session.Server.Reviews.Last());
            Assert.True(popup.IsClosed && review.IsClosed);
            Assert.Equal(-1, us.UpdateBattlesWinBeforeRateUs()); // rated: wins no longer count towards asking again

            popup = RateUs();
            popup.OnStarClicked(4);
            var log = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try { popup.OnButtonRateClick(); }
            finally { Console.SetOut(console); }
            Assert.Contains("Application.OpenURL: " + SharedConst.RATEUS_URL, log.ToString());
            GameSession.Until(() => _session.Server.Reviews.Length == sent + 2);
            Assert.Equal(((byte)5, ""), _session.Server.Reviews.Last());
            us.SetBattlesWinBeforeRateUs(wins);
        }

        [Fact]
        public void AResourceIconOfTheTopPanelShowsItsHintAndATapOnItAgainClosesIt()
        {
            var go = new GameObject("TopPanel");
            go.SetActive(false);
            var panel = go.AddComponent<TopPanelController>();
            var icon = new HudResourceIcon { count = go.AddComponent<TextMeshProUGUI>(), plusButton = new GameObject("Plus") };
            (panel._oilIcon, panel._oilMaxIcon, panel._goldIcon, panel._premiumIcon) = (icon, icon, icon, icon);
            foreach (var (field, value) in new (string, object)[] { ("_canShowHints", true), ("_resourceGroup", go.AddComponent<Canvas>()) })
                typeof(TopPanelController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, value);
            go.SetActive(true); // as the Menu scene holds it

            panel.OnIconResourceClick((int)ResourceTypeEnum.Coins);
            EngineLoop.RunFor(0.6f);
            var hint = GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupResourceHint>();
            Func<string, string> text = child => hint.transform.Find(child).GetComponent<TextMeshProUGUI>().text;
            Assert.Equal(("ResourceHint_Coins_Title", "ResourceHint_Coins_Text"), (text("Title"), text("Hint")));
            Assert.Equal(Vector3.one, hint.transform.localScale);
            panel.OnIconResourceClick((int)ResourceTypeEnum.Coins);
            EngineLoop.RunFor(0.3f);
            Assert.True(hint.IsClosed);
            Assert.Null(GameCore.Instance.PopupManager.GetFirstPopupOfType<PopupResourceHint>());
            Object.Destroy(go);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
