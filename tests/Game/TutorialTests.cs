using System;
using System.Linq;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Logic;
using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI_new.InBattle;
using Assets.Scripts.UI_new.InBattle.BattleEnd;
using StandInServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    /// <summary>The tutorial of a new player: a first start with empty saved progress, then a second start in the same data folder.</summary>
    public class TutorialTests
    {
        static BattleManager Battle => GameCore.Instance.BattleManager;

        public static string FirstStartPlaysTheTutorial(string dataPath, string overrideLine)
        {
            GameSession.Boot(dataPath, overrideLine);
            Assert.True(Tutor.isTutorActive);
            Assert.Equal((0, TutorStep.Phases.Start), (Tutor.activeStepNumber, Tutor.activeStepPhase));
            // The Menu scene's part: MenuController opens the loading popup, which logs in.
            GameSession.LogInFromTheMenu();
            // MenuBattle.OnButtonBattleClick, training branch
            Assert.True(TutorCombatTrainer.CanStartTrainingBattle);
            Tutor.instance.SendTutorCustomMessage("menu_battle_buttonBattle_clicked");
            EngineLoop.Run(2);
            GameCore.Instance.CardManager.DiscoverCurrentDeck();
            GameCore.Instance.LevelLoader.LoadSceneBattle();
            GameSession.Until(() => Battle != null && Battle.CombatActive && Battle.CurrentTick > 0);
            Assert.True(TutorCombatTrainer.IsTrainingBattleRunning);
            var hand = Battle.UiRoot.GetPlayerCardControllers();
            Assert.Equal(new[] { 1, 2, 3, 5, 9 }, hand.Select(c => (int)c.CardData.Id));
            // The player's drag of a card, which the trainer answers in place of the server.
            BattleJobsTests.PlayBattleScene();
            BattleJobsTests.Drag(hand[0]);
            GameSession.Until(() => Tutor.activeStepNumber == 2);
            // The trainer's oil: 5 at the start, 10 more at tick 30, up to its cap of 10, which fills the oil bar.
            GameSession.Until(() => Battle.CurrentTick > 75);
            Assert.Equal((10, 10), (BattleOiler.Value, BattleOiler.MaxValue));
            Assert.Equal(1f, Battle.UiRoot.GetComponentInChildren<ResourcesController>().slider.fill, 3);
            // The player's drop, the trainer's enemy drops at ticks 20 and 60 and its waves at tick 40 spawned 10 ticks later.
            var field = BattleJobsTests.Characters().Select(c => (c.GetCardId(), c.GetPlayerType())).ToList();
            foreach (var unit in new[] { (CardIdEnum.Troop_01_Baby, LogicPlayerType.White), (CardIdEnum.Troop_02_Raider, LogicPlayerType.Black),
                (CardIdEnum.Troop_03_Reaper, LogicPlayerType.Black), (CardIdEnum.Troop_06_Monkey, LogicPlayerType.White), (CardIdEnum.Troop_07_RocketGirl, LogicPlayerType.Black) })
                Assert.Contains(unit, field);
            Assert.Equal(ConnectionAccessoryEnum.Backend, MessageManager.Instance.network.GetCurrentConnectionAccessory());

            // The blow that fells the enemy's main building: the result is the trainer's PopupWinData.
            var user = GameCore.Instance.UserStorage;
            var expected = (user.Coins + 10, user.Rank + 1, Math.Min(user.Oil + 1, user.OilMaxValue));
            var building = Battle.EnemyMainBuilding.GetLogicCharacter();
            building.ReceiveDamage(building.GetHealth());
            GameSession.Until(() => Battle.CombatFinishedAndResultsShown);
            Assert.Equal(expected, (user.Coins, user.Rank, (int)user.Oil));
            Battle.UiRoot.GetComponentInChildren<BattleEndMenu>(true).Close();
            GameSession.Until(() => SceneManager.GetActiveScene().name == "Menu");
            GameSession.Until(() => !Tutor.isTutorActive);
            Assert.Equal(Tutor.const_TutorialCompleted, PlayerPrefs.GetInt("tutor"));
            Assert.Empty(EngineLoop.Exceptions);
            Application.Quit();
            EngineLoop.RunUntilQuit(10);
            return "";
        }

        public static string SecondStartSkipsIt(string dataPath)
        {
            GameSession.Boot(dataPath);
            return Tutor.GetLastCompletedStepNumber() + " " + Tutor.isTutorActive + " " + (Tutor.instance != null);
        }

        [Fact]
        public void ATrainingWaveWithNoRepeatIntervalDropsOnItsFirstTickOnly()
        {
            var wave = new Wave(); // as the inspector adds one: interval 0
            typeof(Wave).GetField("_firstDropTick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(wave, (ushort)40);
            Assert.Equal(new[] { 40 }, Enumerable.Range(0, 100).Where(tick => wave.CanDrop((ushort)tick)));
        }

        [Fact]
        public void TutorialRunsItsTrainingBattleOfflineAtTheFirstStartOnly()
        {
            var dataPath = GameSession.NewDataPath();
            using (var server = new GameServer(0).Start())
                FreshStart.Run<TutorialTests>(nameof(FirstStartPlaysTheTutorial), dataPath, "127.0.0.1:" + server.Port);
            Assert.Equal("-2 False False", FreshStart.Run<TutorialTests>(nameof(SecondStartSkipsIt), dataPath));
        }
    }
}
