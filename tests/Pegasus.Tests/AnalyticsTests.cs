using Pegasus.Model.Analytics;
using QuareTor.Sdk;
using QuareTor.Sdk.Analytics;
using QuareTor.Sdk.Logging;
using UnityEngine;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Analytics, offline: an event of ClientAnalyticsManager goes out as the pipeline's
    /// ClientAnalytics command to the offline transport (LoggingManager, which the first scene hosts
    /// beside GameManager and the harness adds as it does, sends them each frame), and an analytics command goes out as a model
    /// command; the model_event of its fields is the server's to send.
    /// </summary>
    [Collection("Engine")]
    public class AnalyticsTests
    {
        [Fact]
        public void ClientEventsAndAnalyticsCommandsReachTheTransport()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                int clientAnalytics = 0;
                int modelCommands = 0;
                Application.LogCallback onLog = (message, stackTrace, type) =>
                {
                    clientAnalytics += message.Contains("UnityOfflineTransport: Send ClientAnalytics") ? 1 : 0;
                    modelCommands += message.Contains("UnityOfflineTransport: Send ModelCommand") ? 1 : 0;
                };
                LogManager.GetLogger<UnityOfflineTransport>().SetLogLevel(LogLevel.Trace);
                Application.logMessageReceived += onLog;
                try
                {
                    // What the start sent goes out first.
                    Assert.True(game.RunUntil(() => clientAnalytics > 0, 500));
                    clientAnalytics = modelCommands = 0;
                    ClientAnalyticsManager.Instance.CreateEvent("TestEvent").AddProperty("Answer", 42).Send();
                    Assert.True(game.RunUntil(() => clientAnalytics > 0, 500));

                    game.GameManager.Pipeline.ExecuteCommand(new CustomAnalyticsCommand(CustomAnalyticsCommand.Keys.Gacha_AvailableGachas, "A;B"));
                    Assert.True(game.RunUntil(() => modelCommands > 0, 500));
                }
                finally
                {
                    Application.logMessageReceived -= onLog;
                    LogManager.GetLogger<UnityOfflineTransport>().SetLogLevel(LogLevel.Info);
                }
            }
        }
    }
}
