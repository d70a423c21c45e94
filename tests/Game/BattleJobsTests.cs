using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Logic;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.ChildMenus.Cards.Miniland;
using Assets.Scripts.UI_new.InBattle.BattleEnd;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.Popups.NewLeague;
using Assets.Scripts.UI_new.InBattle.Cards.ProgressBar;
using Assets.Scripts.UI_new.RewardingSystem;
using Mathfp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The battle jobs, each from the menu through the stand-in server's matchmaking and battle connection back to the menu and
    /// a new login. The player is White and the stand-in opponent drops nothing.
    /// </summary>
    [Collection("Game")]
    public class BattleJobsTests : IDisposable
    {
        readonly GameSession _session;
        readonly int _exceptions = EngineLoop.Exceptions.Count;
        public BattleJobsTests(GameSession session) { _session = session; }

        /// <summary>A test that leaves a fight running loses it, so the next test starts in the menu, logged in.</summary>
        public void Dispose()
        {
            if (SceneManager.GetActiveScene().name == "Battle")
                FinishBattle();
            Assert.Equal(_exceptions, EngineLoop.Exceptions.Count);
        }

        static BattleManager Battle => GameCore.Instance.BattleManager;
        static Assets.Scripts.UI_new.InBattle.SwapMenu.SwapMenu Swap => Battle.UiRoot.GetComponentInChildren<Assets.Scripts.UI_new.InBattle.SwapMenu.SwapMenu>(true);

        /// <summary>What MenuBattle.OnButtonBattleClick sends with a full deck; returns once the fight ticks.</summary>
        static void StartBattle()
        {
            Assert.Equal(30, GameCore.Instance.CardManager.CurrentDeck.GetCardsId(false).Count);
            MessageManager.Instance.SendMessage(MessageTypeEnum.CombatStart, null);
            SwapAndFight();
            PlayBattleScene();
        }

        /// <summary>The Battle scene's main camera, over the middle of the 18 × 32 cells' field (0.55 × 0.44 units a cell).</summary>
        internal static void PlayBattleScene()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            (camera.orthographic, camera.orthographicSize, camera.transform.position) = (true, 8.8f, new Vector3(4.95f, 7.04f, -10));
        }

        /// <summary>As the player drags a card: the press, the drag above the hand onto the field and the release, each through the card's own handler.</summary>
        internal static void Drag(Assets.Scripts.UI_new.InBattle.Cards.CardController card)
        {
            card.OnCardClick();
            var touch = new PointerEventData { pointerId = 0, position = new Vector2(540, 1200) };
            card.OnDrag(touch);
            card.OnDrag(touch);
            card.OnCardReleased();
        }

        /// <summary>Both ready (0x4E31) opens the card swap; its OK with no card chosen, then the start. Returns once the fight ticks.</summary>
        static void SwapAndFight()
        {
            GameSession.Until(() => Battle != null && Battle.UiRoot != null && Swap.gameObject.activeSelf, 20);
            Swap.OnButtonSwapClick();
            GameSession.Until(() => Battle.CombatActive && Battle.CurrentTick > 0);
        }

        /// <summary>
        /// One main building falls (the player's own by default: a lost fight at rank 1 changes no currency), the end
        /// menu's OK button takes the game back to the Menu scene, and the login runs again as after every battle.
        /// </summary>
        void FinishBattle(bool win = false)
        {
            EndFight(win);
            BackToMenu();
        }

        /// <summary>The blow that fells a main building; the tick loop finds it dead and ends the fight.</summary>
        static void EndFight(bool win)
        {
            var building = (win ? Battle.EnemyMainBuilding : Battle.PlayerMainBuilding).GetLogicCharacter();
            building.ReceiveDamage(building.GetHealth());
            GameSession.Until(() => Battle.CombatFinishedAndResultsShown);
        }

        void BackToMenu()
        {
            Battle.UiRoot.GetComponentInChildren<BattleEndMenu>(true).Close();
            GameSession.Until(() => SceneManager.GetActiveScene().name == "Menu");
            _session.LogIn();
        }

        /// <summary>The player's drag of the first affordable troop of the hand; returns the server's echo of the drop.</summary>
        static MessageBattleDropCardEvent DropTroop(out ushort arrivalTick)
        {
            MessageBattleDropCardEvent echo = null;
            ushort tick = 0;
            EventHandler<MessageReceivedEventArgs> onEcho = (s, e) =>
            {
                if (e.Message is MessageBattleDropCardEvent drop)
                    (echo, tick) = (drop, Battle.CurrentTick);
            };
            MessageManager.Instance.MessageReceived += onEcho;
            try
            {
                GameSession.Until(() => Battle.UiRoot.GetPlayerCardControllers().Any(Affordable));
                var card = Battle.UiRoot.GetPlayerCardControllers().First(Affordable);
                var (id, oil) = (card.CardData.Id, BattleOiler.Value);
                Drag(card);
                Assert.Equal(oil - card.CardData.Cost, BattleOiler.Value);
                GameSession.Until(() => echo != null);
                arrivalTick = tick;
                Assert.Equal(id, echo.CardId);
                Assert.Equal(card.DropId, echo.DropId);
                Assert.InRange(echo.CellY, 0, 15); // the player's half of the field
                return echo;
            }
            finally { MessageManager.Instance.MessageReceived -= onEcho; }
        }

        static bool Affordable(Assets.Scripts.UI_new.InBattle.Cards.CardController card) =>
            card.CardData.GameObjectType == GameObjectTypeEnum.Troop && BattleOiler.CanUseCard(card.CardData.Cost);

        /// <summary>Every character on the map: main buildings, waves and drops.</summary>
        internal static IEnumerable<LogicCharacter> Characters() =>
            Battle.CollisionHandler.Cells.Cast<Cell>().SelectMany(c => c.GameObjects).Distinct().Select(o => o.GetLogicCharacter());

        /// <summary>The field as text, one character a line: card, side, position and health.</summary>
        static List<string> Field() =>
            Characters().Select(c => $"{c.GetCardId()} {c.GetPlayerType()} {c.GetPosition().X.Raw},{c.GetPosition().Y.Raw} {c.GetHealth().Raw}")
                .OrderBy(s => s, StringComparer.Ordinal).ToList();

        [Fact]
        public void BattleSearchAnnouncesItsWaitAndACancelStopsIt()
        {
            var received = new List<ReceivedMessageTypeEnum>();
            MessageBackendCombatSearching searching = null;
            EventHandler<MessageReceivedEventArgs> onMessage = (s, e) =>
            {
                received.Add(e.MessageType);
                searching = e.Message as MessageBackendCombatSearching ?? searching;
            };
            MessageManager.Instance.MessageReceived += onMessage;
            try
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.CombatStart, null);
                GameSession.Until(() => searching != null);
                Assert.Equal(1u, searching.Time);
                // MenuBattle.OnButtonStopSearchCombatClick, within the announced wait
                MessageManager.Instance.SendMessage(MessageTypeEnum.CombatCancel, null);
                EngineLoop.RunFor(searching.Time + 1);
                Assert.DoesNotContain(ReceivedMessageTypeEnum.CombatFound, received);
                Assert.Equal("Menu", SceneManager.GetActiveScene().name);
                Assert.Equal(ConnectionAccessoryEnum.Backend, MessageManager.Instance.network.GetCurrentConnectionAccessory());
                Assert.True(MessageManager.Instance.IsConnected);
            }
            finally { MessageManager.Instance.MessageReceived -= onMessage; }
        }

        [Fact]
        public void BattleFoundCombatLoadsTheBattleSceneOnTheBattleConnection()
        {
            MessageBackendCombatFound found = null;
            EventHandler<MessageReceivedEventArgs> onFound = (s, e) => found = e.Message as MessageBackendCombatFound ?? found;
            MessageManager.Instance.MessageReceived += onFound;
            try { StartBattle(); }
            finally { MessageManager.Instance.MessageReceived -= onFound; }
            Assert.Equal(ConnectionAccessoryEnum.Battle, MessageManager.Instance.network.GetCurrentConnectionAccessory());
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            Assert.True(Battle.IsInitialized);
            Assert.Equal(found.CombatId, Battle.CombatId);
            Assert.Equal(found.EnemyIslandId, Battle.EnemyIslandId);
            Assert.Equal(GameCore.Instance.CardManager.CurrentDeck.Islandid, Battle.PlayerIslandId);
            Assert.Equal("Bot", Battle.EnemyName);
            Assert.Equal("Bot", Battle.UiRoot.transform.Find("EnemyName").GetComponent<TMPro.TextMeshProUGUI>().text);
        }

        [Fact]
        public void BattlePrepareDealsTheHandTheSwapChangesItAsTheStartSaysAndTheTicksStart()
        {
            MessageManager.Instance.SendMessage(MessageTypeEnum.CombatStart, null);
            GameSession.Until(() => Battle != null && Battle.UiRoot != null && Swap.gameObject.activeSelf, 20);
            Assert.Equal(LogicPlayerType.White, Battle.PlayerType);
            Assert.False(Battle.InvertedLogicCoordinates);
            Assert.Equal(100, Battle.PlayerScenarioData.TickStart);
            Assert.Equal(10, BattleOiler.MaxValue);
            var deck = GameCore.Instance.CardManager.CurrentDeck.GetCardsId(false);
            var cards = Battle.UiRoot.GetPlayerCardControllers();
            var hand = cards.Select(c => c.CardData.Id).ToList();
            Assert.Equal(5, hand.Count);
            Assert.All(hand, id => Assert.Contains(id, deck));
            Assert.Equal("30", Battle.UiRoot.PlayerCardsCount.text);
            Assert.True(Battle.PlayerMainBuilding.GetLogicCharacter().IsAlive());
            Assert.True(Battle.EnemyMainBuilding.GetLogicCharacter().IsAlive());
            // Both ready (0x4E31) opened the card swap: the player taps the first and the third card, then OK; the start
            // (0x4E24) swaps each with a card further down the deck.
            cards[0].OnCardClick();
            cards[2].OnCardClick();
            var start = GameSession.Reply<MessageBattleCombatStart>(ReceivedMessageTypeEnum.CombatStart, Swap.OnButtonSwapClick);
            Assert.Equal(new[] { 0, 2 }, start.Transpositions.Keys.OrderBy(k => k));
            Assert.All(start.Transpositions.Values, position => Assert.InRange(position, 5, 29));
            var swapped = cards.Select(c => c.CardData.Id).ToList();
            Assert.Equal((hand[1], hand[3], hand[4]), (swapped[1], swapped[3], swapped[4]));
            Assert.NotEqual(hand[0], swapped[0]);
            Assert.NotEqual(hand[2], swapped[2]);
            // The start closes the swap.
            GameSession.Until(() => Battle.CombatActive && Battle.CurrentTick > 0);
            ushort tick = Battle.CurrentTick;
            EngineLoop.RunFor(1);
            Assert.False(Swap.gameObject.activeSelf);
            Assert.InRange(Battle.CurrentTick, tick + 9, tick + 11); // a tick every 100 ms
        }

        [Fact]
        public void BattleCardDropIsEchoedAndSpawnsAtTheEchoedTick()
        {
            StartBattle();
            var units = Battle.UnitNumber;
            var next = Battle.PlayerCardManager.GetNextCard();
            var echo = DropTroop(out ushort arrival);
            // The hand refills the dropped card's slot from the deck.
            var slot = Battle.UiRoot.GetPlayerCardControllers().Single(c => c.DropId == echo.DropId);
            Assert.Same(next, slot.CardData);
            Assert.True(slot.gameObject.activeSelf);
            Assert.Equal("29", Battle.UiRoot.PlayerCardsCount.text);
            Assert.Equal(LogicPlayerType.White, echo.PlayerType);
            Assert.True(echo.SpawnTick > arrival);
            int count = GameCore.Instance.CardManager.GetCardDataById(echo.CardId).SpawnCount;
            GameSession.Until(() => Battle.UnitNumber != units);
            Assert.Equal(echo.SpawnTick + 1, Battle.CurrentTick);
            Assert.Equal(units + count, Battle.UnitNumber);
            Assert.Equal(count, Field().Count(u => u.StartsWith(echo.CardId + " White")));
        }

        [Fact]
        public void BattleSimulationReplaysToTheSameFieldFromTheSameDrops()
        {
            StartBattle();
            var echo = DropTroop(out _);
            GameSession.Until(() => Battle.CurrentTick > echo.SpawnTick);
            var landed = Field();
            // No message is due any more: the logic may run at full speed.
            EngineLoop.RealTime = false;
            try { GameSession.Until(() => Battle.CurrentTick >= 250, 60); }
            finally { EngineLoop.RealTime = true; }
            var field = Field();
            Assert.NotEqual(landed, field);
            Assert.Contains(Characters(), c => c.GetHealth() < c.GetMaxHealth()); // the waves met and fought
            // The deterministic recalculation replays every tick from 0 with the same drops.
            Battle.SetNeedRecalculation();
            GameSession.Until(() => Battle.RecalculationInProgress);
            GameSession.Until(() => !Battle.RecalculationInProgress);
            Assert.Equal(field, Field());
        }

        [Fact]
        public void BattleLateDropIsReplayedFromItsEchoedTick()
        {
            StartBattle();
            _session.Server.DropLag = TimeSpan.FromSeconds(1.5);
            MessageBattleDropCardEvent echo;
            ushort arrival;
            try { echo = DropTroop(out arrival); }
            finally { _session.Server.DropLag = TimeSpan.Zero; }
            Assert.True(echo.SpawnTick <= arrival);
            // Only a replay from tick 0 can still spawn the troop at its passed tick.
            GameSession.Until(() => !Battle.RecalculationInProgress && Battle.CurrentTick > arrival);
            Assert.Contains(Field(), u => u.StartsWith(echo.CardId + " White"));
        }

        [Fact]
        public void BattleEmotionIsShownAndSentAndTheEchoShowsOnTheEnemySide()
        {
            StartBattle();
            var emotions = Battle.UiRoot.GetEmotionsController();
            emotions.Open();
            emotions.ShowEmotion(3);
            GameSession.Until(() => emotions.LowerEmotionAnchor.childCount == 1 && emotions.UpperEmotionAnchor.childCount == 1);
            Assert.StartsWith("smile_thanx_aborigine", emotions.UpperEmotionAnchor.GetChild(0).name);
            EngineLoop.RunFor(2.5f);
            Assert.Equal(0, emotions.LowerEmotionAnchor.childCount + emotions.UpperEmotionAnchor.childCount);
        }

        [Fact]
        public void BattleWonEndsWithTheRewardRuleAndTheServerAgreesAtTheNextLogin()
        {
            var user = GameCore.Instance.UserStorage;
            uint coins = user.Coins;
            ushort rank = user.Rank;
            byte oil = user.Oil;
            StartBattle();
            var reward = RewardHelper.GetBattleReward_oil_coins_rank(Battle.PlayerType, Battle.PlayerType, 100, 0,
                Battle.PlayerLeague, Battle.EnemyLeague, false);
            EndFight(win: true);
            Assert.Equal(Battle.PlayerType, Battle.WinnerType);
            Assert.True(Battle.UiRoot.GetComponentInChildren<BattleEndMenu>(true).gameObject.activeSelf);
            Assert.Equal(coins + reward.Item2, user.Coins);
            Assert.Equal(rank + 1, user.Rank);
            Assert.Equal(Math.Min(oil + reward.Item1, user.OilMaxValue), user.Oil);
            BackToMenu();
            Assert.Equal((coins + reward.Item2, rank + 1), (user.Coins, user.Rank));
            // A lost fight takes the rank back.
            StartBattle();
            FinishBattle();
            Assert.Equal(rank, user.Rank);
        }

        /// <summary>
        /// Wins up to the next league's rank: as the Menu scene loads after the battle that raised the league, GameCore asks the
        /// scene's MenuController, which shows the new league with its rank, islands and cards. Losses take the rank back.
        /// </summary>
        [Fact]
        public void BattleWonIntoTheNextLeagueShowsTheNewLeagueAsTheMenuLoads()
        {
            var user = GameCore.Instance.UserStorage;
            ushort rank = user.Rank;
            byte league = (byte)(user.League + 1);
            int wins = PlayerRankConst.GetMinimumRankOfLeague(league) - rank;
            // The Menu scene's MenuController and popup root as the scene loads.
            Action<Scene, Scene> menuScene = (from, to) =>
            {
                if (to.name != "Menu") return;
                GameSession.PlayMenuController();
                GameSession.PlayMenuScene();
            };
            SceneManager.activeSceneChanged += menuScene;
            try
            {
                for (int i = 0; i < wins; i++)
                {
                    StartBattle();
                    FinishBattle(win: true);
                }
            }
            finally
            {
                SceneManager.activeSceneChanged -= menuScene;
                MenuController.current = null;
            }
            Assert.Equal(league, user.League);
            var popup = Economy.Popup<PopupNewLeague>();
            Assert.Equal("Menu_Battle_LeagueInfo_CurrentLeague_Text_League LeagueGroupName_" + (league + 2) / 3, MenuUi.Text(popup, "Content/League/Text"));
            Assert.Equal(user.Rank + " Menu_Battle_LeagueInfo_Text_Rank", MenuUi.Text(popup, "Content/League/Rank"));
            Assert.Equal(GameCore.Instance.IslandManager.GetIslandsByMinimumLeague(league).Select(i => "IslandName_" + (int)i.Id),
                popup.GetComponentsInChildren<NewIsland>().Select(i => MenuUi.Text(i, "Name")));
            Assert.Equal(GameCore.Instance.CardManager.GetCardsDataByLeague(league).Count, popup.GetComponentsInChildren<LeagueInfoCard>().Length);
            Assert.Equal(league, ClientPersistentStorage.data.lastShownLeague);
            popup.Close();

            for (int i = 0; i < wins; i++)
            {
                StartBattle();
                FinishBattle();
            }
            Assert.Equal(rank, user.Rank);
        }

        [Fact]
        public void BattleRewardRuleGivesOilCoinsAndRankPerOutcome()
        {
            const LogicPlayerType W = LogicPlayerType.White, B = LogicPlayerType.Black;
            Assert.Equal((3, 2, 1), Reward(W, W, 50, 0, 3, 7, false)); // a win pays the coins of the higher league
            Assert.Equal((2, 1, 1), Reward(W, W, 49, 0, 1, 1, false)); // below half health, one barrel less
            Assert.Equal((1, 0, -1), Reward(W, B, 0, 49, 13, 1, false)); // a loss pays a barrel for a half-burnt enemy
            Assert.Equal((0, 0, -1), Reward(W, B, 0, 50, 13, 1, false));
            Assert.Equal((1, 0, 0), Reward(W, LogicPlayerType.Nobody, 0, 0, 13, 13, false)); // draw
            Assert.Equal((0, 0, 0), Reward(W, W, 100, 0, 13, 13, true)); // training
        }

        static (int, int, int) Reward(LogicPlayerType player, LogicPlayerType winner, byte hp, byte enemyHp, byte league, byte enemyLeague, bool training)
        {
            var r = RewardHelper.GetBattleReward_oil_coins_rank(player, winner, hp, enemyHp, league, enemyLeague, training);
            return (r.Item1, r.Item2, r.Item3);
        }

        [Fact]
        public void BattleRageRaisesMoveSpeedAndOutgoingDamageAndShortensTheAttackInterval()
        {
            StartBattle();
            var buffs = Battle.PlayerMainBuilding.GetLogicCharacter().BuffComponent;
            var rage = FixedPoint.Two;
            buffs.ApplyBuff(LogicBuffType.RageSpell, rage, 10);
            Assert.Equal(rage, buffs.GetActiveModifier(LogicBuffType.Buff_MoveSpeed));
            Assert.Equal(FixedPoint.Float05, buffs.GetActiveModifier(LogicBuffType.Buff_AttackSpeed));
            Assert.Equal(FixedPoint.Ten * rage, buffs.ProcessOutgoingDamage(FixedPoint.Ten));
        }

        [Fact]
        public void BattleCardRedrawnWhileItsCostIsCoveredSignalsReady()
        {
            StartBattle();
            GameSession.Until(() => Battle.UiRoot.GetPlayerCardControllers().Any(c => BattleOiler.CanUseCard(c.CardData.Cost)));
            var card = Battle.UiRoot.GetPlayerCardControllers().First(c => BattleOiler.CanUseCard(c.CardData.Cost));
            var bar = card.GetComponentInChildren<ProgressBarController>(true);
            bool filled = false;
            bar.Changed += (s, e) => filled |= e.EventType == ProgressBarControllerEventTypeEnum.Filled;
            // The swap's reveal redraws a card so (SwapMenu.ShowExchangedCards); its cost is covered, so its bar stays empty.
            card.UpdateCardUi(false);
            GameSession.Until(() => filled, 1);
        }

        [Fact]
        public void BattleTrainingAgainstTheBotChangesNothingInTheProfile()
        {
            var user = GameCore.Instance.UserStorage;
            uint coins = user.Coins;
            ushort rank = user.Rank;
            // IslandController.OnButtonBattleClick on the Cards menu's miniland
            new GameObject("Miniland").AddComponent<IslandController>().OnButtonBattleClick();
            Assert.True(GameCore.Instance.IsCombatSearching);
            SwapAndFight();
            Assert.False(GameCore.Instance.IsCombatSearching); // cleared by GameCore on the found combat
            Assert.True(IslandController.wasTrainingBattleSelected);
            FinishBattle(win: true);
            Assert.Equal(coins, user.Coins);
            Assert.Equal(rank, user.Rank);
            // The Menu scene builds its miniland again, which clears the training choice.
            UnityEngine.Object.Destroy(new GameObject("Miniland").AddComponent<IslandController>().gameObject);
            Assert.False(IslandController.wasTrainingBattleSelected);
        }
    }
}
