using System;
using System.Linq;
using Pegasus.Guilds;
using Pegasus.Model.Guilds;
using Pegasus.UX.Popup;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Inbox: the start loads the player's inbox and records its id on the player; the chat
    /// popup's inbox tab shows it, offline.
    /// </summary>
    [Collection("Engine")]
    public class InboxTests
    {
        [Fact]
        public void TheStartLoadsTheInboxAndTheChatPopupShowsIt()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                InboxController inbox = game.GameManager.InboxController;
                Assert.True(game.RunUntil(() => inbox.Inbox != null && game.Model.Player.InboxId != Guid.Empty));
                Assert.Equal(0, inbox.GetInvitationsAmount());

                GameHarness.InactiveHud().ButtonChatClick();

                ChatPopup chat = game.WaitFor<ChatPopup>();
                chat.OnInboxClick();
                InboxPopup inboxTab = chat.GetComponentInChildren<InboxPopup>(true);
                Assert.True(inboxTab.gameObject.activeInHierarchy);
                Assert.Empty(inboxTab.GetComponentsInChildren<InboxListItem>(true));

                inboxTab.OnClickClose();
                Assert.False(game.Popups.IsOpen<ChatPopup>());
            }
        }

        [Fact]
        public void AKickLeftOutOfAConsumeStaysInTheInboxUntilItsBanIsRecorded()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                InboxController inbox = game.GameManager.InboxController;
                Assert.True(game.RunUntil(() => inbox.Inbox != null));
                Guid first = Guid.NewGuid();
                Guid second = Guid.NewGuid();
                inbox.Inbox.GuildKicks.Add(new InboxModel.GuildKick { GuildId = first, Permanent = true });
                inbox.Inbox.GuildKicks.Add(new InboxModel.GuildKick { GuildId = second, Permanent = true });

                game.GameManager.Pipeline.ExecuteCommand(new ConsumeGuildKicksCommand(game.Model.Player, inbox.Inbox.GuildKicks.Take(1).ToList()));

                // The inbox consumes what is left after the first kick's shared command.
                Assert.True(game.RunUntil(() => inbox.Inbox.GuildKicks.Count == 0, 200));
                Assert.Contains(first, game.Model.Player.BannedFromGuilds);
                Assert.Contains(second, game.Model.Player.BannedFromGuilds);
            }
        }
    }
}
