/*
 * Tracks the player's progress through the first-time battles defined in the FTUEBattles content
 * list and reserves reward entries for the next battle. Init must run before any other method: it
 * creates the persisted lists when they are null and loads the content list into a private field.
 * Content rows that share an Id form one battle, and the next battle is the first row, in content
 * order, whose Id is not completed. SetRewardEntriesForNextFTUEBattle pulls a reward box ahead of
 * play, and CompleteCombat hands the reserved entries to the player on victory.
 * MarkFTUEBattleCompleteCommand then clears the reservation and refills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;

namespace Pegasus.Model.FirstTimeUserExperience
{
    public class FTUEBattlesModel : Brivatec.Sdk.Model
    {
        /// <summary>
        /// Persisted ids of finished battles, with one entry per battle id even when a battle spans
        /// several rows. Init replaces null with an empty list.
        /// </summary>
        public List<string> CompletedFTUEBattles;
        /// <summary>
        /// Ids of reward entries already pulled from the cashier for the upcoming battle but not
        /// yet given to the player.
        /// </summary>
        public List<long> RewardEntriesForNextFTUEBattle;

        /// <summary>
        /// Set only in Init, and every other method reads it, so calling them before Init hits a
        /// null list.
        /// </summary>
        private FTUEBattlesList FTUEBattlesList;

        public void Init(ModelCommandContext context, CashierModel cashierModel)
        {
            if (CompletedFTUEBattles == null)
            {
                CompletedFTUEBattles = new List<string>();
            }

            if (RewardEntriesForNextFTUEBattle == null)
            {
                RewardEntriesForNextFTUEBattle = new List<long>();
            }

            FTUEBattlesList = context.ContentManager.GetContent<FTUEBattlesList>("BinaryGed/FTUEBattlesList");
            
            // Runs on every Init, but it pulls a reward only when no entries are reserved yet, so
            // repeated fetches do not stack rewards.
            SetRewardEntriesForNextFTUEBattle(context, cashierModel);
        }

        public int GetCompletedFTUEBattlesCount()
        {
            return CompletedFTUEBattles.Count;
        }

        public List<FTUEBattles> GetRemainingFTUEBattles()
        {
            var remainingFTUEBattles = new List<FTUEBattles>();

            // Keeps content order and returns every row of each uncompleted battle, so a battle
            // with several rows appears several times.
            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if (!CompletedFTUEBattles.Contains(ftueBattles.Id))
                {
                    remainingFTUEBattles.Add(ftueBattles);
                }
            }

            return remainingFTUEBattles;
        }

        /// <summary>
        /// Returns every content row with the given Id; an unknown id gives an empty list.
        /// </summary>
        public List<FTUEBattles> GetFTUEBattleDetailsForId(string id)
        {
            var FTUEBattleDetails = new List<FTUEBattles>();

            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if (String.Equals(ftueBattles.Id, id))
                {
                    FTUEBattleDetails.Add(ftueBattles);
                }
            }

            return FTUEBattleDetails;
        }

        public List<FTUEBattles> GetCurrentFTUEBattleDetails()
        {
            var FTUEBattleDetails = new List<FTUEBattles>();
            var currentFTUEBattleId = String.Empty;

            // The first uncompleted row in content order defines the current battle.
            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if (!CompletedFTUEBattles.Contains(ftueBattles.Id))
                {
                    currentFTUEBattleId = ftueBattles.Id;
                    break;
                }
            }

            // When every battle is completed the id stays String.Empty, so only rows with an empty
            // Id could match here.
            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if (String.Equals(ftueBattles.Id, currentFTUEBattleId))
                {
                   FTUEBattleDetails.Add(ftueBattles);
                }
            }

            return FTUEBattleDetails;
        }

        public void SetRewardEntriesForNextFTUEBattle(ModelCommandContext context, CashierModel cashierModel)
        {
            // Compares the number of completed ids with the number of content rows. This early
            // return matches only when each battle has exactly one row; otherwise the distinct-id
            // check below handles the finished case.
            if (CompletedFTUEBattles.Count == FTUEBattlesList.Count)
            {
                // return if all ftue battles have been played and completed
                return;
            }

            // Reserves for the first uncompleted row that names a reward box, and only when
            // nothing is reserved yet, so at most one pull happens per call. Rows without a
            // RewardBoxID are skipped, so the reservation can belong to a later battle than the
            // next one.
            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if(!CompletedFTUEBattles.Contains(ftueBattles.Id) && 
                        !String.IsNullOrEmpty(ftueBattles.RewardBoxID) && RewardEntriesForNextFTUEBattle.Count == 0)
                {
                    AddRewardEntriesForNextFTUEBattle(context, cashierModel, ftueBattles);
                    break;
                }
            }

            // Collects the distinct battle ids so that completion is compared per battle rather
            // than per row.
            var allFTUEBattleIds = new List<string>();

            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if (!allFTUEBattleIds.Contains(ftueBattles.Id))
                {
                    allFTUEBattleIds.Add(ftueBattles.Id);
                }
            }

            // Throws when unfinished battles remain but nothing is reserved. Example: three ids,
            // one completed, and no remaining row naming a reward box.
            if (RewardEntriesForNextFTUEBattle.Count == 0 && allFTUEBattleIds.Count != CompletedFTUEBattles.Count)
            {
                throw new Exception("No rewards configured in the FTUEBattles GED sheet.");
            }
        }

        public void ResetRewardEntriesPostFTUEBattleCompletion()
        {
            // Emptying the list lets the next SetRewardEntriesForNextFTUEBattle call reserve
            // again.
            RewardEntriesForNextFTUEBattle.Clear();
        }

        public List<long> GetRewardEntriesForNextFTUEBattle()
        {
            // Returns the live list, so a caller that modifies it changes the model's state.
            return RewardEntriesForNextFTUEBattle;
        }

        public bool IsNextFTUEBattle(string id)
        {
            var nextFTUEBattleId = String.Empty;
            foreach(FTUEBattles ftueBattles in FTUEBattlesList)
            {
                if (!CompletedFTUEBattles.Contains(ftueBattles.Id))
                {
                    nextFTUEBattleId = ftueBattles.Id;
                    break;
                }
            }

            // Once every battle is completed the next id is String.Empty, so only an empty id
            // returns true.
            return nextFTUEBattleId == id;
        }

        public int CompleteCombat(bool victory, List<FTUEBattles> ftueBattles, ModelCommandContext context, CashierModel cashier)
        {
            if(ftueBattles == null || ftueBattles.Count == 0)
            {
                throw new Exception("Trying to complete non-existing mission");
            }

            // Only the first row's Id is checked, so all rows passed in are expected to share one
            // battle id.
            if(CompletedFTUEBattles.Contains(ftueBattles[0].Id))
            {
                throw new Exception("Trying to complete already completed mission");
            }

            // The bonus row with Difficulty 1 is read before the victory check. Find returns null
            // when no such row exists, and the return line then throws.
            BattleXPBonus BonusXPValues = context.ContentManager.GetContent<BattleXPBonusList>("BinaryGed/BattleXPBonusList").Find(bonus => bonus.Difficulty == 1);

            // A loss records nothing and gives no rewards, but still returns the bonus XP.
            if(victory)
            {  
                int rewardsCount = 0;
                foreach(FTUEBattles ftueBattle in ftueBattles)
                {
                    // Gives one reserved entry per row while reserved entries remain.
                    if(rewardsCount < RewardEntriesForNextFTUEBattle.Count)
                    {
                        // Example: with two reserved entries and three rows, the first two rows
                        // each give one entry and the third gives none; with one entry and two
                        // rows, only the first row gives it.
                        cashier.GiveRewardEntryToPlayer(RewardEntriesForNextFTUEBattle[rewardsCount++], context);
                    }
                    // The Contains check keeps each id recorded once, even when several rows share
                    // it.
                    if(!CompletedFTUEBattles.Contains(ftueBattle.Id))
                    {
                        CompletedFTUEBattles.Add(ftueBattle.Id);
                    }
                }
            }

            // The same BonusXPGrind value is returned for both a victory and a loss.
            return BonusXPValues.BonusXPGrind;
        }

        private void AddRewardEntriesForNextFTUEBattle(ModelCommandContext context, CashierModel cashierModel, FTUEBattles battle)
        {
            // Stores only the Id of the pulled entry; a NumberOfPulls of zero or less is raised to
            // one pull.
            RewardEntriesForNextFTUEBattle.Add(
                            cashierModel.PullGachabox(
                                    battle.RewardBoxID, 
                                    context,
                                    CurrencySource.FTUE,
                                    RewardSource.FTUE, 
                                    battle.NumberOfPulls > 0 ? battle.NumberOfPulls : 1,
                                    0,
                                    true,
                                    0
                                    ).Id
                        );
        }

        /// <summary>
        /// Exposes the loaded content list, which is null before Init.
        /// </summary>
        public FTUEBattlesList FTUEBattles { get { return FTUEBattlesList; } }
    }
}
