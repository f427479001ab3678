/*
 * Records analytics for a blackboard model by flattening its long, fixed-point and string
 * dictionaries into one semicolon-separated string each. GetCopy builds a detached model with new
 * dictionary instances. RecordChange passes each flattened string to recordable.RecordChange, the
 * copy's value first and the actual value second. RecordSnapshot writes the current strings as
 * plain fields, and RefId alone gives the object's identity for HashCode and HasObject.
 */
using System;
using System.Linq;

using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Math;

using Pegasus.Model;

public class BlackboardModelAnalytics : Analyzable<BlackboardModel>
{
    public BlackboardModelAnalytics(BlackboardModel o) : base(o) { }

    /// <summary>
    /// ToDictionary builds new dictionaries, so entries later added to or removed from the live
    /// model do not show up in the copy.
    /// </summary>
    protected override BlackboardModel GetCopy(BlackboardModel o)
    {
        return new BlackboardModel()
        {
            RefId = o.RefId,
            LongValues = o.LongValues.ToDictionary(e => e.Key, e => e.Value),
            FixedPointValues = o.FixedPointValues.ToDictionary(e => e.Key, e => e.Value),
            StringValues = o.StringValues.ToDictionary(e => e.Key, e => e.Value)
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(BlackboardModel obj)
    {
        // Matching uses RefId only; the dictionary contents play no part in it.
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Blackboard_RefId", actual.RefId);

        recordable.RecordField("Blackboard_LongValues", GetLongValues(actual));
        recordable.RecordField("Blackboard_FixedPointValues", GetFixedPointValues(actual));
        recordable.RecordField("Blackboard_StringValues", GetStringValues(actual));

    }

    protected override void RecordChange()
    {
        recordable.RecordChange("Blackboard_LongValues", GetLongValues(copy), GetLongValues(actual));
        recordable.RecordChange("Blackboard_FixedPointValues", GetFixedPointValues(copy), GetFixedPointValues(actual));
        recordable.RecordChange("Blackboard_StringValues", GetStringValues(copy), GetStringValues(actual));

        // RefId is written after the three change calls and only when recordable then reports
        // records, so the id travels with recorded changes instead of being written on its own.
        if (recordable.HasRecords)
        {
        recordable.RecordField("Blackboard_RefId", actual.RefId);

        }
    }

    private string GetLongValues(BlackboardModel model)
    {
        // Each entry adds "key;value;", so {a:1, b:2} becomes "a;1;b;2;" with a trailing
        // separator. An empty dictionary gives an empty string, and entries follow the
        // dictionary's enumeration order.
        var result = string.Empty;

        foreach (var longValue in model.LongValues)
        {
            result += longValue.Key + ";" + longValue.Value + ";";
        }

        return result;
    }

    private string GetFixedPointValues(BlackboardModel model)
    {
        // Same "key;value;" format as GetLongValues, with each value rendered by its own ToString.
        var result = string.Empty;

        foreach (var fixValue in model.FixedPointValues)
        {
            result += fixValue.Key + ";" + fixValue.Value + ";";
        }

        return result;
    }
    
    private string GetStringValues(BlackboardModel model)
    {
        var result = string.Empty;

        foreach (var stringValue in model.StringValues)
        {
            result += stringValue.Key + ";" + stringValue.Value + ";";
        }

        return result;
    }
}
