using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Brivatec.Sdk;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pegasus.Guilds;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Discovery;
using Pegasus.Model.Guilds;
using Pegasus.Model.Missions;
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
            string root = Path.Combine(Path.GetTempPath(), "pegasus-online-" + Guid.NewGuid().ToString("N"));
            int port = Server.FindFreePort();

            using (var server = new Server(port, CreateContent(Path.Combine(root, "content"))))
            {
                server.Start();
                try
                {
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

        /// <summary>
        /// The start as example/ runs it, with the online settings pointed at the stand-in. The
        /// secondary authenticator's prompts are answered as a player would: sign in, and keep the
        /// current game when the account already holds another.
        /// </summary>
        private static GameManager StartOnline(string persistentDataPath, int port)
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
                    saveFound.OnClickCurrent();
                    saveFound.OnClickConfirm();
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
        /// The game's content with the underfire escalation switched on for a new player: every
        /// collected timed mission escalates, escalations unlock at level 1 and rushing costs cash.
        /// </summary>
        private static string CreateContent(string folder)
        {
            string source = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(folder, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            PatchSheet(folder, "ConfigList", rows =>
            {
                rows[0]["EscalationChance"] = 100;
                rows[0]["TimedMissionRushCostType"] = "Cash";
            });
            PatchSheet(folder, "PlayerXPList", rows =>
            {
                rows.First(r => (int)r["Level"] == 1)["FeatureUnlocked"] = "EscalationsUnderFire";
            });
            return folder;
        }

        private static void PatchSheet(string folder, string sheet, Action<JArray> patch)
        {
            string file = Path.Combine(folder, "BinaryGed", sheet);
            JObject package = JObject.Parse(File.ReadAllText(file));
            patch((JArray)package["$value"]);
            File.WriteAllText(file, package.ToString(Formatting.None));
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
