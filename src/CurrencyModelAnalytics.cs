/*
 * Tracks one currency balance. RecordSnapshot writes the type, value, bought amount and add
 * multiplier. RecordChange compares copy against actual for value, bought amount and multiplier.
 * Value and Bought get both a change and a delta record, and the multiplier gets a change record
 * only. Matching and hashing go by RefId.
 */
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

public class CurrencyModelAnalytics : Analyzable<CurrencyModel>
{
    public CurrencyModelAnalytics(CurrencyModel o) : base(o)
    {
    }

    protected override CurrencyModel GetCopy(CurrencyModel o)
    {
        return new CurrencyModel
        {
            Type = o.Type,
            Value = o.Value,
            Bought = o.Bought,
            Max = o.Max,
            CanOverflowOnBuyDiamonds = o.CanOverflowOnBuyDiamonds,
            MillisToRecharge = o.MillisToRecharge,
            LastRecharge = o.LastRecharge,
            AddMultiplier = o.AddMultiplier,
            LastAdded = o.LastAdded,
            RefId = o.RefId
        };
    }

    /// <summary>
    /// Derived from the same RefId that HasObject compares, so matching objects share a hash.
    /// </summary>
    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(CurrencyModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Currency_Type", actual.Type);
        recordable.RecordField("Currency_Value", actual.Value);
        recordable.RecordField("Currency_Value_Bought", actual.Bought);
        recordable.RecordField("Currency_Multiplier", actual.AddMultiplier);
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("Currency_Value", copy.Value, actual.Value);
        recordable.RecordDelta("Currency_Value", copy.Value, actual.Value);

        recordable.RecordChange("Currency_Value_Bought", copy.Bought, actual.Bought);
        recordable.RecordDelta("Currency_Value_Bought", copy.Bought, actual.Bought);

        // Both sides are cast to float so the call receives two values of one type.
        recordable.RecordChange("Currency_Multiplier", (float) copy.AddMultiplier, (float) actual.AddMultiplier);

        // Type is the only identity added here, and only when a comparison above produced a
        // record.
        if (recordable.HasRecords) recordable.RecordField("Currency_Type", actual.Type);
    }
}
