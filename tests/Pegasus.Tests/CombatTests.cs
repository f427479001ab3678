using System.Linq;
using Pegasus.Combat;
using Pegasus.Location;
using Pegasus.Core;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.UX.CharacterRoster;
using Pegasus.UX.Popup;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// Team selection and combat start (job 10), combat (job 11), combat end and rewards (job 12):
    /// from a solo clue giver in the street through TeamSelectionPopup3D, the combat scene hosted as
    /// Combat_Logic would be, CombatVisualization playing the model's turns, to MissionEndPopup.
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
        public void CombatPlaysTheTappedSkillThenAutoplaysToTheEnd()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                StartSoloCombat(game);
                CombatVisualization combat = null;
                Assert.True(game.RunUntil(() => (combat = CombatVisualization.Instance) != null && combat.CurrentAttacker != null, 2000));
                CombatModel model = game.Model.Combat;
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

                // Autoplay plays the rest to the end, and the mission end popup opens.
                game.Popups.Get<CombatHUD>(hud => hud.OnAutoplayClicked());
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<MissionEndPopup>(), 5000));
                Assert.Contains(model.TurnActions, a => a.Type == CombatModel.ActionType.Victory || a.Type == CombatModel.ActionType.Defeat);
                Assert.False(game.Popups.IsOpen<CombatHUD>());
            }
        }

        /// <summary>
        /// From the street to a begun solo clue combat: team selection opened for a giver, one
        /// more character tapped into the saved team, Start, then frames until the combat model
        /// exists and the popup has closed. Returns the team's character refs, sorted.
        /// </summary>
        private static long[] StartSoloCombat(GameHarness game)
        {
            game.HostCombatScenes();
            TeamSelectionPopup3D popup = OpenTeamSelection(game);
            CharacterRosterItem[] roster = null;
            Assert.True(game.RunUntil(() => (roster = popup.GetComponentsInChildren<CharacterRosterItem>(true).Where(i => i.Character != null).ToArray()).Length > 1, 200));
            CharacterRosterItem item = roster.First(i => !i.IsSelected);
            item.OnClicked();
            Assert.True(item.IsSelected);
            long[] team = roster.Where(i => i.IsSelected).Select(i => i.Character.RefId).OrderBy(id => id).ToArray();
            popup.StartMission();
            Assert.True(game.RunUntil(() => game.Model.Combat != null && !game.Popups.IsOpen<TeamSelectionPopup3D>(), 500));

            // The skill button prefab of the combat HUD holds the button on a child.
            Assert.True(game.RunUntil(() => game.Popups.IsOpen<CombatHUD>(), 100));
            game.Popups.Get<CombatHUD>(hud =>
            {
                GameObject skillButton = new GameObject("SkillButton");
                skillButton.transform.SetParent(GameHarness.Field<GameObject>(GameHarness.Field<CombatUISkillButtons>(hud, "_buttons"), "_skillButtonPrefab").transform, false);
                skillButton.AddComponent<CombatUISkillButton>();
            });
            return team;
        }

        /// <summary>
        /// Taps the street's first solo clue giver and goes on to team selection as its
        /// LocationCharacterPopup's Continue does, the popup given the children its prefab holds
        /// (PrefabChildren).
        /// </summary>
        private static TeamSelectionPopup3D OpenTeamSelection(GameHarness game)
        {
            CharacterNode giver = null;
            Assert.True(game.RunUntil(() => (giver = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 200));
            giver.OnPointerDown();
            giver.OnMouseUp();
            Assert.True(game.RunUntil(() => game.Popups.IsOpen<LocationCharacterPopup>(), 200));
            game.Popups.Close<LocationCharacterPopup>();
            TeamSelectionPopup3D teamSelection = null;
            game.Popups.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive, popup =>
            {
                teamSelection = PrefabChildren(popup);
                popup.Init(giver.SoloClue);
            });
            return teamSelection;
        }

        /// <summary>
        /// The children the team selection prefab holds below what it names (the stand-in's
        /// placeholders have none): five stars in each podium's star row, and the roster icon in
        /// the icon holder.
        /// </summary>
        private static TeamSelectionPopup3D PrefabChildren(TeamSelectionPopup3D popup)
        {
            foreach (TeamSelectionPopup3D.Podium podium in GameHarness.Field<TeamSelectionPopup3D.Podium[]>(popup, "_podiums"))
            {
                foreach (GameObject row in podium.Stars)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        new GameObject("Star" + i).transform.SetParent(row.transform, false);
                    }
                }
            }
            GameObject icon = new GameObject("CharacterRosterItem");
            icon.transform.SetParent(GameHarness.Field<GameObject>(popup, "_characterIconPrefabHolder").transform, false);
            icon.AddComponent<CharacterRosterItem>();
            return popup;
        }
    }
}
