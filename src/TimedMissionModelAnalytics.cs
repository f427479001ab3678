/*
 * Tracks the timed-mission model for analytics: its random generator's State, the RefIds of the
 * current missions, and the next spawn time. RecordChange compares copy against actual for these,
 * also sends the State pair to RecordDelta, and adds RefId only when records were produced. RefId
 * is also the hash and match key.
 */
using System;
using System.Linq;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Missions;

public class TimedMissionModelAnalytics : Analyzable<TimedMissionModel>
{
    public TimedMissionModelAnalytics(TimedMissionModel o) : base(o)
    {
    }

    /// <summary>
    /// ToList copies only the list itself; the mission objects in it are shared, so a mission whose
    /// RefId changes in place looks the same in copy and actual.
    /// </summary>
    protected override TimedMissionModel GetCopy(TimedMissionModel o)
    {
        // Random is a shared reference; CurrentMissions is copied. If Random is advanced in place,
        // copy.Random.State equals actual.Random.State and no change or delta is logged; only a
        // replaced Random object is seen.
        return new TimedMissionModel
        {
            RefId = o.RefId, Random = o.Random, CurrentMissions = o.CurrentMissions.ToList(), NextMissionSpawnTime = o.NextMissionSpawnTime
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(TimedMissionModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("TimedMission_RefId", actual.RefId);
        recordable.RecordField("TimedMission_Random_State", actual.Random.State);
        recordable.RecordField("TimedMission_CurrentMission_RefIds", GetCurrentMissionRefIds(actual));
        recordable.RecordField("TimedMission_NextMissionSpawnTime", actual.NextMissionSpawnTime);
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("TimedMission_Random_State", copy.Random.State, actual.Random.State);
        recordable.RecordDelta("TimedMission_Random_State", copy.Random.State, actual.Random.State);
        recordable.RecordChange("TimedMission_CurrentMission_RefIds", GetCurrentMissionRefIds(copy), GetCurrentMissionRefIds(actual));
        recordable.RecordChange("TimedMission_NextMissionSpawnTime", copy.NextMissionSpawnTime, actual.NextMissionSpawnTime);

        if (recordable.HasRecords)
        {
            recordable.RecordField("TimedMission_RefId", actual.RefId);
        }
    }
    
    /// <summary>
    /// Skips null missions without a slot, so a list of a mission with RefId 4, a null entry and a
    /// mission with RefId 9 gives "4;9;".
    /// </summary>
    private string GetCurrentMissionRefIds(TimedMissionModel model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.CurrentMissions.Count; i++)
        {
            if (model.CurrentMissions[i] != null)
            {
                ret += model.CurrentMissions[i].RefId + ";";
            }
        }
        
        return ret;
    }
}
