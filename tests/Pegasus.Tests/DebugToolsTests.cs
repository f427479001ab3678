using System;
using Pegasus.FirstTimeUserExperience.Debug;
using Pegasus.UX;
using Pegasus.UX.Popup;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Debug tools: a debug build (BuildConfiguration.ShowDebugMenu) creates the DebugMenu
    /// and asks once whether to play the tutorial; the menu's reset starts the game over as a new player.
    /// </summary>
    [Collection("Engine")]
    public class DebugToolsTests
    {
        [Fact]
        public void TheDebugMenuResetsThePlayer()
        {
            using (GameHarness game = new GameHarness())
            {
                game.Start(() => BuildConfiguration.Active.ShowDebugMenu = true, () => game.Popups.IsOpen<FTUEDebugPopup>());
                Guid first = game.GameManager.Pipeline.PublicId;
                game.Popups.Get<FTUEDebugPopup>(popup => popup.OnSkipClicked());
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<PlayerCharacterSelectionPopup>(), 2000));

                // The reset drops the device token and the save and reloads: the server on the
                // device makes a new player, and the tutorial question is asked again.
                DebugMenu.Instance.OnResetPlayerClicked();
                Assert.True(game.RunUntil(() => game.Model != null && game.Popups.IsOpen<FTUEDebugPopup>()));
                Assert.NotEqual(first, game.GameManager.Pipeline.PublicId);
            }
        }
    }
}
