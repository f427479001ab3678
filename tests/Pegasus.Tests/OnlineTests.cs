using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivatec.Sdk;
using GameServer;
using Pegasus.Guilds;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Discovery;
using Pegasus.Model.Guilds;
using Pegasus.Model.Missions;
using Pegasus.Model.Shop;
using Pegasus.UX;
using Pegasus.UX.CharacterRoster;
using Pegasus.UX.Popup;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The start online (BuildConfiguration.OfflineMode off) against the server stand-in,
    /// started in-process on a free loopback port with the shipped content. Players start one after
    /// the other on their own device folders, each signing in to the stand-in's one Google Play
    /// account: the jobs that run only online (guilds found by others (23), underfire missions (18),
    /// the account's save restore (5), the leaderboard (26), guild invitations in the inbox (25)),
    /// and the server's model_event (30).
    /// </summary>
    [Collection("Engine")]
    public class OnlineTests
    {
        /// <summary>
        /// Two new players: the first creates a guild and an underfire mission, the second finds
        /// both, asks to join the guild and sends a team to help on the mission.
        /// </summary>
        [Fact]
        public void TwoPlayersShareAGuildAndAnUnderfireMission()
        {
            WithServer((server, root) =>
            {
                // First player: logs in as a new player, creates a guild and an underfire mission.
                GameHarness first = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                Guid firstId = first.GameManager.Pipeline.PublicId;
                Assert.NotEqual(Guid.Empty, firstId);
                Assert.NotNull(first.Model.Player);
                Assert.False(BuildConfiguration.Active.OfflineMode);

                first.GameManager.GuildController.CreateNewGuild("Night Watch", "Online test", 1, 1, 1,
                    GuildPurpose.Casual, GuildJoinType.RequestOnly, 0);
                Assert.True(first.RunUntil(() => first.GameManager.GuildController.GuildState == GuildState.Normal),
                    "the guild was not created, state " + first.GameManager.GuildController.GuildState);
                Guid guildId = first.GameManager.GuildController.GuildId;
                Assert.Equal(guildId, first.Model.Player.GuildId);

                Guid missionId = CreateUnderfireMission(first, server);
                first.Quit();

                // Second player: a new player that finds the guild and the mission.
                GameHarness second = new GameHarness(Path.Combine(root, "second"), server.Port).Start();
                GameManager game = second.GameManager;
                Guid secondId = game.Pipeline.PublicId;

                List<GuildDiscovery> found = null;
                game.StartCoroutine(game.GuildController.CoDiscoverGuildsByName((results, done) =>
                {
                    if (done)
                    {
                        found = results;
                    }
                }, "Night Watch"));
                Assert.True(second.RunUntil(() => found != null), "the guild search did not finish");
                GuildDiscovery guild = found.FirstOrDefault(g => g.GuildId == guildId);
                Assert.NotNull(guild);

                game.GuildController.JoinGuild(guild);
                Assert.True(second.RunUntil(() => second.Model.Player.GuildJoinRequests.ContainsKey(guildId)));
                Assert.True(second.RunUntil(() => server.SharedModels<GuildModel>().Any(g => g.PendingRequests.ContainsKey(secondId))),
                    "the guild did not get the join request");

                // The map's search loads the newest mission that calls for help.
                game.SocialMissionsController.SearchUnderfireMissions();
                Assert.True(second.RunUntil(() => game.SocialMissionsController.HasUnderfireMission(missionId)),
                    "the second player's search did not load the mission");

                // Its popup, opened as the map's marker opens it over the street (hosted as a location
                // scene holds it): the first support mission's team selection takes a character of
                // the alignment it needs, and the team joins.
                second.HostLocationScene();
                UnderfireMissionSharedModel mission = game.SocialMissionsController.GetUnderfireMission(missionId);
                second.Popups.Open<UnderfireMissionPopup>(PopupManager.OpenFlags.Additive, popup => popup.Init(mission, null));
                UnderfireMissionPopup underfire = second.WaitFor<UnderfireMissionPopup>();
                underfire.SupportMissionClicked(1);
                underfire.SendTeamToSupportMissionClicked();
                TeamSelectionPopup3D team = second.WaitFor<TeamSelectionPopup3D>();
                CharacterRosterItem helper = null;
                Assert.True(second.RunUntil(() => (helper = team.GetComponentsInChildren<CharacterRosterItem>(true).FirstOrDefault(item => item.Character != null
                    && item.Character.GetAlignment(game.Pipeline.ContentManager) == mission.SupportMissions[0].AlignmentRequirement)) != null, 200));
                helper.OnClicked();
                Assert.True(helper.IsSelected);
                team.StartMission();
                Assert.True(second.RunUntil(() => mission.Participants.Any(p => p.PlayerId == secondId && p.SupportMission == 1) && !second.Popups.IsOpen<TeamSelectionPopup3D>()),
                    "the second player's team did not join");
                second.Quit();
            });
        }

        /// <summary>
        /// A second device that signs in with the account of the first is offered the first
        /// player's save, and restoring it reloads the game as the first player.
        /// </summary>
        [Fact]
        public void ASecondDeviceSignedInWithTheSameAccountRestoresTheFirstPlayersSave()
        {
            WithServer((server, root) =>
            {
                GameHarness first = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                Guid firstId = first.GameManager.Pipeline.PublicId;
                Rename(first, "Sherlock");
                Assert.True(first.RunUntil(() => server.Discoverables<PlayerDataInfoDiscovery>(DiscoverySink.Player)
                    .Any(i => i.PlayerId == firstId && i.PlayerName == "Sherlock")), "the first player's name was not saved");
                // The server sent the command's model_event, its Treemap holding the renamed player's records.
                Assert.Contains(server.AnalyticsEvents("model_event"), e => e.Properties["command_type"] == "SetNameCommand"
                    && e.Treemap.GetValueOrDefault("PlayerModel", new List<Dictionary<string, string>>()).Any(r => r.GetValueOrDefault("Player_Name") == "Sherlock"));
                first.Quit();

                string offered = null;
                GameHarness second = new GameHarness(Path.Combine(root, "second"), server.Port, saveFound =>
                {
                    offered = GameHarness.Field<SaveFoundPopup.Game>(saveFound, "_previousGame").PlayerName.text;
                    Assert.Matches(@"^Last played: (\d+m )?\d+s$", GameHarness.Field<SaveFoundPopup.Game>(saveFound, "_previousGame").LastPlayed.text);
                    saveFound.OnClickPrevious();
                    saveFound.OnClickConfirm();
                }).Start();

                Assert.Equal("Sherlock", offered);
                Assert.Equal(firstId, second.GameManager.Pipeline.PublicId);
                Assert.Equal("Sherlock", second.Model.Player.Name);
                second.Quit();
            });
        }

        /// <summary>
        /// The model_events of a gacha pull bought and claimed online record what the
        /// cashier and the inventories gained in place.
        /// </summary>
        [Fact]
        public void AGachaPullBoughtAndClaimedOnlineIsRecordedInTheModelEvents()
        {
            WithServer((server, root) =>
            {
                GameHarness player = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                PegasusModel state = player.Model;
                ShopModel shop = null;
                player.GameManager.SubscribeToModelLoading(state.ShopModelDynamic, m => shop = m);
                Assert.True(player.RunUntil(() => shop != null));
                player.GameManager.Pipeline.ExecuteCommand(new RefreshShopCommand(shop));
                player.GameManager.Pipeline.ExecuteCommand(new BuyShopItemCommand(state, shop, state.Cashier, "Gacha_Recruit"));
                long pull = shop.GetItemById("Gacha_Recruit").RewardEntryIds.Single();
                player.GameManager.ConsumeReward(pull);
                Assert.True(player.RunUntil(() => server.AnalyticsEvents("model_event").Any(e => e.Properties["command_type"] == "ConsumeRewardCommand")));

                Func<string, string, string, string> recorded = (command, model, field) => server.AnalyticsEvents("model_event")
                    .Where(e => e.Properties["command_type"] == command)
                    .SelectMany(e => e.Treemap.GetValueOrDefault(model, new List<Dictionary<string, string>>()))
                    .Select(r => r.GetValueOrDefault(field)).FirstOrDefault(v => v != null);
                Assert.EndsWith(";" + pull + ";", recorded("BuyShopItemCommand", "CashierModel", "Cashier_RewardEntry_Ids"));
                Assert.EndsWith(";" + state.CharacterInventoryDynamic.Ref.Inventory.Last().RefId + ";", recorded("ConsumeRewardCommand", "CharacterInventoryModel", "CharacterInventory_Character_RefIds"));
                Assert.Equal(string.Concat(state.XpItemInventoryDynamic.Ref.Inventory.Select(i => i.RefId + ";")), recorded("ConsumeRewardCommand", "XpItemInventoryModel", "XpItemInventory_XpItem_RefIds"));
                Assert.Equal(state.MemoryInventoryDynamic.Ref.Inventory.Single().RefId + ";", recorded("ConsumeRewardCommand", "MemoryInventoryModel", "MemoryInventory_Memory_RefIds"));
                Assert.Equal(state.EvolutionMaterialsDynamic.Ref.Materials.Single().RefId + ";", recorded("ConsumeRewardCommand", "EvolutionMaterialContainerModel", "EvolutionMaterialContainer_EvolutionMaterial_RefIds"));
                player.Quit();
            });
        }

        /// <summary>
        /// The other choice: a device that keeps its current game takes the account over, so
        /// the next device signing in is offered that game, not the first.
        /// </summary>
        [Fact]
        public void KeepingTheCurrentGameMovesTheAccountToIt()
        {
            WithServer((server, root) =>
            {
                GameHarness first = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                Guid firstId = first.GameManager.Pipeline.PublicId;
                Rename(first, "Sherlock");
                first.Quit();

                GameHarness second = new GameHarness(Path.Combine(root, "second"), server.Port).Start();
                Guid secondId = second.GameManager.Pipeline.PublicId;
                Assert.NotEqual(firstId, secondId);
                Assert.True(second.GameManager.SecondaryAuthenticatorController.IsGameSaved);
                Rename(second, "Watson");
                Assert.True(second.RunUntil(() => server.Discoverables<PlayerDataInfoDiscovery>(DiscoverySink.Player)
                    .Any(i => i.PlayerId == secondId && i.PlayerName == "Watson")), "the second player's name was not saved");
                second.Quit();

                string offered = null;
                GameHarness third = new GameHarness(Path.Combine(root, "third"), server.Port, saveFound =>
                {
                    offered = GameHarness.Field<SaveFoundPopup.Game>(saveFound, "_previousGame").PlayerName.text;
                    saveFound.OnClickCurrent();
                    saveFound.OnClickConfirm();
                }).Start();
                Assert.Equal("Watson", offered);
                Assert.NotEqual(secondId, third.GameManager.Pipeline.PublicId);
                third.Quit();
            });
        }

        /// <summary>
        /// The leaderboard popup opened from the street HUD lists a row per player, the
        /// higher score first.
        /// </summary>
        [Fact]
        public void TheLeaderboardOpenedFromTheHudListsBothPlayersInRankOrder()
        {
            WithServer((server, root) =>
            {
                GameHarness first = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                Guid firstId = first.GameManager.Pipeline.PublicId;
                string firstName = first.Model.Player.Name;
                Assert.True(first.RunUntil(() => first.GameManager.LeaderboardController.Leaderboard != null && first.GameManager.LeaderboardController.Leaderboard.HasMember(firstId)),
                    "the first player did not join the leaderboard");
                first.Quit();

                // The second player posts its team's power, as the game does when its roster grows.
                GameHarness second = new GameHarness(Path.Combine(root, "second"), server.Port).Start();
                GameManager game = second.GameManager;
                Guid secondId = game.Pipeline.PublicId;
                Rename(second, "Watson");
                Assert.True(second.RunUntil(() => game.LeaderboardController.Leaderboard != null), "no leaderboard for the second player");
                game.UpdateTeamPowerToLeaderboard();
                SharedLeaderboardModel leaderboard = game.LeaderboardController.Leaderboard;
                Assert.True(second.RunUntil(() => leaderboard.HasMember(secondId) && leaderboard.HasMember(firstId)));
                Assert.Contains(server.SharedModels<SharedLeaderboardModel>(), l => l.HasMember(firstId) && l.HasMember(secondId));

                // A new player starts in the retirement scene: the street is hosted as a location
                // scene holds it, and the HUD opened over it as the transition opens it.
                second.HostLocationScene();
                Assert.True(second.RunUntil(() => Location.LocationController.Instance != null));
                second.Popups.Open<StreetHUD>(PopupManager.OpenFlags.Additive, hud => game.SetChatTicker(hud.ChatTickerPosition));
                second.Popups.Get<StreetHUD>(hud => hud.LeaderboardClicked());
                LeaderboardPopup popup = second.WaitFor<LeaderboardPopup>();
                string[] rows = GameHarness.Field<Transform>(popup, "_container").GetComponentsInChildren<LeaderboardRowItem>()
                    .Select(row => string.Join(" ", new[] { "_placement", "_name", "_score" }
                        .Select(field => GameHarness.Field<TMPro.TextMeshProUGUI>(row, field).text)))
                    .ToArray();
                long power = leaderboard.Entries.Single(e => e.PlayerGUID == secondId).Score;
                Assert.True(power > 0);
                Assert.Equal(new[] { "1. Watson " + power, "2. " + firstName + " 0" }, rows);
                second.Quit();
            });
        }

        /// <summary>
        /// Two guild leaders invite a third player, whose inbox lists both; he accepts the
        /// invite-only guild's (its trusted success command runs) and joins it, and the other
        /// invitation alone stays in his inbox until he joins that open guild outright.
        /// </summary>
        [Fact]
        public void AnAcceptedGuildInvitationLeavesTheInbox()
        {
            WithServer((server, root) =>
            {
                GameHarness invited = new GameHarness(Path.Combine(root, "invited"), server.Port).Start();
                Guid invitedId = invited.GameManager.Pipeline.PublicId;
                Assert.True(invited.RunUntil(() => invited.Model.Player.InboxId != Guid.Empty));
                Guid inboxId = invited.Model.Player.InboxId;
                invited.Quit();

                List<Guid> guildIds = new List<Guid>();
                foreach (string name in new[] { "first", "second" })
                {
                    GameHarness leader = new GameHarness(Path.Combine(root, name), server.Port).Start();
                    GuildController guilds = leader.GameManager.GuildController;
                    guilds.CreateNewGuild(name, "Online test", 1, 1, 1, GuildPurpose.Casual, name == "first" ? GuildJoinType.InviteOnly : GuildJoinType.Open, 0);
                    Assert.True(leader.RunUntil(() => guilds.GuildState == GuildState.Normal));
                    guilds.InviteToGuild(invitedId, inboxId);
                    Assert.True(leader.RunUntil(() => server.SharedModels<InboxModel>().Any(i => i.GuildInvitations.ContainsKey(guilds.GuildId))));
                    guildIds.Add(guilds.GuildId);
                    leader.Quit();
                }

                invited = new GameHarness(invited.Folder, server.Port).Start();
                GameManager game = invited.GameManager;
                Assert.True(invited.RunUntil(() => game.InboxController.GetInvitationsAmount() == 2), "the inbox does not list both invitations");
                bool trusted = false;
                game.Pipeline.OnCommandExecuted += command => trusted |= command is AddPlayerToInviteOnlyGuildSuccessfullCommand;
                game.GuildController.AcceptGuildInvite(guildIds[0], game.InboxController.Inbox.GuildInvitations[guildIds[0]]);
                Assert.True(invited.RunUntil(() => game.GuildController.GuildState == GuildState.Normal && invited.Model.Player.GuildId == guildIds[0]));
                Assert.True(invited.RunUntil(() => trusted && game.InboxController.Inbox.GuildInvitations.Keys.SequenceEqual(new[] { guildIds[1] })),
                    "the trusted success command did not run, or the accepted invitation stayed in the inbox");
                // The joined guild's pending invitation is withdrawn; the other guild's stays.
                Assert.Equal(new[] { false, true }, new[] { "first", "second" }.Select(name => server.SharedModels<GuildModel>().Single(g => g.Name == name).PendingInvites.ContainsKey(invitedId)));

                game.GuildController.LeaveGuild();
                Assert.True(invited.RunUntil(() => game.GuildController.GuildState == GuildState.None));
                game.GuildController.JoinOpenGuild(guildIds[1]);
                Assert.True(invited.RunUntil(() => invited.Model.Player.GuildId == guildIds[1] && game.InboxController.GetInvitationsAmount() == 0),
                    "joining the open guild left its invitation in the inbox");
                invited.Quit();
            });
        }

        /// <summary>
        /// A player who leaves the guild suggestions for the invitations tab before they
        /// arrive does not get another player's guild listed there.
        /// </summary>
        [Fact]
        public void SuggestionsArrivingAfterSwitchingToInvitationsAreNotListedThere()
        {
            WithServer((server, root) =>
            {
                GameHarness first = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                GuildController guilds = first.GameManager.GuildController;
                guilds.CreateNewGuild("Night Watch", "Online test", 1, 1, 1, GuildPurpose.Casual, GuildJoinType.Open, 0);
                Assert.True(first.RunUntil(() => guilds.GuildState == GuildState.Normal));
                first.Quit();

                GameHarness second = new GameHarness(Path.Combine(root, "second"), server.Port).Start();
                Assert.True(second.RunUntil(() => second.GameManager.InboxController.Inbox != null));
                GameHarness.InactiveHud().ButtonGuildsClick();
                GuildBrowsingPopup browsing = second.WaitFor<GuildBrowsingPopup>();
                browsing.OnInvitationsClick();
                second.RunUntil(() => false, 100);
                Assert.Empty(GameHarness.Field<List<GuildListItem>>(browsing, "_guildItems"));
                second.Quit();
            });
        }

        /// <summary>
        /// Two searches in a row both load the newest mission calling for help; its second
        /// delivery leaves the session up.
        /// </summary>
        [Fact]
        public void TwoSearchesLoadingTheSameUnderfireMissionKeepTheSession()
        {
            WithServer((server, root) =>
            {
                GameHarness first = new GameHarness(Path.Combine(root, "first"), server.Port).Start();
                Guid missionId = CreateUnderfireMission(first, server);
                first.Quit();

                GameHarness second = new GameHarness(Path.Combine(root, "second"), server.Port).Start();
                GameManager game = second.GameManager;
                game.SocialMissionsController.SearchUnderfireMissions();
                game.SocialMissionsController.SearchUnderfireMissions();
                Assert.True(second.RunUntil(() => game.SocialMissionsController.HasUnderfireMission(missionId)));
                second.RunUntil(() => false, 30);
                Assert.True(game.PipelineActive);
                Assert.False(second.Popups.IsOpen<NotificationPopup>());
                second.Quit();
            });
        }

        /// <summary>
        /// Runs a test against a server stand-in on a free loopback port serving the shipped
        /// content; each player's device folder goes under the given root.
        /// </summary>
        private static void WithServer(Action<Server, string> test)
        {
            string root = Path.Combine(Path.GetTempPath(), "pegasus-online-" + Guid.NewGuid().ToString("N"));
            using (var server = new Server(Server.FindFreePort(), Path.Combine(AppContext.BaseDirectory, "StreamingAssets")))
            {
                server.Start();
                try
                {
                    test(server, root);
                }
                finally
                {
                    Engine.Reset();
                    if (Directory.Exists(root))
                    {
                        Directory.Delete(root, true);
                    }
                }
            }
        }

        /// <summary>Names the player in the enter-name popup.</summary>
        private static void Rename(GameHarness player, string name)
        {
            player.Popups.Open<EnterNamePopup>(PopupManager.OpenFlags.Additive);
            EnterNamePopup enterName = player.WaitFor<EnterNamePopup>();
            GameHarness.Field<Text>(enterName, "_inputText").text = name;
            enterName.OkClicked();
        }

        /// <summary>
        /// Runs the timed mission job until its collection escalates into an underfire mission,
        /// creates the mission, starts it and calls for help, as the timed mission list and the
        /// underfire mission popup do.
        /// Returns the mission's id.
        /// </summary>
        private static Guid CreateUnderfireMission(GameHarness player, Server server)
        {
            GameManager game = player.GameManager;
            PegasusModel model = game.PegasusModel;
            TimedMissionModel timedMissions = null;
            CharacterInventoryModel inventory = null;
            game.SubscribeToModelLoading(model.TimedMissionsDynamic, m => timedMissions = m);
            game.SubscribeToModelLoading(model.CharacterInventoryDynamic, m => inventory = m);
            Assert.True(player.RunUntil(() => timedMissions != null && inventory != null), "the timed missions did not load");

            if (!timedMissions.CurrentMissions.Any(m => !m.IsStarted))
            {
                game.Pipeline.ExecuteCommand(new CheckTimedMissionsCommand(timedMissions, inventory, model.Player.Level, model.Cashier));
            }
            TimedMissionProgress mission = timedMissions.CurrentMissions.First(m => !m.IsStarted);
            List<long> team = inventory.Inventory
                .Where(c => !c.IsReserved && c.Progression.Rarity >= mission.MissionData.RarityMin && c.Progression.Rarity <= mission.MissionData.RarityMax)
                .Take(mission.MissionData.CharacterAmount)
                .Select(c => c.RefId)
                .ToList();

            game.Pipeline.ExecuteCommand(new BeginTimedMissionCommand(model.Player, mission.RefId, team, timedMissions, inventory, model.Cashier));
            game.Pipeline.ExecuteCommand(new SpeedUpTimedMissionCommand(mission.RefId, timedMissions, model.Cashier));
            game.Pipeline.ExecuteCommand(new CollectTimedMissionCommand(mission.RefId, timedMissions, inventory, model.Cashier, model.Player));
            Assert.Equal(TimedMissionProgress.EscalationTypes.Underfire, mission.EscalationType);
            game.Pipeline.ExecuteCommand(new CreateUnderfireMissionCommand(model.Player, mission, model.Cashier, inventory));
            Assert.True(mission.EscalationResolved);

            Guid playerId = game.Pipeline.PublicId;
            UnderfireMissionDiscovery created = null;
            Assert.True(player.RunUntil(() => (created = server.Discoverables<UnderfireMissionDiscovery>(DiscoverySink.Shared)
                .FirstOrDefault(d => d.CreatorPlayerId == playerId)) != null), "the server has no underfire mission");
            Assert.True(player.RunUntil(() => game.SocialMissionsController.HasUnderfireMission(created.ModelId)), "the creator did not load the mission");

            game.Pipeline.ExecuteCommand(new StartUnderfireMissionCommand { ModelId = created.ModelId });
            game.Pipeline.ExecuteCommand(new CallForHelpUnderfireMissionCommand(model.Player, created.ModelId));
            Assert.True(player.RunUntil(() => server.Discoverables<UnderfireMissionDiscovery>(DiscoverySink.Shared)
                .Any(d => d.ModelId == created.ModelId && d.StartTime > 0 && d.SupportCalled)), "the mission was not started with a call for help");
            return created.ModelId;
        }
    }
}
