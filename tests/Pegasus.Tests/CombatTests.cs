using System.Collections.Generic;
using System.Linq;
using Pegasus.Combat;
using Pegasus.Core;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.Discovery;
using Pegasus.UX;
using Pegasus.UX.CharacterRoster;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Audio.Experimental;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// Team selection and combat start, combat, combat end and rewards:
    /// from a solo clue giver in the street through TeamSelectionPopup3D, the combat scene hosted as
    /// Combat_Logic would be, CombatVisualization playing the model's turns, to MissionEndPopup and
    /// the victory or defeat music the end starts; and back in the street, the solo clue
    /// giver's walk-out and its successor.
    /// </summary>
    [Collection("Engine")]
    public class CombatTests
    {
        [Fact]
        public void TeamSelectionStartsTheSoloClueCombat()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                long[] team = StartSoloCombat(game);

                // The team fights beside the giver's leader, loaned to it, and is saved as team 0.
                Assert.Equal(PegasusModel.CombatMissionType.SoloClueMission, game.Model.CurrentBattleType);
                Assert.Equal(team.Length + 1, game.Model.Combat.CurrentEncounter.PlayerCharacters.Count);
                Assert.Equal(team, game.Model.Combat.CurrentEncounter.PlayerCharacters.Take(team.Length).Select(c => c.RefId).OrderBy(id => id));
                Assert.Equal(team, game.Model.Blackboard.LongValues.Where(v => v.Key.StartsWith("Team_0.")).Select(v => v.Value).Where(id => id >= 0).OrderBy(id => id));
            }
        }

        [Fact]
        public void CombatPlaysTheTappedSkillAndTheForfeitEndsItInDefeat()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                long gas = game.Model.Cashier.GetCurrencyAmount(CurrencyType.Gas, game.GameManager.Pipeline.Time);
                StartSoloCombat(game);
                CombatVisualization combat = null;
                Assert.True(game.RunUntil(() => (combat = CombatVisualization.Instance) != null && combat.CurrentAttacker != null, 2000));
                CombatModel model = game.Model.Combat;
                // Once the units stand ready, CombatReadyCommand has paid the mission's energy.
                Assert.True(game.Model.Cashier.GetCurrencyAmount(CurrencyType.Gas, game.GameManager.Pipeline.Time) < gas);
                int played = model.TurnActions.Count;

                // Two taps on a selectable enemy's overlay pick it and confirm it: the skill is used on it.
                CombatUnitUIOverlay target = Object.FindObjectsOfType<CombatUnitUIOverlay>().First(ui => ui.IsNPC && ui.IsSelectionActive);
                LongPressButton select = GameHarness.Field<LongPressButton>(target, "_selectButton");
                select.onClick.Invoke();
                Assert.True(game.RunUntil(() => target.IsSelected, 10));
                select.onClick.Invoke();
                CombatModel.TurnAction used = null;
                Assert.True(game.RunUntil(() => (used = model.TurnActions.Skip(played).FirstOrDefault(a => a.Type == CombatModel.ActionType.UnitSkill)) != null, 500));
                Assert.True(used.PlayerControlled);
                Assert.Equal(1, model.Units[used.TargetIndex].Team);
                Assert.True(model.Units[used.TargetIndex].Stats[StatName.Health].FinalValue < model.Units[used.TargetIndex].Stats[StatName.MaxHealth].FinalValue);

                // Pause, forfeit, confirm: the combat ends in defeat and the mission end popup opens;
                // the defeat track, out through the group the music setting mutes, replaces the one playing.
                MusicManager.Instance.StartTrack("Combat/Music/MUS_Victory");
                game.Popups.Get<CombatHUD>(hud => hud.OnPauseClicked());
                game.Popups.Get<CombatSettingsPopup>(settings => settings.ButtonForfeitClicked());
                game.Popups.Get<ConfirmationPopup>(confirmation => confirmation.OnButtonPositiveClick());
                Assert.Equal(CombatModel.ActionType.Defeat, model.TurnActions.Last().Type);
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<MissionEndPopup>(), 2000));
                Assert.False(game.Popups.IsOpen<CombatHUD>());
                MusicTrack defeat = MusicManager.Instance.PlayingTracks.Single();
                Assert.Equal("Combat/Music/MUS_Defeat", defeat.DefinitionId);
                Assert.Same(AudioConfigurationData.Instance.DefaultMusicAudioMixerGroup, defeat.AudioMixerGroup);
                // Its part starts on the track's first bar (2 s at the track's 120 beats a minute).
                Assert.True(game.RunUntil(() => defeat.CurrentParts.Count > 0, 3000));
            }
        }

        [Fact]
        public void EachUnitsOverlayShowsItsLevelAndHealth()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                StartSoloCombat(game);
                // As the units walk in, their overlays' health bars are filled; once they stand
                // ready, each overlay shows its unit's level.
                CombatUnitUIOverlay[] shown = null;
                Assert.True(game.RunUntil(() => (shown = Object.FindObjectsOfType<CombatUnitUIOverlay>()).Length > 0, 2000));
                Assert.All(shown, ui => Assert.False(float.IsNaN(GameHarness.Field<Image>(GameHarness.Field<CombatUnitHealthBar>(ui, "_healthBar"), "_valueBar").fillAmount)));
                Assert.True(game.RunUntil(() => CombatVisualization.Instance.CurrentAttacker != null, 2000));
                List<CombatUnitUIOverlay> overlays = GameHarness.Field<List<CombatVisualization.Unit>>(CombatVisualization.Instance, "_units").Select(u => u.Actor?.UI).ToList();
                Assert.All(overlays.Where(ui => ui != null), ui => Assert.Equal(game.Model.Combat.Units[overlays.IndexOf(ui)].Level.ToString(), ui.CharacterLevel));
            }
        }

        [Fact]
        public void AutoplayWinsAndTheMissionEndPopupGrantsTheReward()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                StartSoloCombat(game);
                long played = game.Model.LocationModelDynamic.Ref.Characters.Values.Single().MissionRefId;
                CombatModel model = game.Model.Combat;
                long cash = game.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash, game.GameManager.Pipeline.Time);
                int playerXp = game.Model.Player.CurrentLevelXP;
                int playerLevel = game.Model.Player.Level;

                // At the first turn of the player, autoplay takes over and plays to the end.
                Assert.True(game.RunUntil(() => CombatVisualization.Instance.CurrentAttacker != null, 2000));
                game.Popups.Get<CombatHUD>(hud => hud.OnAutoplayClicked());
                MissionEndPopup end = game.WaitFor<MissionEndPopup>(5000);
                Assert.Equal(CombatModel.ActionType.Victory, model.TurnActions.Last().Type);
                Assert.Equal("Combat/Music/MUS_Victory", MusicManager.Instance.PlayingTracks.Single().DefinitionId);
                RewardEntry reward = GameHarness.Field<RewardEntry>(end, "_reward");
                Assert.False(reward.IsConsumed);

                // Once the victory screen shows, Continue: the combat ends, the reward is consumed,
                // and the game goes back to the street.
                Assert.True(game.RunUntil(() => GameHarness.Field<GameObject>(end, "_victoryRoot").activeSelf, 100));
                // The XP bars run to each member's end amount; the loaned leader's, at max level, stays full.
                List<ValueBar> bars = GameHarness.Field<List<ValueBar>>(end, "_xpBars");
                List<float> ends = GameHarness.Field<List<float>>(end, "_characterXpEndAmount");
                int members = model.CurrentEncounter.PlayerCharacters.Count;
                Assert.True(game.RunUntil(() => ends.Count == members && Enumerable.Range(0, members).All(i => Mathf.Abs(bars[i].Value - ends[i]) < 0.001f), 1000));
                Assert.Equal(1f, bars[members - 1].Value);
                GameHarness.Field<Button>(end, "_victoryButton").onClick.Invoke();
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<StreetHUD>(), 2000));
                Assert.Null(game.Model.Combat);
                Assert.True(reward.IsConsumed);
                Assert.Equal(cash + reward.RewardItems.Where(i => i.RewardType == ItemType.Currency && i.RewardId == "Cash").Sum(i => i.RewardAmount),
                    game.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash, game.GameManager.Pipeline.Time));
                Assert.Contains(reward.RewardItems, i => i.RewardType == ItemType.PlayerXp);
                Assert.True(game.Model.Player.Level > playerLevel || game.Model.Player.CurrentLevelXP > playerXp);

                // Back in the street the mission's giver walks out and a new giver walks in with the next mission.
                CharacterNode next = null;
                Assert.True(game.RunUntil(() => (next = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 2000));
                Assert.NotEqual(played, next.SoloClue.RefId);
            }
        }

        [Fact]
        public void AStartedCombatIsResumedOnTheNextStart()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                StartSoloCombat(game);
                Assert.True(game.RunUntil(() => CombatVisualization.Instance != null && CombatVisualization.Instance.CurrentAttacker != null, 2000));
                CombatModel model = game.Model.Combat;
                int turns = model.TurnActions.Count;
                var health = model.Units.Select(u => u.Stats[StatName.Health].FinalValue).ToArray();
                game.Quit();

                // The save holds the combat past CombatReady. The next start of the debug build,
                // the tutorial skipped, loads the battle and replays its turns to where the player
                // left it.
                GameHarness resumed = new GameHarness(game.Folder);
                resumed.Start(() =>
                {
                    BuildConfiguration.Active.ShowDebugMenu = true;
                    resumed.HostCombatScenes();
                }, () => GameHarness.Field<string>(resumed.GameManager, "_lastStep") == "CombatReady");
                Assert.True(CombatVisualization.resume);
                CombatVisualization.resume = false;
                Assert.Equal("Combat_Logic", SceneManager.LastLoadedSceneName);
                Assert.Equal(PegasusModel.CombatMissionType.SoloClueMission, resumed.Model.CurrentBattleType);
                Assert.Equal(turns, resumed.Model.Combat.TurnActions.Count);
                Assert.Equal(health, resumed.Model.Combat.Units.Select(u => u.Stats[StatName.Health].FinalValue));
                Assert.True(resumed.RunUntil(() => CombatVisualization.Instance.CurrentAttacker != null, 200));
            }
        }

        [Fact]
        public void ATeamWithItsFirstSlotEmptiedBeginsItsCombat()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                game.HostCombatScenes();
                game.TapSoloClueGiver();
                game.WaitFor<LocationCharacterPopup>().OnButtonContinueClick();
                TeamSelectionPopup3D popup = game.WaitFor<TeamSelectionPopup3D>();
                CharacterRosterItem[] roster = null;
                Assert.True(game.RunUntil(() => (roster = popup.GetComponentsInChildren<CharacterRosterItem>(true).Where(i => i.Character != null).ToArray()).Length > 1, 200));
                foreach (CharacterRosterItem item in roster.Where(i => !i.IsSelected))
                {
                    item.OnClicked();
                }

                // The first slot's character is tapped out again; the team keeps the others.
                long[] slots = GameHarness.Field<long[][]>(popup, "_selectedCharacters")[0];
                roster.Single(i => i.Character.RefId == slots[0]).OnClicked();
                Assert.True(slots[0] < 0);
                popup.StartMission();
                Assert.True(game.RunUntil(() => game.Model.Combat != null && !game.Popups.IsOpen<TeamSelectionPopup3D>(), 500));
            }
        }

        /// <summary>
        /// From the street to a begun solo clue combat: team selection opened for the first giver,
        /// the rest of the roster tapped into the saved team, Start, then frames until the combat
        /// model exists and the popup has closed. Returns the team's character refs, sorted.
        /// </summary>
        private static long[] StartSoloCombat(GameHarness game)
        {
            game.HostCombatScenes();
            // The giver's leader, loaned to the team, is at its max level (3 at rarity 1), as most are.
            PlayerDataInfoDiscovery leader = game.TapSoloClueGiver().PlayerProfile.PlayerDiscovery;
            (leader.LeaderCharacterRarity, leader.LeaderCharacterLevel) = (1, 3);
            game.WaitFor<LocationCharacterPopup>().OnButtonContinueClick();
            TeamSelectionPopup3D popup = game.WaitFor<TeamSelectionPopup3D>();
            CharacterRosterItem[] roster = null;
            Assert.True(game.RunUntil(() => (roster = popup.GetComponentsInChildren<CharacterRosterItem>(true).Where(i => i.Character != null).ToArray()).Length > 1, 200));
            foreach (CharacterRosterItem item in roster.Where(i => !i.IsSelected))
            {
                item.OnClicked();
                Assert.True(item.IsSelected);
            }
            long[] team = roster.Where(i => i.IsSelected).Select(i => i.Character.RefId).OrderBy(id => id).ToArray();
            popup.StartMission();
            Assert.True(game.RunUntil(() => game.Model.Combat != null && !game.Popups.IsOpen<TeamSelectionPopup3D>(), 500));
            return team;
        }
    }
}
