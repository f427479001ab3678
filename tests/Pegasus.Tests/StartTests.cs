using System;
using System.IO;
using System.Threading;
using Pegasus;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The start as example/ runs it: GameManager from Awake to the first scene, offline, on the
    /// engine stand-in.
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        private const int MaxFrames = 10000;

        private class StartResult
        {
            public bool Entered;
            public bool SavedPlayer;
            public bool HasPlayer;
            public Guid PublicId;
            public string Scene;
        }

        [Fact]
        public void FirstStartCreatesThePlayerAndASecondStartLoadsIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pegasus-start-" + Guid.NewGuid().ToString("N"));
            try
            {
                StartResult first = Start(folder);
                Assert.True(first.Entered, "first start did not enter its first scene, last scene: " + first.Scene);
                Assert.True(first.HasPlayer);
                Assert.False(first.SavedPlayer);
                Assert.NotEqual(Guid.Empty, first.PublicId);
                Assert.False(string.IsNullOrEmpty(first.Scene));

                StartResult second = Start(folder);
                Assert.True(second.Entered, "second start did not enter its first scene, last scene: " + second.Scene);
                Assert.True(second.HasPlayer);
                Assert.True(second.SavedPlayer);
                Assert.Equal(first.PublicId, second.PublicId);
            }
            finally
            {
                Engine.Reset();
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        private static StartResult Start(string persistentDataPath)
        {
            Engine.Reset();
            Application.persistentDataPath = persistentDataPath;

            GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
            StartResult result = new StartResult();
            bool modelSeen = false;

            for (int frame = 0; frame < MaxFrames && !result.Entered; frame++)
            {
                Engine.Frame();
                if (!modelSeen && gameManager.PegasusModel != null)
                {
                    // The model as the session delivered it, before the game creates a player.
                    modelSeen = true;
                    result.SavedPlayer = gameManager.PegasusModel.Player != null;
                }
                result.Entered = SceneManager.LastLoadedSceneName == "RetirementScene"
                    || SingletonMonoBehaviour<PopupManager>.Instance.IsOpen<StreetHUD>();
                // Content and saves arrive from other threads on a later frame.
                Thread.Sleep(1);
            }

            result.HasPlayer = gameManager.PegasusModel != null && gameManager.PegasusModel.Player != null;
            result.PublicId = gameManager.Pipeline.PublicId;
            result.Scene = SceneManager.LastLoadedSceneName;

            Engine.Quit();
            return result;
        }
    }
}
