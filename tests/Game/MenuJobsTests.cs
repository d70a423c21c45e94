using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Cards;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System;
using Assets.Scripts.System.Cards;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.ChangeName;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.PlayerProfile;
using Assets.Scripts.UI_new.Popups.Ratings;
using Assets.Scripts.UI_new.Popups.UpgradeCard;
using LorbeRen;
using SmartLocalization;
using TMPro;
using UnityEngine;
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
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupChangeName>();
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
        public void MusicAndSoundSettingsApplyToWhatPlaysAndAreKeptForTheNextStart()
        {
            var options = GameCore.Instance.GameOptions;
            int volume = options.MusicVolume;
            bool music = options.MusicAvailable, sfx = options.SoundEffectsAvailable;
            SystemBootScene.SoundManager();
            var tune = Play(SoundTypes.Music);
            var click = Play(SoundTypes.UI);
            try
            {
                options.SetMusicAvailability(true);
                options.SetSoundEffectsAvailability(true);
                options.SetMusicVolume(100);
                float full = tune.Source.volume;
                Assert.True(full > 0 && click.Source.volume > 0);
                options.SetMusicVolume(50);
                Assert.Equal(full / 4, tune.Source.volume, 3);
                options.SetMusicAvailability(false);
                options.SetSoundEffectsAvailability(false);
                Assert.Equal(0f, tune.Source.volume);
                Assert.Equal(0f, click.Source.volume);

                var next = new GameOptions(); // as the next start reads them
                Assert.Equal(50, next.MusicVolume);
                Assert.False(next.MusicAvailable);
                Assert.False(next.SoundEffectsAvailable);
            }
            finally
            {
                SoundManager.StopSound(tune.Id);
                SoundManager.StopSound(click.Id);
                options.SetMusicVolume(volume);
                options.SetMusicAvailability(music);
                options.SetSoundEffectsAvailability(sfx);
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
            languages.OnChangeLanguage += listen;
            try
            {
                var next = GameCore.Instance.GameOptions.SetNextLanguage();
                Assert.Equal(shipped[(shipped.IndexOf(start) + 1) % shipped.Count], next);
                Assert.Equal(new[] { next }, announced);
                Assert.Equal(next, new GameOptions().Language);
                Assert.Equal(next, languages.CurrentlyLoadedCulture.languageCode);
            }
            finally
            {
                languages.OnChangeLanguage -= listen;
                GameCore.Instance.GameOptions.SetLanguage(start);
            }
        }
    }
}
