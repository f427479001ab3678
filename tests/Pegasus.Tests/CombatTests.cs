using System.Linq;
using Pegasus.Combat;
using Pegasus.Location;
using Pegasus.UX.CharacterRoster;
using Pegasus.UX.Popup;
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
                game.HostCombatScenes();
                TeamSelectionPopup3D popup = OpenTeamSelection(game);

                CharacterRosterItem item = null;
                Assert.True(game.RunUntil(() => (item = popup.GetComponentsInChildren<CharacterRosterItem>(true).FirstOrDefault(i => i.Character != null)) != null, 200));
                item.OnClicked();
                Assert.True(item.IsSelected);
                popup.StartMission();

                Assert.True(game.RunUntil(() => game.Model.Combat != null && !game.Popups.IsOpen<TeamSelectionPopup3D>(), 500));
                Assert.Equal(item.Character.RefId, game.Model.Combat.CurrentEncounter.PlayerCharacters.Single().RefId);
            }
        }

        /// <summary>Taps the street's first solo clue giver and continues from its popup to team selection.</summary>
        private static TeamSelectionPopup3D OpenTeamSelection(GameHarness game)
        {
            CharacterNode giver = null;
            Assert.True(game.RunUntil(() => (giver = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 200));
            giver.OnPointerDown();
            giver.OnMouseUp();
            Assert.True(game.RunUntil(() => game.Popups.IsOpen<LocationCharacterPopup>(), 200));
            game.Popups.Get<LocationCharacterPopup>(popup => popup.OnButtonContinueClick());
            TeamSelectionPopup3D teamSelection = null;
            game.Popups.Get<TeamSelectionPopup3D>(popup => teamSelection = popup);
            Assert.NotNull(teamSelection);
            return teamSelection;
        }
    }
}
