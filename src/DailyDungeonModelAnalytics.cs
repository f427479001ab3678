/*
 * Tracks the daily dungeon state for analytics. A snapshot writes the random state, current day,
 * last difficulty and the mission ref ids. RecordChange compares copy with actual for each of
 * these. The random state, day and difficulty each get a change and a delta record, and the
 * mission id string gets a change record only. RefId is appended only when at least one record was
 * produced.
 */
using System.Linq;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Missions;

/// <summary>
/// Tracks the daily dungeon state. Random is copied by reference, so the baseline reads the same
/// object as the live model; Missions is copied into its own list.
/// </summary>
public class DailyDungeonModelAnalytics : Analyzable<DailyDungeonModel>
{
    public DailyDungeonModelAnalytics(DailyDungeonModel o) : base(o)
    {
    }

    /// <summary>
    /// Missions?.ToList() leaves Missions null when the source list is null. GetMissionRefIds reads
    /// Count, so both models need a non-null Missions list before records are made.
    /// </summary>
    protected override DailyDungeonModel GetCopy(DailyDungeonModel o)
    {
        return new DailyDungeonModel
        {
            RefId = o.RefId,
            Random = o.Random,
            CurrentDay = o.CurrentDay,
            LastDifficulty = o.LastDifficulty,
            Missions = o.Missions?.ToList()
        };
    }

    /// <summary>
    /// Shares its RefId source with HasObject, so matching objects hash alike.
    /// </summary>
    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(DailyDungeonModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("DailyDungeon_RefId", actual.RefId);
        recordable.RecordField("DailyDungeon_Random_State", actual.Random.State);
        recordable.RecordField("DailyDungeon_CurrentDay", actual.CurrentDay);
        recordable.RecordField("DailyDungeon_LastDifficulty", actual.LastDifficulty);
        recordable.RecordField("DailyDungeon_Mission_RefIds", GetMissionRefIds(actual));
    }

    protected override void RecordChange()
    {
        // Random must be non-null on both copy and actual, because State is read from each.
        recordable.RecordChange("DailyDungeon_Random_State", copy.Random.State, actual.Random.State);
        recordable.RecordDelta("DailyDungeon_Random_State", copy.Random.State, actual.Random.State);
        
        recordable.RecordChange("DailyDungeon_CurrentDay", copy.CurrentDay, actual.CurrentDay);
        recordable.RecordDelta("DailyDungeon_CurrentDay", copy.CurrentDay, actual.CurrentDay);
        
        recordable.RecordChange("DailyDungeon_LastDifficulty", copy.LastDifficulty, actual.LastDifficulty);
        recordable.RecordDelta("DailyDungeon_LastDifficulty", copy.LastDifficulty, actual.LastDifficulty);
        
        recordable.RecordChange("DailyDungeon_Mission_RefIds", GetMissionRefIds(copy), GetMissionRefIds(actual));
        
        if (recordable.HasRecords)
        {
            recordable.RecordField("DailyDungeon_RefId", actual.RefId);
        }
    }

    /// <summary>
    /// Joins the RefId of each non-null mission in list order, each followed by ';'. Missions
    /// [RefId 12, null, RefId 15] give "12;15;". Reordering missions changes the string even when
    /// the same missions remain.
    /// </summary>
    private string GetMissionRefIds(DailyDungeonModel model)
    {
        string refIds = string.Empty;
        for (int i = 0; i < model.Missions.Count; i++)
        {
            if (model.Missions[i] != null)
            {
                refIds += model.Missions[i].RefId + ";";
            }
        }

        return refIds;
    }
}
