/*
 * Tracks a RewardEntry for analytics by keeping a field-by-field copy of it and reporting values
 * to the inherited recordable. RecordSnapshot writes every field of actual under a "RewardEntry_"
 * name. RecordChange passes each compared field as a pair, with the value from copy first and the
 * value from actual second, and then tags the records with Id. The reward item list is flattened
 * into five parallel ';'-terminated strings, one per item property, so each whole list compares as
 * a single string value. Id is the identity used by both HashCode and HasObject.
 */
using System;
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

public class RewardEntryModelAnalytics : Analyzable<RewardEntry>
{
    public RewardEntryModelAnalytics(RewardEntry o) : base(o)
    {
    }

    /// <summary>
    /// Scalar fields are copied by value, but RewardItems is assigned, so copy and actual hold the
    /// same list object. Their flattened item strings then differ only when actual.RewardItems is
    /// replaced with another list.
    /// </summary>
    protected override RewardEntry GetCopy(RewardEntry o)
    {
        return new RewardEntry
        {
            Id = o.Id, RewardItems = o.RewardItems, IsShownToPlayer = o.IsShownToPlayer, AvailableToPlayer = o.AvailableToPlayer, RewardCreationTime = o.RewardCreationTime, RewardConsumeTime = o.RewardConsumeTime, RewardSource = o.RewardSource
        };
    }

    /// <summary>
    /// Id is cast to int, so if Id is a wider type, Ids that differ only in their high bits hash
    /// alike; HasObject still compares the full Id.
    /// </summary>
    protected override int HashCode()
    {
        return (int)actual.Id;
    }

    protected override bool HasObject(RewardEntry obj)
    {
        return obj.Id == actual.Id;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("RewardEntry_Id", actual.Id);
        recordable.RecordField("RewardEntry_RewardItems_RewardRefId", GetRewardItemRefIds(actual));
        recordable.RecordField("RewardEntry_RewardItems_RewardType", GetRewardItemTypes(actual));
        recordable.RecordField("RewardEntry_RewardItems_RewardId", GetRewardItemIds(actual));
        recordable.RecordField("RewardEntry_RewardItems_RewardAmount", GetRewardItemAmounts(actual));
        recordable.RecordField("RewardEntry_RewardItems_CurrencySource", GetRewardItemCurrencySources(actual));
        recordable.RecordField("RewardEntry_IsShownToPlayer", actual.IsShownToPlayer);
        recordable.RecordField("RewardEntry_AvailableToPlayer", actual.AvailableToPlayer);
        recordable.RecordField("RewardEntry_IsConsumed", actual.IsConsumed);
        recordable.RecordField("RewardEntry_RewardCreationTime", actual.RewardCreationTime);
        recordable.RecordField("RewardEntry_RewardConsumeTime", actual.RewardConsumeTime);
        recordable.RecordField("RewardEntry_RewardSource", actual.RewardSource);
    }

    /// <summary>
    /// Id is left out of the comparisons because it is the identity key. It is written after them
    /// only when HasRecords is true, so change records carry the entry's Id, and when there are no
    /// records nothing extra is added.
    /// </summary>
    protected override void RecordChange()
    {
        recordable.RecordChange("RewardEntry_RewardItems_RewardRefId", GetRewardItemRefIds(copy), GetRewardItemRefIds(actual));
        recordable.RecordChange("RewardEntry_RewardItems_RewardType", GetRewardItemTypes(copy), GetRewardItemTypes(actual));
        recordable.RecordChange("RewardEntry_RewardItems_RewardId", GetRewardItemIds(copy), GetRewardItemIds(actual));
        recordable.RecordChange("RewardEntry_RewardItems_RewardAmount", GetRewardItemAmounts(copy), GetRewardItemAmounts(actual));
        recordable.RecordChange("RewardEntry_RewardItems_CurrencySource", GetRewardItemCurrencySources(copy), GetRewardItemCurrencySources(actual));
        recordable.RecordChange("RewardEntry_IsShownToPlayer", copy.IsShownToPlayer, actual.IsShownToPlayer);
        recordable.RecordChange("RewardEntry_AvailableToPlayer", copy.AvailableToPlayer, actual.AvailableToPlayer);
        recordable.RecordChange("RewardEntry_IsConsumed", copy.IsConsumed, actual.IsConsumed);
        recordable.RecordChange("RewardEntry_RewardCreationTime", copy.RewardCreationTime, actual.RewardCreationTime);
        recordable.RecordChange("RewardEntry_RewardConsumeTime", copy.RewardConsumeTime, actual.RewardConsumeTime);
        recordable.RecordChange("RewardEntry_RewardSource", copy.RewardSource, actual.RewardSource);

        if (recordable.HasRecords)
        {
            recordable.RecordField("RewardEntry_Id", actual.Id);
        }
    }
    
    /// <summary>
    /// Builds one slot per non-null item, made of the item's ref id (or nothing when GetRewardRefId
    /// finds none) followed by ';'. Null items are skipped and get no slot. Example: a Character
    /// item with RefId 7, then a null item, then an item whose type is outside the switch gives
    /// "7;;".
    /// </summary>
    private string GetRewardItemRefIds(RewardEntry model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.RewardItems.Count; i++)
        {
            if (model.RewardItems[i] != null)
            {
                long? refId = GetRewardRefId(model.RewardItems[i]);
                ret += refId.HasValue == true ? refId.Value.ToString() : string.Empty;
                ret += ";";
            }
        }
        
        return ret;
    }
    
    /// <summary>
    /// Reads RefId from the sub-item that matches RewardType. It returns null for any other type or
    /// when that sub-item is null, so a Memory reward with a null MemoryItem yields null even if
    /// another sub-item is set.
    /// </summary>
    private long? GetRewardRefId(RewardItem reward)
    {
        switch (reward.RewardType)
        {
            case ItemType.Character:
            {
                if (reward.CharacterItem != null)
                    return reward.CharacterItem.RefId;
                break;
            }
            case ItemType.XpItem:
            {
                if (reward.XpItemItem != null)
                    return reward.XpItemItem.RefId;
                break;
            }
            case ItemType.Memory:
            {
                if (reward.MemoryItem != null)
                    return reward.MemoryItem.RefId;
                break;
            }
            case ItemType.EvolutionMaterial:
            {
                if (reward.EvolutionItem != null)
                    return reward.EvolutionItem.RefId;
                break;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Unlike GetRewardItemRefIds, this and the next three builders read each item without a null
    /// check, so a null entry in RewardItems throws here. An empty list gives an empty string, and
    /// two items give, for example, "Character;Memory;".
    /// </summary>
    private string GetRewardItemTypes(RewardEntry model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.RewardItems.Count; i++)
        {
            ret += model.RewardItems[i].RewardType.ToString() + ";";
        }
        
        return ret;
    }
    
    private string GetRewardItemIds(RewardEntry model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.RewardItems.Count; i++)
        {
            ret += model.RewardItems[i].RewardId + ";";
        }
        
        return ret;
    }
    
    private string GetRewardItemAmounts(RewardEntry model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.RewardItems.Count; i++)
        {
            ret += model.RewardItems[i].RewardAmount + ";";
        }
        
        return ret;
    }
    
    private string GetRewardItemCurrencySources(RewardEntry model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.RewardItems.Count; i++)
        {
            ret += model.RewardItems[i].CurrencySource + ";";
        }
        
        return ret;
    }
}
