using Pegasus.Guilds;
using Pegasus.UX.Popup;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Guilds: from the HUD's guild button to a guild the player founded, offline.
    /// </summary>
    [Collection("Engine")]
    public class GuildTests
    {
        [Fact]
        public void FoundingAGuildFromTheHudMakesThePlayerItsMember()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                // The guild popups read the inbox, which loads a few frames after the start.
                Assert.True(game.RunUntil(() => game.GameManager.InboxController.Inbox != null));

                GameHarness.InactiveHud().ButtonGuildsClick();

                GuildBrowsingPopup browsing = game.WaitFor<GuildBrowsingPopup>();
                browsing.OnCreateClick();

                GuildCreationPopup creation = game.WaitFor<GuildCreationPopup>();
                foreach (TMP_InputField field in creation.GetComponentsInChildren<TMP_InputField>(true))
                {
                    field.text = field.name == "_name" ? "Night Owls" : "Detectives";
                }
                creation.OnSaveClick();

                GuildController guilds = game.GameManager.GuildController;
                Assert.True(game.RunUntil(() => guilds.GuildState == GuildState.Normal));
                Assert.Equal(guilds.GuildId, game.Model.Player.GuildId);
                Assert.True(guilds.Guild.HasMember(game.GameManager.Pipeline.PublicId));
                Assert.Equal("Night Owls", guilds.Guild.Name);
                Assert.True(game.Popups.IsOpen<GuildInfoPopup>());
            }
        }
    }
}
