using System;
using System.IO;
using Assets.Scripts.Boot;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.Popups.BuyBooster;
using Assets.Scripts.UI_new.Popups.Loading;
using StandInServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The game as the program runs it, once for the whole "Game" collection: the in-process stand-in server, the
    /// override file that points the game at it, the boot through the Bootstrapper, then the login through the
    /// loading popup as the Menu scene opens it (the test plays the scene's PopupsRoot and UIConstants).
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        public const string OverrideFile = "33387a65-af52-4a56-8fe5-3d91c4706fe8.txt";
        public readonly GameServer Server;
        public readonly string DataPath;

        public GameSession() : this(null) { }

        /// <summary>The same, the stand-in server seeded from the file given (its shipped seed when null).</summary>
        internal GameSession(string seedPath)
        {
            DataPath = NewDataPath();
            Server = new GameServer(0, seedPath).Start();
            Boot(DataPath, "127.0.0.1:" + Server.Port, returningPlayer: true);
            LogIn();
        }

        /// <summary>
        /// The program's start up to the Menu scene in the data folder given, with the override file's line when one is given;
        /// a returning player has the tutorial behind them, saved as the Tutor saves it.
        /// </summary>
        public static void Boot(string dataPath, string overrideLine = null, bool returningPlayer = false)
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
            if (overrideLine != null) File.WriteAllText(Path.Combine(dataPath, OverrideFile), overrideLine + "\n");
            if (returningPlayer) Assets.Scripts.Tutor.Tutor.SaveLastCompletedStepNumber(Assets.Scripts.Tutor.Tutor.const_TutorialCompleted);
            new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 600), "the boot did not reach the Menu scene");
            Assert.Empty(EngineLoop.Exceptions);
        }

        public static string NewDataPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The Menu scene's objects that the popups read, blank: PopupsRoot with its canvas and raycaster, and UIConstants.</summary>
        public static void PlayMenuScene()
        {
            if (GameObject.FindGameObjectWithTag("PopupsRoot") == null)
                new GameObject("PopupsRoot", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycasterExtended)) { tag = "PopupsRoot" };
            if (UIConstants.instance == null)
            {
                var constants = new GameObject("UIConstants").AddComponent<UIConstants>(); // the Menu scene's UI constants, blank
                (constants.boosterBacks, constants.cardTopsByRarity) = (new BoosterBacks[0], new Sprite[4]);
            }
        }

        /// <summary>The Menu scene's MenuController, blank and inactive (its Awake, the menu start, needs the whole scene).</summary>
        public static MenuController PlayMenuController()
        {
            var go = new GameObject("MenuController");
            go.SetActive(false);
            return MenuController.current = go.AddComponent<MenuController>();
        }

        /// <summary>Opens the loading popup as MenuController does and steps frames until it reports the init data in.</summary>
        public void LogIn() => LogInFromTheMenu();

        /// <summary>
        /// The login as the Menu scene starts it: the loading popup over the scene's objects, then frames until it reports the
        /// init data in. Live sockets: from here each frame lasts its simulated time on the wall clock too.
        /// </summary>
        public static void LogInFromTheMenu()
        {
            EngineLoop.RealTime = true;
            PlayMenuScene();
            bool loggedIn = false;
            GameCore.Instance.PopupManager.CreatePopup<PopupLoading>(new PopupLoadingInitArgs(() => loggedIn = true, true));
            Until(() => loggedIn, 20);
        }

        /// <summary>Steps frames until the condition holds; fails the test after the given simulated seconds.</summary>
        public static void Until(Func<bool> condition, float seconds = 10)
        {
            Assert.True(EngineLoop.RunUntil(condition, (int)(seconds * 60)), "timed out waiting");
        }

        /// <summary>Runs what the UI does and steps frames until the server's next message of the type; returns it (null for the
        /// messages that the game's own processors read, such as the daily tasks).</summary>
        public static T Reply<T>(ReceivedMessageTypeEnum type, Action action, float seconds = 10) where T : Message
        {
            T reply = null;
            bool received = false;
            EventHandler<MessageReceivedEventArgs> listen = (s, e) =>
            {
                if (e.MessageType != type || received) return;
                received = true;
                reply = e.Message as T;
            };
            MessageManager.Instance.MessageReceived += listen;
            try
            {
                action();
                Until(() => received, seconds);
            }
            finally { MessageManager.Instance.MessageReceived -= listen; }
            return reply;
        }

        public void Dispose()
        {
            Server.Dispose();
            EngineLoop.Reset();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameSession> { }
}
