using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Brivatec.Sdk;
using GameServer;
using Pegasus.Guilds;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Discovery;
using Pegasus.Model.Guilds;
using Pegasus.Model.Missions;
using Pegasus.UX;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The start online (BuildConfiguration.OfflineMode off) against the server stand-in, started
    /// in-process on a free loopback port. Two players start one after the other on their own
    /// device folders: each logs in as a new player; the first creates a guild and an underfire
    /// mission, the second finds both and asks to join the guild; both end up on the leaderboard.
    /// </summary>
    [Collection("Engine")]
    public class OnlineTests
    {
        private static readonly TimeSpan StepTimeout = TimeSpan.FromSeconds(60);

        [Fact]
        public void TwoPlayersShareAGuildTheLeaderboardAndAnUnderfireMission()
        {
            WithServer((server, root) =>
            {
                int port = server.Port;
                // First player: logs in as a new player, creates a guild and an underfire mission.
                GameManager first = StartOnline(Path.Combine(root, "first"), port);
                Guid firstId = first.Pipeline.PublicId;
                Assert.NotEqual(Guid.Empty, firstId);
                Assert.NotNull(first.PegasusModel.Player);

                first.GuildController.CreateNewGuild("Night Watch", "Online test", 1, 1, 1,
                    GuildPurpose.Casual, GuildJoinType.RequestOnly, 0);
                Assert.True(Run(() => first.GuildController.GuildState == GuildState.Normal),
                    "the guild was not created, state " + first.GuildController.GuildState);
                Guid guildId = first.GuildController.GuildId;
                Assert.Equal(guildId, first.PegasusModel.Player.GuildId);
                Assert.Contains(server.Discoverables<GuildDiscovery>(DiscoverySink.Shared), g => g.GuildId == guildId);

                Assert.True(Run(() => first.LeaderboardController.Leaderboard != null), "no leaderboard for the first player");

                Guid missionId = CreateUnderfireMission(first, server);

                StopOnline();

                // Second player: a new player that finds the guild and the mission.
                GameManager second = StartOnline(Path.Combine(root, "second"), port);
                Guid secondId = second.Pipeline.PublicId;
                Assert.NotEqual(Guid.Empty, secondId);
                Assert.NotEqual(firstId, secondId);

                List<GuildDiscovery> found = null;
                second.StartCoroutine(second.GuildController.CoDiscoverGuildsByName((results, done) =>
                {
                    if (done)
                    {
                        found = results;
                    }
                }, "Night Watch"));
                Assert.True(Run(() => found != null), "the guild search did not finish");
                GuildDiscovery guild = found.FirstOrDefault(g => g.GuildId == guildId);
                Assert.NotNull(guild);

                second.GuildController.JoinGuild(guild);
                Assert.True(Run(() => second.PegasusModel.Player.GuildJoinRequests.ContainsKey(guildId)));
                Assert.True(Run(() => server.SharedModels<GuildModel>().Any(g => g.PendingRequests.ContainsKey(secondId))),
                    "the guild did not get the join request");

                UnderfireMissionDiscovery[] missions = null;
                second.Pipeline.Discover(DiscoverySink.Shared, "GetAll", new[] { "String_Ged_Bucket" },
                    (UnderfireMissionDiscovery[] results) => missions = results);
                Assert.True(Run(() => missions != null), "the underfire search did not finish");
                Assert.Contains(missions, m => m.ModelId == missionId && m.CreatorPlayerId == firstId);

                // The map's search loads the newest mission that calls for help.
                second.SocialMissionsController.SearchUnderfireMissions();
                Assert.True(Run(() => second.SocialMissionsController.HasUnderfireMission(missionId)),
                    "the second player's search did not load the mission");

                Assert.True(Run(() => second.LeaderboardController.Leaderboard != null), "no leaderboard for the second player");
                second.UpdateTeamPowerToLeaderboard();
                Assert.True(Run(() => second.LeaderboardController.Leaderboard.HasMember(secondId)));
                Assert.True(second.LeaderboardController.Leaderboard.HasMember(firstId));
                Assert.Contains(server.SharedModels<SharedLeaderboardModel>(), l => l.HasMember(firstId) && l.HasMember(secondId));

                StopOnline();
            });
        }

        /// <summary>
        /// Job 5: a second device that signs in with the account of the first is offered the first
        /// player's save, and restoring it reloads the game as the first player.
        /// </summary>
        [Fact]
        public void ASecondDeviceSignedInWithTheSameAccountRestoresTheFirstPlayersSave()
        {
            WithServer((server, root) =>
            {
                GameManager first = StartOnline(Path.Combine(root, "first"), server.Port);
                Guid firstId = first.Pipeline.PublicId;
                Rename(first, "Sherlock");
                Assert.True(Run(() => server.Discoverables<PlayerDataInfoDiscovery>(DiscoverySink.Player)
                    .Any(i => i.PlayerId == firstId && i.PlayerName == "Sherlock")), "the first player's name was not saved");
                StopOnline();

                string offered = null;
                GameManager second = StartOnline(Path.Combine(root, "second"), server.Port, saveFound =>
                {
                    offered = GameHarness.Field<SaveFoundPopup.Game>(saveFound, "_previousGame").PlayerName.text;
                    saveFound.OnClickPrevious();
                    saveFound.OnClickConfirm();
                });

                Assert.Contains("Sherlock", offered);
                Assert.Equal(firstId, second.Pipeline.PublicId);
                Assert.Equal("Sherlock", second.PegasusModel.Player.Name);
                StopOnline();
            });
        }

        /// <summary>
        /// Job 26: the leaderboard popup opened from the street HUD lists a row per player, the
        /// higher score first.
        /// </summary>
        [Fact]
        public void TheLeaderboardOpenedFromTheHudListsBothPlayersInRankOrder()
        {
            WithServer((server, root) =>
            {
                GameManager first = StartOnline(Path.Combine(root, "first"), server.Port);
                Guid firstId = first.Pipeline.PublicId;
                string firstName = first.PegasusModel.Player.Name;
                Assert.True(Run(() => first.LeaderboardController.Leaderboard != null && first.LeaderboardController.Leaderboard.HasMember(firstId)),
                    "the first player did not join the leaderboard");
                StopOnline();

                // The second player posts its team's power, as the game does when its roster grows.
                GameManager second = StartOnline(Path.Combine(root, "second"), server.Port);
                Guid secondId = second.Pipeline.PublicId;
                Rename(second, "Watson");
                Assert.True(Run(() => second.LeaderboardController.Leaderboard != null), "no leaderboard for the second player");
                second.UpdateTeamPowerToLeaderboard();
                SharedLeaderboardModel leaderboard = second.LeaderboardController.Leaderboard;
                Assert.True(Run(() => leaderboard.HasMember(secondId) && leaderboard.HasMember(firstId)));

                // A new player starts in the retirement scene: the HUD is opened as the street opens it.
                PopupManager popups = SingletonMonoBehaviour<PopupManager>.Instance;
                popups.Open<StreetHUD>(PopupManager.OpenFlags.Additive, hud => second.SetChatTicker(hud.ChatTickerPosition));
                popups.Get<StreetHUD>(hud => hud.LeaderboardClicked());
                LeaderboardPopup popup = UnityEngine.Object.FindObjectOfType<LeaderboardPopup>();
                Assert.True(popups.IsOpen(popup));
                string[] rows = GameHarness.Field<Transform>(popup, "_container").GetComponentsInChildren<LeaderboardRowItem>()
                    .Select(row => string.Join(" ", new[] { "_placement", "_name", "_score" }
                        .Select(field => GameHarness.Field<TMPro.TextMeshProUGUI>(row, field).text)))
                    .ToArray();
                long power = leaderboard.Entries.Single(e => e.PlayerGUID == secondId).Score;
                Assert.True(power > 0);
                Assert.Equal(new[] { "1. Watson " + power, "2. " + firstName + " 0" }, rows);
                StopOnline();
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

        /// <summary>Names the player as the name popups do: the model, then the saved player info.</summary>
        private static void Rename(GameManager game, string name)
        {
            game.Pipeline.ExecuteCommand(new SetNameCommand(game.PegasusModel.Player, name));
            game.PlayerInfoController.UpdatePlayerInfo(info => info.PlayerName = name, true);
        }

        /// <summary>
        /// The start as example/ runs it, with the online settings pointed at the stand-in. The
        /// secondary authenticator's prompts are answered as a player would: sign in, and keep the
        /// current game when the account already holds another, unless chooseSave answers the save
        /// found; after a restore the player reloads when the game says so.
        /// </summary>
        private static GameManager StartOnline(string persistentDataPath, int port, Action<SaveFoundPopup> chooseSave = null)
        {
            Engine.Reset();
            Application.persistentDataPath = persistentDataPath;
            BuildConfiguration.Active.OfflineMode = false;
            BuildConfiguration.Active.ServerEndpoint = "127.0.0.1";
            BuildConfiguration.Active.ServerPort = (uint)port;

            GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();

            bool signedIn = false;
            bool saveChosen = false;
            bool entered = Run(() =>
            {
                GooglePlayPopup prompt = UnityEngine.Object.FindObjectOfType<GooglePlayPopup>();
                if (!signedIn && prompt != null && SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(prompt))
                {
                    signedIn = true;
                    prompt.OnConfirmSignIn();
                }

                // The account stand-in signs every device in as the same account, so from the
                // second player on the server offers its save: the player keeps the current game.
                SaveFoundPopup saveFound = UnityEngine.Object.FindObjectOfType<SaveFoundPopup>();
                if (!saveChosen && saveFound != null && SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(saveFound))
                {
                    saveChosen = true;
                    if (chooseSave != null)
                    {
                        chooseSave(saveFound);
                    }
                    else
                    {
                        saveFound.OnClickCurrent();
                        saveFound.OnClickConfirm();
                    }
                }

                NotificationPopup restored = UnityEngine.Object.FindObjectOfType<NotificationPopup>();
                if (gameManager.GameWillRestart && restored != null && SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(restored))
                {
                    restored.OnButtonClicked();
                }

                return SceneManager.LastLoadedSceneName == "RetirementScene"
                    || SingletonMonoBehaviour<PopupManager>.Instance.IsOpen<StreetHUD>();
            });

            Assert.True(entered, "the online start did not enter its first scene, loading state: " + gameManager.GetLoadingState());
            Assert.False(BuildConfiguration.Active.OfflineMode);
            return gameManager;
        }

        private static void StopOnline()
        {
            Engine.Quit();
            Engine.Frame();
        }

        /// <summary>
        /// Runs the timed mission job until its collection escalates into an underfire mission,
        /// creates the mission, starts it and calls for help, as the timed mission list and the
        /// underfire mission popup do.
        /// Returns the mission's id.
        /// </summary>
        private static Guid CreateUnderfireMission(GameManager game, Server server)
        {
            PegasusModel model = game.PegasusModel;
            TimedMissionModel timedMissions = null;
            CharacterInventoryModel inventory = null;
            game.SubscribeToModelLoading(model.TimedMissionsDynamic, m => timedMissions = m);
            game.SubscribeToModelLoading(model.CharacterInventoryDynamic, m => inventory = m);
            Assert.True(Run(() => timedMissions != null && inventory != null), "the timed missions did not load");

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
            Assert.True(Run(() => (created = server.Discoverables<UnderfireMissionDiscovery>(DiscoverySink.Shared)
                .FirstOrDefault(d => d.CreatorPlayerId == playerId)) != null), "the server has no underfire mission");
            Assert.True(Run(() => game.SocialMissionsController.HasUnderfireMission(created.ModelId)), "the creator did not load the mission");

            game.Pipeline.ExecuteCommand(new StartUnderfireMissionCommand { ModelId = created.ModelId });
            game.Pipeline.ExecuteCommand(new CallForHelpUnderfireMissionCommand(model.Player, created.ModelId));
            Assert.True(Run(() => server.Discoverables<UnderfireMissionDiscovery>(DiscoverySink.Shared)
                .Any(d => d.ModelId == created.ModelId && d.StartTime > 0 && d.SupportCalled)), "the mission was not started with a call for help");
            return created.ModelId;
        }

        /// <summary>
        /// Runs frames, giving the server's replies time to arrive, until done holds or the step
        /// times out.
        /// </summary>
        private static bool Run(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed > StepTimeout)
                {
                    return false;
                }

                Engine.Frame();
                Thread.Sleep(1);
            }

            return true;
        }
    }
}
