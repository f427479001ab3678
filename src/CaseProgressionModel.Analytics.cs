/*
 * Records analytics for a case progression: intel, route, status, current mission, difficulty and
 * case id. GetCopy copies these properties into a new model. RecordSnapshot writes all of them
 * with RefId, while RecordChange compares copy against actual for every field except CaseId.
 */
using System;

using Brivatec.Sdk.Analytics;

using Pegasus.Model.Missions;

public class CaseProgressionModelAnalytics : Analyzable<CaseProgressionModel>
{
    public CaseProgressionModelAnalytics(CaseProgressionModel o) : base(o) { }

    protected override CaseProgressionModel GetCopy(CaseProgressionModel o)
    {
        return new CaseProgressionModel()
        {
            RefId = o.RefId,
            Intel = o.Intel,
            Route = o.Route,
            Status = o.Status,
CurrentMissionId = o.CurrentMissionId,
            Difficulty = o.Difficulty,
            CaseId = o.CaseId
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(CaseProgressionModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("CaseProgression_RefId", actual.RefId);

        recordable.RecordField("CaseProgression_Intel", actual.Intel);
        recordable.RecordField("CaseProgression_Route", actual.Route);
        recordable.RecordField("CaseProgression_Status", actual.Status);
recordable.RecordField("CaseProgression_CurrentMissionId", actual.CurrentMissionId);
        recordable.RecordField("CaseProgression_Difficulty", actual.Difficulty);
        // The CaseId property is recorded under a CasefileId key, the same key RecordChange uses
        // for its context field.
        recordable.RecordField("CaseProgression_CasefileId", actual.CaseId);

    }

    protected override void RecordChange()
    {
        recordable.RecordChange("CaseProgression_Intel", copy.Intel, actual.Intel);
        // Intel is the only field here that also gets a delta entry besides its change entry.
        recordable.RecordDelta("CaseProgression_Intel", copy.Intel, actual.Intel);
        recordable.RecordChange("CaseProgression_Route", copy.Route, actual.Route);
        recordable.RecordChange("CaseProgression_Status", copy.Status, actual.Status);
recordable.RecordChange("CaseProgression_CurrentMissionId", copy.CurrentMissionId, actual.CurrentMissionId);
        recordable.RecordChange("CaseProgression_Difficulty", copy.Difficulty, actual.Difficulty);

        // When any record exists, RefId and CaseId are appended as context. CaseId is never
        // compared itself, so it appears only alongside other recorded changes.
        if (recordable.HasRecords)
        {
        recordable.RecordField("CaseProgression_RefId", actual.RefId);

        recordable.RecordField("CaseProgression_CasefileId", actual.CaseId);

        }
    }
}
