/*
 * Records analytics for a case container and tracks only which case is current. RecordSnapshot
 * writes RefId and CurrentCaseId, and RecordChange compares the copy's CurrentCaseId with the
 * actual one. RefId is added only when that comparison produced records.
 */
using System;

using Brivatec.Sdk.Analytics;

using Pegasus.Model.Missions;

public class CaseContainerModelAnalytics : Analyzable<CaseContainerModel>
{
    public CaseContainerModelAnalytics(CaseContainerModel o) : base(o) { }

    protected override CaseContainerModel GetCopy(CaseContainerModel o)
    {
        return new CaseContainerModel()
        {
            RefId = o.RefId,
            CurrentCaseId = o.CurrentCaseId
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(CaseContainerModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("CaseContainer_RefId", actual.RefId);

        recordable.RecordField("CaseContainer_CurrentCasefileId", actual.CurrentCaseId);

    }

    protected override void RecordChange()
    {
        recordable.RecordChange("CaseContainer_CurrentCasefileId", copy.CurrentCaseId, actual.CurrentCaseId);
        // The same key gets both a change entry and a delta entry, each from the copy's value to
        // the actual value.
        recordable.RecordDelta("CaseContainer_CurrentCasefileId", copy.CurrentCaseId, actual.CurrentCaseId);

        if (recordable.HasRecords)
        {
        recordable.RecordField("CaseContainer_RefId", actual.RefId);

        }
    }
}
