/*
 * Each test here hands FreshStart.Run the name of one of the static methods below and a data
 * folder, and compares the string that method returns. Those static methods are the only code that
 * boots the game; the tests just chain their results. The music test needs both starts to use one
 * folder, and the server test gives every run its own folder.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    /// <summary>Starts of the program anew, each as a new process makes it (FreshStart), in the data folder given.</summary>
    public class StartTests
    {
        public static string StartChangeMusicAndQuit(string dataPath)
        {
            GameSession.Boot(dataPath);
            GameCore.Instance.GameOptions.SetMusicAvailability(false);
            // The quit goes through the engine loop, for at most 10 steps, so the game's quit
            // handling runs before the process ends. The second start expects the music to still
            // be off.
            Application.Quit();
            EngineLoop.RunUntilQuit(10);
            // The user id is returned so the test can check that the second start loads the same
            // user.
            return GameCore.Instance.UserStorage.UserId.ToString();
        }

        public static string StartAndReadMusic(string dataPath)
        {
            GameSession.Boot(dataPath);
            // The expected result after StartChangeMusicAndQuit is "<same id> False".
            return GameCore.Instance.UserStorage.UserId + " " + GameCore.Instance.GameOptions.MusicAvailable;
        }

        public static string BootAndReadServers(string dataPath, string overrideLine)
        {
            GameSession.Boot(dataPath, overrideLine);
            // Each socket is written as host:port, and the entries are joined with spaces.
            return string.Join(" ", Core.Options.Server.Sockets.Select(s => s.Item1 + ":" + s.Item2));
        }

        [Fact]
        public void AnOverrideLineWithoutOneColonOrWithANonNumericPortLeavesTheDefaultServers()
        {
            var defaults = (string)FreshStart.Run<StartTests>(nameof(BootAndReadServers), GameSession.NewDataPath(), null);
            foreach (var line in new[] { "localhost", "127.0.0.1:abc" })
                Assert.Equal(defaults, FreshStart.Run<StartTests>(nameof(BootAndReadServers), GameSession.NewDataPath(), line));
        }

        [Fact]
        public void ASecondStartInTheSameDataFolderKeepsTheUserAndTheOptions()
        {
            var dataPath = GameSession.NewDataPath();
            var user = (string)FreshStart.Run<StartTests>(nameof(StartChangeMusicAndQuit), dataPath);
            Assert.Equal(user + " False", FreshStart.Run<StartTests>(nameof(StartAndReadMusic), dataPath));
        }
    }
}
