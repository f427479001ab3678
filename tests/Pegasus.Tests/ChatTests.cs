using System.Linq;
using Pegasus.Guilds;
using Pegasus.Model.Guilds;
using Pegasus.UX.Popup;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Guild chat: a message written in the chat popup comes back through the guild's chat
    /// broker and is shown, offline.
    /// </summary>
    [Collection("Engine")]
    public class ChatTests
    {
        [Fact]
        public void AMessageSentFromTheChatPopupIsShownInIt()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                GuildController guilds = game.GameManager.GuildController;
                guilds.CreateNewGuild("Night Owls", "Detectives", 0, 0, 0, GuildPurpose.Casual, GuildJoinType.Open, 0);
                Assert.True(game.RunUntil(() => guilds.GuildState == GuildState.Normal));

                GameHarness.InactiveHud().ButtonChatClick();

                ChatPopup chat = game.WaitFor<ChatPopup>();
                chat.GetComponentsInChildren<TMP_InputField>(true).Single(field => field.name == "_messageInput").text = "hello guild";
                chat.OnSendClick();

                Assert.True(game.RunUntil(() => chat.GetComponentsInChildren<TextMeshProUGUI>(true).Any(row => row.text.EndsWith(": hello guild"))));
                Assert.Equal("hello guild", guilds.Messages.Last().Message.Message);
                Assert.Equal(0, guilds.NewMessageCount);
            }
        }

        [Fact]
        public void AFormerGuildsChatIsGoneAfterFoundingAnotherGuild()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                GuildController guilds = game.GameManager.GuildController;
                guilds.CreateNewGuild("Night Owls", "Detectives", 0, 0, 0, GuildPurpose.Casual, GuildJoinType.Open, 0);
                Assert.True(game.RunUntil(() => guilds.GuildState == GuildState.Normal));
                guilds.SendChatMessage("hello guild");
                Assert.True(game.RunUntil(() => guilds.Messages.Any(m => m.Message.Message == "hello guild")));

                guilds.LeaveGuild();
                Assert.True(game.RunUntil(() => guilds.GuildState == GuildState.None));
                guilds.CreateNewGuild("Early Birds", "Detectives", 0, 0, 0, GuildPurpose.Casual, GuildJoinType.Open, 0);
                Assert.True(game.RunUntil(() => guilds.GuildState == GuildState.Normal));

                Assert.DoesNotContain(guilds.Messages, m => m.Message.Message == "hello guild");
            }
        }
    }
}
