using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Boot;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    /// <summary>Starts of the program anew, each as a new process makes it (FreshStart), in the data folder given.</summary>
    public class StartTests
    {
        /// <summary>The program's start up to the Menu scene, with the override file's line when one is given.</summary>
        public static void Boot(string dataPath, string overrideLine = null)
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
            if (overrideLine != null) File.WriteAllText(Path.Combine(dataPath, GameSession.OverrideFile), overrideLine + "\n");
            new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 600), "the boot did not reach the Menu scene");
            Assert.Empty(EngineLoop.Exceptions);
        }

        internal static string NewDataPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string StartChangeMusicAndQuit(string dataPath)
        {
            Boot(dataPath);
            GameCore.Instance.GameOptions.SetMusicAvailability(false);
            Application.Quit();
            EngineLoop.RunUntilQuit(10);
            return GameCore.Instance.UserStorage.UserId.ToString();
        }

        public static string StartAndReadMusic(string dataPath)
        {
            Boot(dataPath);
            return GameCore.Instance.UserStorage.UserId + " " + GameCore.Instance.GameOptions.MusicAvailable;
        }

        public static string BootAndReadServers(string dataPath, string overrideLine)
        {
            Boot(dataPath, overrideLine);
            return string.Join(" ", Core.Options.Server.Sockets.Select(s => s.Item1 + ":" + s.Item2));
        }

        [Fact]
        public void AnOverrideLineWithoutOneColonOrWithANonNumericPortLeavesTheDefaultServers()
        {
            var defaults = (string)FreshStart.Run<StartTests>(nameof(BootAndReadServers), NewDataPath(), null);
            foreach (var line in new[] { "localhost", "127.0.0.1:abc" })
                Assert.Equal(defaults, FreshStart.Run<StartTests>(nameof(BootAndReadServers), NewDataPath(), line));
        }

        [Fact]
        public void ASecondStartInTheSameDataFolderKeepsTheUserAndTheOptions()
        {
            var dataPath = NewDataPath();
            var user = (string)FreshStart.Run<StartTests>(nameof(StartChangeMusicAndQuit), dataPath);
            Assert.Equal(user + " False", FreshStart.Run<StartTests>(nameof(StartAndReadMusic), dataPath));
        }
    }
}
