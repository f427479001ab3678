/*
 * Tracks one evidence item's map location and reward entry. RecordSnapshot writes the ref id with
 * both values. RecordChange compares the two values between copy and actual with change records
 * only. RefId is added only after a comparison has produced a record, and HasObject and HashCode
 * both use RefId.
 */
using System;
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

public class EvidenceItemModelAnalytics : Analyzable<EvidenceItemModel>
{
    public EvidenceItemModelAnalytics(EvidenceItemModel o) : base(o)
    {
    }

    protected override EvidenceItemModel GetCopy(EvidenceItemModel o)
    {
        return new EvidenceItemModel
        {
            RefId = o.RefId,
            MapLocationId = o.MapLocationId,
            RewardEntryId = o.RewardEntryId
        };
    }

    /// <summary>
    /// Uses the RefId that HasObject compares, so matching items share a hash.
    /// </summary>
    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(EvidenceItemModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("EvidenceItem_RefId", actual.RefId);
        recordable.RecordField("EvidenceItem_MapLocationId", actual.MapLocationId);
        recordable.RecordField("EvidenceItem_RewardEntryId", actual.RewardEntryId);
    }

    protected override void RecordChange()
    {
        // Only MapLocationId and RewardEntryId are compared, because RefId serves as the identity
        // written below.
        recordable.RecordChange("EvidenceItem_MapLocationId", copy.MapLocationId, actual.MapLocationId);        
        recordable.RecordChange("EvidenceItem_RewardEntryId", copy.RewardEntryId, actual.RewardEntryId);        
        
        if (recordable.HasRecords)
        {
            recordable.RecordField("EvidenceItem_RefId", actual.RefId);
        }
    }
    
}
