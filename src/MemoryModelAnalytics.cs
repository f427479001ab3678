/*
 * Tracks one memory's level, rarity and slot. RecordSnapshot writes all five copied properties.
 * RecordChange compares level, rarity and slot between copy and actual, and only level also gets a
 * delta record. Id and RefId are appended only when a comparison produced a record, and HasObject
 * and HashCode key on RefId.
 */
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class MemoryModelAnalytics : Analyzable<MemoryModel>
{
    public MemoryModelAnalytics(MemoryModel o) : base(o)
    {
    }

    protected override MemoryModel GetCopy(MemoryModel o)
    {
        return new MemoryModel
        {
            Id = o.Id,
            RefId = o.RefId,
            Slot = o.Slot,
            Level = o.Level,
            Rarity = o.Rarity
        };
    }

    /// <summary>
    /// Uses the RefId that HasObject compares, so matching memories share a hash.
    /// </summary>
    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(MemoryModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Memory_Id", actual.Id);
        recordable.RecordField("Memory_RefId", actual.RefId);
        recordable.RecordField("Memory_Level", actual.Level);
        recordable.RecordField("Memory_Rarity", actual.Rarity);
        recordable.RecordField("Memory_Slot", actual.Slot);
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("Memory_Level", copy.Level, actual.Level);
        recordable.RecordDelta("Memory_Level", copy.Level, actual.Level);

        recordable.RecordChange("Memory_Rarity", copy.Rarity, actual.Rarity);
        
        // A slot change is compared like any other value, so moving a memory between slots yields
        // a record.
        recordable.RecordChange("Memory_Slot", copy.Slot, actual.Slot);

        // Identity fields come last and only when something was recorded, so an unchanged memory
        // adds nothing.
        if (recordable.HasRecords)
        {
            recordable.RecordField("Memory_Id", actual.Id);
            recordable.RecordField("Memory_RefId", actual.RefId);
        }
    }
}
