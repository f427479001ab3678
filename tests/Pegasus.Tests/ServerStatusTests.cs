using System;
using System.Reflection;
using Brivatec.Sdk;
using Brivatec.Sdk.Communication;
using Pegasus.Model;
using Pegasus.UX.Popup;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Server status and errors: frames as the transport delivers them reach
    /// GameManager.ServerStatusCallback and ErrorCallback, whose popups reload the game, offline.
    /// </summary>
    [Collection("Engine")]
    public class ServerStatusTests
    {
        /// <summary>A server frame handed to the pipeline the way its transport hands them over.</summary>
        private static void Deliver(GameHarness game, BrivatecMessageBuilder frame)
        {
            typeof(CommandPipeline).GetMethod("OnTransportData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(game.GameManager.Pipeline, new object[] { frame.BuildCopy() });
        }

        [Fact]
        public void MaintenanceShowsAReloadThatStartsANewSessionOnTheSamePlayer()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                PegasusModel before = game.Model;
                Guid publicId = game.GameManager.Pipeline.PublicId;
                game.GameManager.Pipeline.ExecuteCommand(new SetNameCommand(before.Player, "Sam"));

                Deliver(game, BrivatecMessageBuilder.CommandResponse(0).Write(PlatformCommand.ServerStatus)
                    .Write((byte)ServerStatusSeverity.Error).Write((byte)ServerStatusKind.Maintenance).Write(60000L).Write("maintenance"));
                game.WaitFor<NotificationPopup>().OnButtonClicked();

                Assert.True(game.RunUntil(() => game.Model != null && game.Model != before && game.HasEnteredFirstScene()));
                Assert.Equal(publicId, game.GameManager.Pipeline.PublicId);
                Assert.Equal("Sam", game.Model.Player.Name);
                Assert.False(game.Popups.IsOpen<NotificationPopup>());
            }
        }

        [Fact]
        public void AFailedCommandShowsAnErrorTitledForItsKind()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                Deliver(game, BrivatecMessageBuilder.CommandResponse(0).Write(PlatformCommand.CommandFailed).Write(5L).Write(0L).Write("rejected"));

                Assert.False(game.GameManager.PipelineActive);
                Assert.Equal("Server error", GameHarness.Field<TextMeshProUGUI>(game.WaitFor<NotificationPopup>(), "_title").text);
            }
        }
    }
}
