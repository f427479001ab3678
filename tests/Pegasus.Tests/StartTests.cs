using System;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The start as example/ runs it: GameManager from Awake to the first scene, offline,
    /// on the engine stand-in.
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesThePlayerAndASecondStartLoadsIt()
        {
            using (GameHarness first = new GameHarness().Start())
            {
                Assert.False(first.LoadedSavedPlayer);
                Assert.NotNull(first.Model.Player);
                Guid publicId = first.GameManager.Pipeline.PublicId;
                Assert.NotEqual(Guid.Empty, publicId);
                Assert.Equal("RetirementScene", UnityEngine.SceneManagement.SceneManager.LastLoadedSceneName);
                first.Quit();

                GameHarness second = new GameHarness(first.Folder).Start();
                Assert.True(second.LoadedSavedPlayer);
                Assert.Equal(publicId, second.GameManager.Pipeline.PublicId);
            }
        }
    }
}
