/*
 * Keeps the evidence items placed on the map and tops them up to match the evidence currency held
 * by the cashier. Init must run before placement, because AddEvidence picks locations with the
 * Random that Init seeds from the command time. PlaceEvidences compares the cashier balance with
 * the number of placed items and calls AddEvidence an even number of times. Each call picks a
 * random unlocked location that is under the per-location cap, pulls a reward box through the
 * cashier and stores the resulting reward entry id on the new item. GetModels exposes the items as
 * child models.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Missions;

namespace Pegasus.Model
{
    public class EvidenceModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public List<EvidenceItemModel> Evidences = new List<EvidenceItemModel>();
        public RandomModel Random;
        public List<int> EvidenceLocations;
        
        public void Init(ModelCommandContext context)
        {
            Random = new RandomModel((int) context.Time);
        }

        public void PlaceEvidences(ModelCommandContext context, CashierModel cashier, CaseContainerModel caseContainerModel)
        {
            // Reads the evidence currency balance at the command time.
            var amount = cashier.GetCurrencyAmount(CurrencyType.Evidence, context.Time);

            // The balance must never be below the placed count; if it is, placement throws instead
            // of removing items.
            if (amount < Evidences.Count)
            {
                throw new Exception("More evidences in locations than in cashier");
            }

            // Adds items only when the balance exceeds the count by at least two. Example: balance
            // 7 and count 2 give remaining 5, rounded down to 4, so AddEvidence runs four times.
            // With balance 3 and count 2 nothing is added, because 3 is not greater than 3.
            if (amount > (Evidences.Count+1))
            {
                var remaining = amount - Evidences.Count;

                if (remaining % 2 == 1)
                {
                    remaining--;
                }

                // AddEvidence adds nothing when no location has room left, so this loop can create
                // fewer than remaining items.
                for (var i = 0; i < remaining; i++)
                {
                    AddEvidence(context, cashier, caseContainerModel);
                }
            }
        }

        private void AddEvidence(ModelCommandContext context, CashierModel cashier, CaseContainerModel caseContainerModel)
        {
            // Only the first config row is read; its MaximumEvidencesPerLocation sets how many
            // items one location may hold.
            var config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            
            // Get the list of maplocations where an evidence may be dropped
            List<MapLocations> validLocations = context.ContentManager
                .GetContent<MapLocationsList>("BinaryGed/MapLocationsList")
                .FindAll(location => (int)location.LocationType <= 2);
       
            // Only the first evidence definition row is used, for both the reward box and the
            // number of pulls.
            var evidenceDefinition = context.ContentManager.GetContent<EvidenceList>("BinaryGed/EvidenceList")[0];
            
            // Get a list of evidence possible locations
            List<string> evidenceLocations = new List<string>();
            for (int i = 0; i < validLocations.Count; i++)
            {
                var isLocked = validLocations[i].LockedAtStart;
                
                // A location locked at start counts as unlocked once the player has a current case
                // for its UnlockCaseFile with Difficulty above 0 or with at least
                // UnlockCaseMissionCount completed missions. With no such case, the location stays
                // locked.
                if (isLocked)
                {
                    var progression = caseContainerModel.GetCurrentCaseById(context.ContentManager, validLocations[i].UnlockCaseFile);
                    if (progression != null)
                    {
                        if (progression.Difficulty > 0 || progression.CompletedMissions.Count >= validLocations[i].UnlockCaseMissionCount)
                        {
                            isLocked = false;
                        }
                    }
                }

                // We can drop evidences only on unlocked location
                if (!isLocked)
                {
                    //Get the number of evidences that can be dropped at this location
                    var numberOfEvidenceItemsForCurrentLocation = 0;
                    // Counts the existing items at this location by id. This scan runs once per
                    // unlocked location, so each AddEvidence call costs the number of locations
                    // times the number of items.
                    for (int j = 0; j < Evidences.Count; j++)
                    {
                        if (Evidences[j].MapLocationId == validLocations[i].Id)
                        {
                            numberOfEvidenceItemsForCurrentLocation++;
                        }
                    }

                    //Did we already drop enough for this location?
                    if ( numberOfEvidenceItemsForCurrentLocation < config.MaximumEvidencesPerLocation )
                    {
                        evidenceLocations.Add(validLocations[i].Id);
                    }
                }
            }

            //Did we already drop everything everywhere possible?
            if (evidenceLocations.Count > 0)
            {
                //Get a valid location for Evidence
                int targetValidLocation = Random.Next(evidenceLocations.Count);

                // Random must already be set by Init, because the location index above is drawn
                // from it.
                EvidenceItemModel newEvidenceItem = context.ModelService.Create<EvidenceItemModel>();        
                newEvidenceItem.MapLocationId = evidenceLocations[targetValidLocation];
                // Pulls the evidence reward box through the cashier using the definition's pull
                // count. Only the Id of the returned entry is kept on the item.
                RewardEntry rewardEntry = cashier.PullGachabox(
                        evidenceDefinition.RewardBox,
                        context,
                        CurrencySource.Evidence,
                        RewardSource.Evidence,
                        evidenceDefinition.NumberofPulls,
                        0,
                        false,
                        0
                    );
                newEvidenceItem.RewardEntryId = rewardEntry.Id;
                
                Evidences.Add(newEvidenceItem);
            }
        }

        public override Brivatec.Sdk.Model[] GetModels()
        {
            var evidences = new List<Brivatec.Sdk.Model>();

            // Copies the items into a list of the base type so they can be returned as a Model
            // array.
            evidences.AddRange(Evidences.ToArray());

            return evidences.ToArray();
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new EvidenceModelAnalytics(this);
        }
    }
}
