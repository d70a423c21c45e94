using Assets.Scripts.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    [Collection("Game")]
    public class BootTests
    {
        readonly GameSession _session;
        /// <summary>
        /// xUnit passes in the collection's single GameSession; building it is what boots and logs
        /// in, so the game is already at the menu when these tests run.
        /// </summary>
        public BootTests(GameSession session) { _session = session; }

        [Fact]
        public void BootInitializesTheCoreAndOpensTheMenuScene()
        {
            var core = GameCore.Instance;
            Assert.NotNull(core.LevelLoader);
            Assert.NotNull(core.UserStorage);
            Assert.NotNull(core.DataStorage);
            Assert.NotNull(core.CardManager);
            Assert.NotNull(core.ExpeditionManager);
            Assert.NotNull(core.IslandManager);
            Assert.NotNull(core.PopupManager);
            Assert.NotNull(core.PurchasesManager);
            Assert.NotNull(core.LoyaltyManager);
            Assert.NotNull(core.ApplicationEvents);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.True(core.LevelLoader.IsMenuSceneCurrent());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LoginThroughTheOverrideFileFillsTheManagersFromTheServer()
        {
            var core = GameCore.Instance;
            // Boot writes a single host:port line to the override file, so the socket list must
            // hold exactly one entry, and its second item must be the server's port.
            Assert.Single(Core.Options.Server.Sockets);
            Assert.Equal(_session.Server.Port, Core.Options.Server.Sockets[0].Item2);
            Assert.True(MessageManager.Instance.IsConnected);
            Assert.False(string.IsNullOrEmpty(core.UserStorage.UserName));
            Assert.Equal(30, core.CardManager.CurrentDeck.GetCardsId().Count);
            Assert.NotEmpty(core.IslandManager.GetIslands());
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
