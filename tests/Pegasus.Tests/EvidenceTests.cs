using System;
using System.Linq;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.UX.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// Evidence gathering: evidence recharges over time; the map places it on the open
    /// locations (CheckEvidencePlacementsCommand), the location scene puts each of its evidences on
    /// a spot, and a tap collects it (CollectEvidenceCommand), giving the reward pulled from
    /// GB_Evidence when it was placed. Then the rules of placing and collecting, through the
    /// commands on the session host with the shipped sheets.
    /// </summary>
    [Collection("Engine")]
    public class EvidenceTests
    {
        private const long Minute = ModelSession.Minute;

        [Fact]
        public void EvidencePlacedFromTheMapIsCollectedAtItsLocationWithItsReward()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                EvidenceModel evidences = game.Model.EvidenceModelDynamic.Ref;
                CashierModel cashier = game.Model.Cashier;
                CaseProgressionModel current = game.Model.CaseContainerDynamic.Ref.GetCurrentCase(game.GameManager.Pipeline.ContentManager);
                int cash = cashier.GetCurrencyAmount(CurrencyType.Cash, game.GameManager.Pipeline.Time);
                Assert.Empty(evidences.Evidences);

                // After an hour and a half three evidences have recharged; the map places two, one on each open location.
                game.AdvanceClock(TimeSpan.FromMinutes(90));
                game.Popups.Open<MapInfoPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, popup => GameHarness.WithAnalyticsButtons(popup));
                MapTests.OpenMap(game);
                Assert.Equal(new[] { "Location_Docks", "Location_Downtown" }, evidences.Evidences.Select(e => e.MapLocationId).OrderBy(id => id));
                EvidenceItemModel docksEvidence = evidences.Evidences.Single(e => e.MapLocationId == "Location_Docks");
                RewardEntry reward = cashier.GetRewardEntryById(docksEvidence.RewardEntryId);
                Assert.False(reward.AvailableToPlayer);

                MapTests.TravelTo(game, "Location_Docks");
                EvidenceItem item = null;
                Assert.True(game.RunUntil(() => SceneManager.LastLoadedSceneName == "Street_Docks" && (item = Object.FindObjectOfType<EvidenceItem>()) != null, 2000));
                Assert.NotNull(item.GetComponentInParent<EvidenceSpot>());

                item.OnMouseUp();
                Assert.True(game.RunUntil(() => item == null, 10));
                Assert.Equal("Location_Downtown", evidences.Evidences.Single().MapLocationId);
                Assert.True(reward.AvailableToPlayer);
                Assert.Equal(new[] { (ItemType.Currency, "Cash", 20), (ItemType.Intel, "Intel", 25) },
                    reward.RewardItems.Select(i => (i.RewardType, i.RewardId, i.RewardAmount)).OrderBy(i => i.RewardType));
                Assert.Equal(2, cashier.GetCurrencyAmount(CurrencyType.Evidence, game.GameManager.Pipeline.Time));
                Assert.True(reward.IsConsumed);
                Assert.Equal(cash + 20, cashier.GetCurrencyAmount(CurrencyType.Cash, game.GameManager.Pipeline.Time));
                Assert.Equal(25, current.Intel);

                // Half an hour later the freed Docks takes a new one; the second collected fills the
                // case's intel and opens its first mission.
                game.AdvanceClock(TimeSpan.FromMinutes(30));
                game.Popups.Open<MapInfoPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, popup => GameHarness.WithAnalyticsButtons(popup));
                MapTests.OpenMap(game);
                MapTests.TravelTo(game, "Location_Docks");
                Assert.True(game.RunUntil(() => (item = Object.FindObjectOfType<EvidenceItem>()) != null, 2000));
                item.OnMouseUp();
                Assert.True(game.RunUntil(() => item == null, 10));
                Assert.Equal(cash + 40, cashier.GetCurrencyAmount(CurrencyType.Cash, game.GameManager.Pipeline.Time));
                Assert.Equal(50, current.Intel);
                Assert.Equal(CaseProgressionModel.CaseStatus.JustGotFullIntel, current.Status);
                Assert.False(string.IsNullOrEmpty(current.CurrentMissionMapLocationId));
            }
        }

        // --- The rules ----------------------------------------------------------------------------

        private static CheckEvidencePlacementsCommand CheckPlacements(ModelSession s)
        {
            return new CheckEvidencePlacementsCommand(s.Model.EvidenceModelDynamic.Ref, s.Model.Cashier, s.Model.CaseContainerDynamic.Ref);
        }

        private static string[] PlacedLocations(ModelSession s)
        {
            return s.Model.EvidenceModelDynamic.Ref.Evidences.Select(e => e.MapLocationId).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void PlacementWaitsForTwoEvidencesAndPutsAnEvenBatchAtMostOneOnEachOpenLocation()
        {
            ModelSession s = ModelSession.NewPlayer();

            // One evidence owned: nothing is placed for a gap of one.
            s.Time += 30 * Minute;
            s.Run(CheckPlacements(s));
            Assert.Empty(PlacedLocations(s));

            // Three owned: two are placed, on the open locations only (the Harbor is locked, the
            // daily dungeon takes none).
            s.Time += 60 * Minute;
            s.Run(CheckPlacements(s));
            Assert.Equal(new[] { "Location_Docks", "Location_Downtown" }, PlacedLocations(s));

            // Five owned: every open location already holds its one.
            s.Time += 10 * 60 * Minute;
            s.Run(CheckPlacements(s));
            Assert.Equal(new[] { "Location_Docks", "Location_Downtown" }, PlacedLocations(s));
        }

        [Fact]
        public void APlacedEvidenceKeepsAcrossASaveIsCollectedOnceAndItsLocationTakesANewOne()
        {
            ModelSession s = ModelSession.NewPlayer();
            s.Time += 60 * Minute;
            s.Run(CheckPlacements(s));
            s = s.SaveAndReload();
            EvidenceModel evidences = s.Model.EvidenceModelDynamic.Ref;
            CashierModel cashier = s.Model.Cashier;
            EvidenceItemModel docks = evidences.Evidences.Single(e => e.MapLocationId == "Location_Docks");
            RewardEntry reward = cashier.GetRewardEntryById(docks.RewardEntryId);
            Assert.False(reward.AvailableToPlayer);

            s.Run(new CollectEvidenceCommand(evidences, docks, cashier, s.Model.LocationModelDynamic.Ref));
            Assert.True(reward.AvailableToPlayer);
            Assert.Equal(new[] { "Location_Downtown" }, PlacedLocations(s));
            Assert.Equal(1, cashier.GetCurrencyAmount(CurrencyType.Evidence, s.Time));

            // A second collect of the same evidence is refused: nothing paid, nothing given again.
            long given = reward.RewardGivenTime;
            s.Time += Minute;
            s.Run(new CollectEvidenceCommand(evidences, docks, cashier, s.Model.LocationModelDynamic.Ref));
            Assert.Equal(1, cashier.GetCurrencyAmount(CurrencyType.Evidence, s.Time));
            Assert.Equal(given, reward.RewardGivenTime);

            // Recharged to three with one placed: the freed Docks takes a new evidence.
            s.Time += 60 * Minute;
            s.Run(CheckPlacements(s));
            Assert.Equal(new[] { "Location_Docks", "Location_Downtown" }, PlacedLocations(s));
            Assert.NotEqual(docks.RewardEntryId, evidences.Evidences.Single(e => e.MapLocationId == "Location_Docks").RewardEntryId);
        }
    }
}
