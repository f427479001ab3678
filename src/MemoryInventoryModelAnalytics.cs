/*
 * Tracks which memories an inventory holds, as a ';'-joined string of memory ref ids. GetCopy
 * rebuilds the Inventory list with ToList and keeps Capacity and MaxCapacity. The snapshot writes
 * RefId and the id string, and RecordChange compares that string between copy and actual. RefId is
 * appended only when the comparison produced a record, and HasObject and HashCode key on RefId.
 */
using System.Linq;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class MemoryInventoryModelAnalytics : Analyzable<MemoryInventoryModel>
{
    public MemoryInventoryModelAnalytics(MemoryInventoryModel o) : base(o)
    {
    }

    /// <summary>
    /// ToList yields null for a null Inventory, but GetMemoryRefIds reads Count, so Inventory must
    /// be non-null on both models.
    /// </summary>
    protected override MemoryInventoryModel GetCopy(MemoryInventoryModel o)
    {
        return new MemoryInventoryModel
        {
            RefId = o.RefId,
            Capacity = o.Capacity,
            MaxCapacity = o.MaxCapacity,
            Inventory = o.Inventory?.ToList()
        };
    }

    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(MemoryInventoryModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("MemoryInventory_RefId", actual.RefId);
        recordable.RecordField("MemoryInventory_Memory_RefIds", GetMemoryRefIds(actual));
    }

    protected override void RecordChange()
    {
        // Inventory is copied into its own list, so adds and removes made in place to the live list
        // produce different strings.
        recordable.RecordChange("MemoryInventory_Memory_RefIds", GetMemoryRefIds(copy), GetMemoryRefIds(actual));
        // RefId is added only when the id strings differed enough for the recordable to log a
        // record.
        if (recordable.HasRecords)
        {
            recordable.RecordField("MemoryInventory_RefId", actual.RefId);
        }
    }

    /// <summary>
    /// Joins each non-null entry's RefId with a trailing ';', in list order. Inventory [RefId 3,
    /// null, RefId 7] gives "3;7;".
    /// </summary>
    private string GetMemoryRefIds(MemoryInventoryModel model)
    {
        string refIds = string.Empty;
        for (int i = 0; i < model.Inventory.Count; i++)
        {
            if (model.Inventory[i] != null)
            {
                refIds += model.Inventory[i].RefId + ";";
            }
        }

        return refIds;
    }
}
