/*
 * Tracks one daily dungeon mission. It records completion, the Data id, the map location and a
 * flattened string of every wave's enemies, levels and rarities. RecordChange compares each of
 * these between copy and actual with change records only, and no deltas. RefId is appended only
 * when some comparison produced a record, and HasObject and HashCode both use RefId.
 */
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Missions;

public class DailyDungeonMissionModelAnalytics : Analyzable<DailyDungeonMission>
{
    public DailyDungeonMissionModelAnalytics(DailyDungeonMission o) : base(o)
    {
    }

    /// <summary>
    /// Data and Waves are assigned directly rather than rebuilt through ToList, so no new
    /// collection is made for Waves here.
    /// </summary>
    protected override DailyDungeonMission GetCopy(DailyDungeonMission o)
    {
        return new DailyDungeonMission
        {
            RefId = o.RefId,
            IsCompleted = o.IsCompleted,
            Data = o.Data,
            Waves = o.Waves,
            MapLocationId = o.MapLocationId
        };
    }

    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(DailyDungeonMission obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("DailyDungeonMission_RefId", actual.RefId);
        recordable.RecordField("DailyDungeonMission_IsCompleted", actual.IsCompleted);
        // Data must be non-null, since its Id is read for the snapshot and, in RecordChange, on
        // both copy and actual.
        recordable.RecordField("DailyDungeonMission_Data_Id", actual.Data.Id);
        recordable.RecordField("DailyDungeonMission_Waves", GetDailyDungeonWaves(actual));
        recordable.RecordField("DailyDungeonMission_MapLocationId", actual.MapLocationId);
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("DailyDungeonMission_IsCompleted", copy.IsCompleted, actual.IsCompleted);
        recordable.RecordChange("DailyDungeonMission_Data_Id", copy.Data.Id, actual.Data.Id);
        recordable.RecordChange("DailyDungeonMission_MapLocationId", copy.MapLocationId, actual.MapLocationId);
        // Waves are compared as flattened strings, so any change in an enemy, level or rarity
        // entry changes the string.
        recordable.RecordChange("DailyDungeonMission_Waves", GetDailyDungeonWaves(copy), GetDailyDungeonWaves(actual));
        
        if (recordable.HasRecords)
        {
            recordable.RecordField("DailyDungeonMission_RefId", actual.RefId);
        }
    }

    /// <summary>
    /// For each non-null wave, appends all Enemy entries, then all Level entries, then all Rarity
    /// entries, each followed by ';'. A wave with Enemy [3,4], Level [10,12] and Rarity [1,2] gives
    /// "3;4;10;12;1;2;". Nothing marks where one wave ends, and Waves and each wave's three arrays
    /// must be non-null.
    /// </summary>
    private string GetDailyDungeonWaves(DailyDungeonMission model)
    {
        string data = string.Empty;
        for (int i = 0; i < model.Waves.Count; i++)
        {
            if (model.Waves[i] != null)
            {
                for (int j = 0; j < model.Waves[i].Enemy.Length; j++)
                {
                    data += model.Waves[i].Enemy[j] + ";";
                }

                for (int j = 0; j < model.Waves[i].Level.Length; j++)
                {
                    data += model.Waves[i].Level[j] + ";";
                }
                
                for (int j = 0; j < model.Waves[i].Rarity.Length; j++)
                {
                    data +=  model.Waves[i].Rarity[j] + ";";
                }
            }
        }

        return data;
    }
}
