/*
 * Records analytics for a cashier: currency RefIds, reward entry ids, the reward entry count, the
 * random model's State and the random states dictionary. The helper methods flatten the lists and
 * the dictionary into semicolon-separated strings. Those strings feed both RecordSnapshot and the
 * copy-versus-actual comparison in RecordChange. RefId identifies the object and is appended to
 * change records only when some exist.
 */
using System;
using System.Linq;

using Brivatec.Sdk.Analytics;

using Pegasus.Model;

public class CashierModelAnalytics : Analyzable<CashierModel>
{
    public CashierModelAnalytics(CashierModel o) : base(o) { }

    protected override CashierModel GetCopy(CashierModel o)
    {
        // ToList and ToDictionary give the copy its own collections, so later adds or removals on
        // the live model don't alter it. RandomModel is assigned directly rather than rebuilt.
        return new CashierModel()
        {
            RefId = o.RefId,
            Currencies = o.Currencies.ToList(),
            RewardEntries = o.RewardEntries.ToList(),
            RewardEntryCount = o.RewardEntryCount,
            RandomModel = o.RandomModel,
            RandomStates = o.RandomStates.ToDictionary(e => e.Key, e => e.Value)
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(CashierModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Cashier_RefId", actual.RefId);

        recordable.RecordField("Cashier_Currency_RefIds", GetCurrencyRefIds(actual));
        recordable.RecordField("Cashier_RewardEntry_Ids", GetRewardEntryIds(actual));
        recordable.RecordField("Cashier_RewardEntryCount", actual.RewardEntryCount);
        recordable.RecordField("Cashier_RandomModel_State", actual.RandomModel.State);
        recordable.RecordField("Cashier_RandomStates", GetRandomStates(actual));

    }

    protected override void RecordChange()
    {
        recordable.RecordChange("Cashier_Currency_RefIds", GetCurrencyRefIds(copy), GetCurrencyRefIds(actual));
        recordable.RecordChange("Cashier_RewardEntry_Ids", GetRewardEntryIds(copy), GetRewardEntryIds(actual));
        recordable.RecordChange("Cashier_RewardEntryCount", copy.RewardEntryCount, actual.RewardEntryCount);
        recordable.RecordChange("Cashier_RandomModel_State", copy.RandomModel.State, actual.RandomModel.State);
        // The random model's State gets both a change entry and a delta entry under one key.
        recordable.RecordDelta("Cashier_RandomModel_State", copy.RandomModel.State, actual.RandomModel.State);
        recordable.RecordChange("Cashier_RandomStates", GetRandomStates(copy), GetRandomStates(actual));

        if (recordable.HasRecords)
        {
            recordable.RecordField("Cashier_RefId", actual.RefId);

        }
    }

    private string GetCurrencyRefIds(CashierModel model)
    {
        var result = string.Empty;

        // Null currencies are skipped, so RefIds [5, null, 7] give "5;7;". An empty list gives an
        // empty string.
        for (int i = 0; i < model.Currencies.Count; i++)
        {
            if (model.Currencies[i] != null)
            {
                result += model.Currencies[i].RefId + ";";
            }
        }

        return result;
    }

    private string GetRewardEntryIds(CashierModel model)
    {
        var result = string.Empty;

        // Same format as GetCurrencyRefIds, using each non-null entry's Id instead of a RefId.
        for (int i = 0; i < model.RewardEntries.Count; i++)
        {
            if (model.RewardEntries[i] != null)
            {
                result += model.RewardEntries[i].Id + ";";
            }
        }

        return result;
    }
    
    private string GetRandomStates(CashierModel model)
    {
        var result = string.Empty;

        // Each pair adds "key;value;", in the dictionary's enumeration order.
        foreach (var value in model.RandomStates)
        {
            result += value.Key + ";" + value.Value + ";";
        }

        return result;
    }
}
