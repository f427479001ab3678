/*
 * Keeps a player's timed missions, up to three at a time. Each is built from content data with a
 * target, a bonus target based on power, and three reward entries pulled from the cashier at
 * creation. Init seeds the random source from the context time and generates the first mission.
 * After that, each GenerateNewMissions call prunes missions that are collected or expired without
 * being started, cancels their reward entries, and adds at most one new mission once the spawn
 * time has passed. GetRewards pays the base entry and each bonus entry whose target the team power
 * reaches, and cancels the rest. TimedMissionProgress holds per-mission state and does its time
 * arithmetic in milliseconds.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Brivatec.Sdk.Analytics;
using System;
using System.Collections.Generic;
using Pegasus.Model.Character;

namespace Pegasus.Model.Missions
{
    public class TimedMissionModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public RandomModel Random;
        public List<TimedMissionProgress> CurrentMissions;  //Active missions that the player has

        /// <summary>
        /// A value of 0 means no cooldown is pending. It is set to 0 when the third mission fills
        /// the list, and CanSpawnNewMissions then returns false.
        /// </summary>
        public long NextMissionSpawnTime;                   //The time when a new mission will be generated

        /// <summary>
        /// Copied from the config's EscalationChance in Init, after the first missions have been
        /// generated.
        /// </summary>
        public int CurrentEscalationChange;
        public TimedMissionModel()
        {
        }

        public void Init(List<CharacterModel> characters, int playerLevel, ModelCommandContext context, CashierModel cashier)
        {
            // Casting the long time to int keeps only its low 32 bits as the seed.
            Random = new RandomModel((int)context.Time);
            CurrentMissions = new List<TimedMissionProgress>();
            // NextMissionSpawnTime is still 0 here, so any positive context time passes the spawn
            // check and one mission is generated.
            GenerateNewMissions(characters, playerLevel, context, cashier);

            var config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            CurrentEscalationChange = config.EscalationChance;
        }

        public bool CanSpawnNewMissions(long time)
        {
            // Returns false while the cooldown runs, and also when NextMissionSpawnTime is 0.
            // GenerateNewMissions does not use this method; it compares the time on its own.
            return time > NextMissionSpawnTime && NextMissionSpawnTime != 0;
        }

        public void GenerateNewMissions(List<CharacterModel> characters, int playerLevel, ModelCommandContext context, CashierModel cashier)
        {
            // Removals are gathered first so that CurrentMissions is not changed while the loop
            // indexes it.
            List<TimedMissionProgress> removeList = new List<TimedMissionProgress>();

            // Remove current missions which are finished or expired
            for (int i = 0; i < CurrentMissions.Count; i++)
            {
                // A mission is dropped when it is collected and its escalation is resolved, or
                // when it expired before being started. A started mission stays even past its
                // expiry.
                if ((CurrentMissions[i].IsCollected && CurrentMissions[i].EscalationResolved) ||
                    (!CurrentMissions[i].IsStarted && CurrentMissions[i].IsExpired(context.Time)))
                {
                    removeList.Add(CurrentMissions[i]);
                }
            }

            // Remove the marked missions
            for (int i = 0; i < removeList.Count; i++)
            {
                CurrentMissions.Remove(removeList[i]);
                // All three reward entries pulled when the mission was created are cancelled for
                // every removed mission.
                cashier.CancelUngivenReward(removeList[i].RewardEntryId);
                cashier.CancelUngivenReward(removeList[i].RewardEntryIdLowBonus);
                cashier.CancelUngivenReward(removeList[i].RewardEntryIdHighBonus);
            }

            //Generate new missions
            int missionCount = 3;
            // This list is new and empty on each call, so a mission id already present in
            // CurrentMissions can be picked again.
            List<string> excludedMissions = new List<string>();
            // A call adds at most one mission. For example, if pruning leaves one of three, one is
            // added now and the next only after the cooldown.
            if (CurrentMissions.Count < missionCount && context.Time > NextMissionSpawnTime)
            {
                GenerateRandomMission(characters, context, excludedMissions, cashier);
                // If no mission qualified, the count stays below three and the cooldown is still
                // set.
                if (CurrentMissions.Count < missionCount)
                {
                    var config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
                    // TimedMissionCooldown is in minutes. For example, 30 adds 30 * 1000 * 60 =
                    // 1,800,000 ms to the current time.
                    NextMissionSpawnTime = context.Time + config.TimedMissionCooldown * 1000 * 60;           //Config time in minutes
                }
                else
                {
                    // Setting 0 makes CanSpawnNewMissions return false. The time check in
                    // GenerateNewMissions still passes once a slot frees.
                    NextMissionSpawnTime = 0;
                }
            }
        }

        //Generates a new mission for the timed missions
        public void GenerateRandomMission(List<CharacterModel> characters, ModelCommandContext context, List<string> usedMission, CashierModel cashier)
        {
            List<TimedMissions> missions = context.ContentManager.GetContent<TimedMissionsList>("BinaryGed/TimedMissionsList");
            List<TimedMissions> possibleMissions = new List<TimedMissions>();

            // A mission qualifies when at least one character's rarity lies in its inclusive range
            // RarityMin to RarityMax and its id is not already in usedMission.
            for (int i = 0; i < missions.Count; i++)
            {
                int requirementCount = 0;
                for (int j = 0; j < characters.Count; j++)
                {
                    if (characters[j].Progression.Rarity >= missions[i].RarityMin && characters[j].Progression.Rarity <= missions[i].RarityMax)
                    {
                        requirementCount++;
                    }
                }
                if (requirementCount >= 1 && !usedMission.Contains(missions[i].Id))             //Atleast 1 character for being able to do the missions
                {
                    possibleMissions.Add(missions[i]);
                }
            }
            // With no characters or no qualifying mission, nothing is generated and usedMission is
            // left unchanged.
            if (possibleMissions.Count == 0)
            {
                return;
            }

            //Random a mission
            int sum = 1;
            for (int i = 0; i < possibleMissions.Count; i++)
            {
                sum += possibleMissions[i].Rarity;
            }
            // The pick is weighted by Rarity. For example, with weights 2 and 3, sum is 1 + 2 + 3
            // = 6; the first mission is chosen for any rand up to 2 and the second for 3 to 5.
            int rand = Random.Next(sum);

            sum = 0;
            for (int i = 0; i < possibleMissions.Count; i++)
            {
                // The inclusive comparison against the running total picks the first mission whose
                // cumulative weight reaches rand.
                if (rand <= possibleMissions[i].Rarity + sum)
                {
                    // Recording the id lets a caller that reuses usedMission across calls avoid
                    // picking the same mission twice.
                    usedMission.Add(possibleMissions[i].Id);
                    GenerateMission(possibleMissions[i], characters, context, cashier);
                    break;
                }
                else
                {
                    sum += possibleMissions[i].Rarity;
                }
            }
        }

        /// <summary>
        /// Builds one TimedMissionProgress and appends it to CurrentMissions. Its reward entries
        /// are pulled now and are later settled by GetRewards, or cancelled when pruning removes
        /// the mission.
        /// </summary>
        public void GenerateMission(TimedMissions missionData, List<CharacterModel> characters, ModelCommandContext context, CashierModel cashier)
        {
            var config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

            var newMission = context.ModelService.Create<TimedMissionProgress>();
            
            //The target for the mission
            if (string.IsNullOrEmpty(missionData.Target))
            {
                // With no fixed target, a random character that is not a clone is taken from the
                // characters content.
                newMission.MissionTartgetId = Random.GetRandomElement(context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => !item.Clone).ToArray()).Id;
            }
            else
            {
                newMission.MissionTartgetId = missionData.Target;
            }

            newMission.MissionId = missionData.Id;
            newMission.MissionData = missionData;
            newMission.CreationTime = context.Time;
            // Converts CompletionTimeMin from minutes to ms. For example, 45 gives 2,700,000.
            newMission.Duration = missionData.CompletionTimeMin * 1000 * 60;

            // Expiry is now plus the larger of twice the completion time and the configured
            // minimum, both in minutes. For example, a 45 min completion with a 60 min setting
            // gives 90 min, while a 20 min completion gives 60 min.
            if (missionData.CompletionTimeMin * 2 > config.TimedMissionExpirationMin)
            {
                newMission.ExpirationTime = 60 * 1000 * missionData.CompletionTimeMin * 2 + context.Time;
            }
            else
            {
                newMission.ExpirationTime = 60 * 1000 * config.TimedMissionExpirationMin + context.Time;
            }

            newMission.Participants = new List<long>();

            // Has one slot per team member. AddToTopList keeps the CharacterAmount highest powers
            // here in descending order, and slots it never fills keep the array default.
            FixedPoint[] teamPower = new FixedPoint[missionData.CharacterAmount];
            for (int i=0; i<characters.Count; i++)
            {
                if (characters[i].Progression.Rarity >= missionData.RarityMin && characters[i].Progression.Rarity <= missionData.RarityMax)
                {
                    // Stats are refreshed before HasStatBonus and GetPowerRating read them.
                    characters[i].UpdateStats(context.ContentManager);

                    CharactersList charactersList = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
                    Characters charactersData = charactersList.Find(a => a.Id == characters[i].Id);

                    // The bonus is a percentage starting at 100, and each matched condition adds
                    // its amount. For example, a class match of 20 plus a stat match of 10 gives
                    // 130.
                    var requirementBonus = (FixedPoint)100;

                    if (charactersData.TypeId == missionData.BonusClassId)
                    {
                        requirementBonus += missionData.ClassBonusAmount;
                    }
                    if (charactersData.ClassId == missionData.BonusAlignmentId)
                    {
                        requirementBonus += missionData.AlignmentBonusAmount;
                    }
                    if (HasStatBonus(missionData.BonusStatId, missionData.BonusStatRequiredAmount, characters[i]))
                    {
                        requirementBonus += missionData.StatBonusAmount;
                    }
                    if (charactersData.Id == missionData.CharacterBonus)
                    {
                        requirementBonus += missionData.AlignmentBonusAmount;
                    }

                    // Scales power by bonus / 100. For example, power 500 at bonus 130 enters the
                    // list as 650.
                    AddToTopList(ref teamPower, characters[i].GetPowerRating(context.ContentManager) * requirementBonus * 0.01f);

                }
            }
            // Add power together
            FixedPoint totalPower = 0;
            // Only the strongest qualifying characters are summed. Any character beyond
            // CharacterAmount does not count.
            for (int i = 0; i < teamPower.Length; i++)
            {
                totalPower += teamPower[i];
            }

            // The bonus targets are percentages of that total. For example, LowBonus 80 with a
            // total of 1000 gives a target of 800.
            newMission.LowBonusTarget = missionData.LowBonus * 0.01f * totalPower;
            newMission.HighBonusTarget = missionData.HighBonus * 0.01f * totalPower;

            // The entry ids are kept so that GetRewards can give or cancel each entry, and pruning
            // can cancel them.
            newMission.RewardEntryId = cashier.PullGachabox(missionData.RewardBox, context, CurrencySource.TimedMission, RewardSource.TimedMission, missionData.NumberOfPulls, 0, false).Id;
            newMission.RewardEntryIdLowBonus = cashier.PullGachabox(missionData.LowBonusRewardBox, context, CurrencySource.TimedMission, RewardSource.TimedMission, missionData.LowBonusNumberOfPulls, 0, false).Id;
            newMission.RewardEntryIdHighBonus = cashier.PullGachabox(missionData.HighBonusRewardBox, context, CurrencySource.TimedMission, RewardSource.TimedMission, missionData.HighBonusNumberOfPulls, 0, false).Id;
            newMission.EscalationChance = missionData.EscalationChance;

            // A collected mission is pruned only after EscalationResolved becomes true.
            newMission.EscalationResolved = false;
            newMission.EscalationType = TimedMissionProgress.EscalationTypes.None;

            CurrentMissions.Add(newMission);
        }

        /// <summary>
        /// Inserts into a descending array. The new amount displaces the first smaller entry, each
        /// displaced value moves down one slot, and the last one falls off. For example, [9,5,2]
        /// with 6 becomes [9,6,5].
        /// </summary>
        private void AddToTopList(ref FixedPoint[] top, FixedPoint amount)
        {
            FixedPoint pushDown = amount;

            for (int i = 0; i < top.Length; i++)
            {
                if (top[i] < pushDown)
                {
                    FixedPoint temp = top[i];
                    top[i] = pushDown;
                    pushDown = temp;
                }
            }
        }

        private bool HasStatBonus(int statId, int amount, CharacterModel character)
        {
            StatValue value;
            // The stat id is cast to StatName to index the stats. A null value gives no bonus;
            // otherwise FinalValue must reach amount, inclusive.
            value = character.StatsModel.Stats[(StatName)statId];

            if (value != null && value.FinalValue >= amount)
                return true;

            return false;
        }

        /// <summary>
        /// Linear search by RefId. Returns null when no current mission matches.
        /// </summary>
        public TimedMissionProgress GetMissionProgressByRefId(long refId)
        {
            for (int i = 0; i < CurrentMissions.Count; i++)
            {
                if (CurrentMissions[i].RefId == refId)
                {
                    return CurrentMissions[i];
                }
            }
            return null;
        }

        //Gives the rewards to the player, cancel the lefovers
        public void GetRewards(ModelCommandContext context, CashierModel cashier, TimedMissionProgress mission)
        {
            // The base entry is always given. Each bonus is given when TeamPower reaches its
            // target inclusively, and cancelled otherwise. For example, with targets 800 and 1200
            // and power 900, the low bonus is given and the high one cancelled.
            cashier.GiveRewardEntryToPlayer(mission.RewardEntryId, context);
            if (mission.TeamPower >= mission.LowBonusTarget)
            {
                cashier.GiveRewardEntryToPlayer(mission.RewardEntryIdLowBonus, context);
            }
            else
            {
                cashier.CancelUngivenReward(mission.RewardEntryIdLowBonus);
            }
            if (mission.TeamPower >= mission.HighBonusTarget)
            {
                cashier.GiveRewardEntryToPlayer(mission.RewardEntryIdHighBonus, context);
            }
            else
            {
                cashier.CancelUngivenReward(mission.RewardEntryIdHighBonus);
            }
        }

        public override Brivatec.Sdk.Model[] GetModels()
        {
            // CurrentMissions is null before Init, so an empty array is returned instead.
            return CurrentMissions == null ? new Brivatec.Sdk.Model[0] : CurrentMissions.ToArray();
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new TimedMissionModelAnalytics(this);
        }
    }

    public class TimedMissionProgress : Brivatec.Sdk.Model, IAnalyzable
    {
        public bool IsStarted { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsCollected { get; set; }

        public bool IsRushed { get; set; }

        public long StartTime { get; set; }
        public long CreationTime { get; set; }
        /// <summary>
        /// Run length in ms, measured from StartTime.
        /// </summary>
        public long Duration { get; set; }
        /// <summary>
        /// Absolute time in ms, compared against the current time by IsExpired.
        /// </summary>
        public long ExpirationTime { get; set; }

        public string MissionId { get; set; }
        public string MissionTartgetId { get; set; }
        public FixedPoint TeamPower { get; set; }
        public FixedPoint LowBonusTarget { get; set; }
        public FixedPoint HighBonusTarget { get; set; }

        public TimedMissions MissionData { get; set; }
        public List<long> Participants { get; set; }
        public int MapCoordinateX { get; set; }
        public int MapCoordinateY { get; set; }

        public long RewardEntryId { get; set; }
        public long RewardEntryIdLowBonus { get; set; }
        public long RewardEntryIdHighBonus { get; set; }

        public int EscalationChance { get; set; }
        public bool EscalationResolved { get; set; }
        public EscalationTypes EscalationType { get; set; }

        public enum EscalationTypes
        {
            None,
            Underfire,
            HighValuTarget
        }

        public bool IsExpired(long currentTimeMs)
        {
            // Expired only when strictly past ExpirationTime.
            return currentTimeMs > ExpirationTime;
        }

        public long TimeRemaining(long currentTimeMs)
        {
            // A completed mission reports 0. Otherwise the result is StartTime + Duration minus
            // now, clamped at 0.
            return IsCompleted ? 0 : Math.Max(StartTime + Duration - currentTimeMs, 0);
        }

        public long ExpireTimeRemaining(long currentTimeMs)
        {
            return Math.Max(ExpirationTime - currentTimeMs, 0);
        }

        public int GetSpeedupCost(long currentTimeMs, int baseCost, FixedPoint minuteCost)
        {
            // Divides the remaining ms by 60,000 × minuteCost, adds 0.5 before the int conversion,
            // and then adds baseCost. For example, 140,000 ms left with minuteCost 0.5 gives 4.67
            // + 0.5 = 5.17, so the cost is 5 plus baseCost.
            return (int)(((FixedPoint)TimeRemaining(currentTimeMs) / (60 * 1000 * minuteCost)) + 0.5f) + baseCost;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new TimedMissionProgressModelAnalytics(this);
        }
    }
}
