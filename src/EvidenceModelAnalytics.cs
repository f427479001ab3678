/*
 * Records which evidence items an evidence model holds, as a ';'-joined string of item ref ids.
 * The snapshot writes that string with the model's RefId. RecordChange compares the string built
 * from copy with the one built from actual and adds RefId only if that comparison produced a
 * record.
 */
using System.Linq;
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

/// <summary>
/// Tracks which evidence items the model holds. Evidences is copied into its own list, so edits made
/// in place to that list are detected.
/// </summary>
public class EvidenceModelAnalytics : Analyzable<EvidenceModel>
{
    public EvidenceModelAnalytics(EvidenceModel o) : base(o)
    {
    }

    /// <summary>
    /// Evidences?.ToList() yields null for a null source, but the id helper reads Count, so
    /// Evidences must be non-null when records are made.
    /// </summary>
    protected override EvidenceModel GetCopy(EvidenceModel o)
    {
        return new EvidenceModel()
        {
            RefId = o.RefId,
            Evidences = o.Evidences?.ToList()
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(EvidenceModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("EvidenceModel_RefId", actual.RefId);
        recordable.RecordField("EvidenceModel_EvidenceItem_RefIds", GetEvidenceItemRefIds(actual));        
    }

    protected override void RecordChange()
    {
        // A single string comparison covers adds, removals and reordering of items.
        recordable.RecordChange("EvidenceModel_EvidenceItem_RefIds", GetEvidenceItemRefIds(copy), GetEvidenceItemRefIds(actual));

        if (recordable.HasRecords)
        {
            recordable.RecordField("EvidenceModel_RefId", actual.RefId);
        }
    }

    /// <summary>
    /// Joins each non-null item's RefId with a trailing ';'. Items [RefId 4, null, RefId 6] give
    /// "4;6;", and an empty list gives an empty string.
    /// </summary>
    private string GetEvidenceItemRefIds(EvidenceModel model)
    {
        string refIds = string.Empty;
        for (int i = 0; i < model.Evidences.Count; i++)
        {
            if (model.Evidences[i] != null)
            {
                refIds += model.Evidences[i].RefId + ";";
            }
        }
        return refIds;
    }
}
