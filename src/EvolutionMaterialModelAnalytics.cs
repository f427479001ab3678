/*
 * Tracks the amount held of one evolution material. RecordSnapshot writes RefId, Id and Amount.
 * RecordChange reports Amount as both a change and a delta between copy and actual, and HasObject
 * and HashCode use RefId.
 */
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class EvolutionMaterialModelAnalytics : Analyzable<EvolutionMaterialModel>
{
    public EvolutionMaterialModelAnalytics(EvolutionMaterialModel o) : base(o)
    {
    }

    protected override EvolutionMaterialModel GetCopy(EvolutionMaterialModel o)
    {
        return new EvolutionMaterialModel()
        {
            RefId = o.RefId,
            Id = o.Id,
            Amount = o.Amount
        };
    }

    /// <summary>
    /// Derived from the RefId that HasObject compares, so matching materials share a hash.
    /// </summary>
    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(EvolutionMaterialModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("EvolutionMaterial_RefId", actual.RefId);
        recordable.RecordField("EvolutionMaterial_Id", actual.Id);
        recordable.RecordField("EvolutionMaterial_Amount", actual.Amount);
    }

    protected override void RecordChange()
    {
        // Amount is the only compared value, so Id and RefId below appear only when the amount
        // differed in a way the recordable logged.
        recordable.RecordChange("EvolutionMaterial_Amount", copy.Amount, actual.Amount);
        recordable.RecordDelta("EvolutionMaterial_Amount", copy.Amount, actual.Amount);
        
        // Identity fields follow the comparisons because they are added only once HasRecords is
        // true.
        if (recordable.HasRecords)
        {
            recordable.RecordField("EvolutionMaterial_Id", actual.Id);
            recordable.RecordField("EvolutionMaterial_RefId", actual.RefId);
        }
    }
}
