/*
 * Tracks a SoloClueMission for analytics using the same snapshot-and-compare scheme as the other
 * model trackers. GetCopy captures field values, RecordSnapshot writes every field of actual, and
 * RecordChange passes copy/actual pairs for every field except RefId. Reward lists and the three
 * opponent collections are flattened into ';'-terminated strings so each compares as one value.
 * Cost and RandomSeed are also sent to RecordDelta. RefId is the identity key and is written after
 * the comparisons only when records were produced.
 */
using System;
using Brivatec.Sdk.Analytics;
using Pegasus.Model;
using Pegasus.Model.Missions;

public class SoloClueMissionModelAnalytics : Analyzable<SoloClueMission>
{
    public SoloClueMissionModelAnalytics(SoloClueMission o) : base(o)
    {
    }

    /// <summary>
    /// RefId is not set on the copy; only actual.RefId is read in this class. Rewards, Opponents,
    /// OpponentRarities and OpponentLevels are assigned rather than copied, so when those objects
    /// change in place, copy sees the same contents and their flattened strings match.
    /// </summary>
    protected override SoloClueMission GetCopy(SoloClueMission o)
    {
        return new SoloClueMission
        {
            Id = o.Id, MapLocationId = o.MapLocationId, ExpirationTime = o.ExpirationTime, Difficulty = o.Difficulty, RewardEntryId = o.RewardEntryId, Rewards = o.Rewards, Cost = o.Cost, CostType = o.CostType, RandomSeed = o.RandomSeed, Completed = o.Completed, Opponents = o.Opponents, OpponentRarities = o.OpponentRarities, OpponentLevels = o.OpponentLevels
        };
    }

    /// <summary>
    /// RefId is cast to int; HasObject compares the full RefId, so two missions with equal hashes
    /// are still told apart there.
    /// </summary>
    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(SoloClueMission obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("SoloClueMission_RefId", actual.RefId);
        recordable.RecordField("SoloClueMission_MapLocationId", actual.MapLocationId);
        recordable.RecordField("SoloClueMission_ExpirationTime", actual.ExpirationTime);
        recordable.RecordField("SoloClueMission_Difficulty", actual.Difficulty);
        recordable.RecordField("SoloClueMission_RewardEntryId", actual.RewardEntryId);
        recordable.RecordField("SoloClueMission_Rewards_RewardRefId", GetRewardItemRefIds(actual));
        recordable.RecordField("SoloClueMission_Rewards_RewardType", GetRewardItemTypes(actual));
        recordable.RecordField("SoloClueMission_Rewards_RewardId", GetRewardItemIds(actual));
        recordable.RecordField("SoloClueMission_Rewards_RewardAmount", GetRewardItemAmounts(actual));
        recordable.RecordField("SoloClueMission_Rewards_CurrencySource", GetRewardItemCurrencySources(actual));
        recordable.RecordField("SoloClueMission_Cost", actual.Cost);
        recordable.RecordField("SoloClueMission_CostType", actual.CostType);
        recordable.RecordField("SoloClueMission_RandomSeed", actual.RandomSeed);
        recordable.RecordField("SoloClueMission_Completed", actual.Completed);
        recordable.RecordField("SoloClueMission_Opponents", GetOpponents(actual));
        recordable.RecordField("SoloClueMission_OpponentRarities", GetOpponentRarities(actual));
        recordable.RecordField("SoloClueMission_OpponentLevels", GetOpponentLevels(actual));
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("SoloClueMission_MapLocationId", copy.MapLocationId, actual.MapLocationId);
        recordable.RecordChange("SoloClueMission_ExpirationTime", copy.ExpirationTime, actual.ExpirationTime);
        recordable.RecordChange("SoloClueMission_Difficulty", copy.Difficulty, actual.Difficulty);
        recordable.RecordChange("SoloClueMission_RewardEntryId", copy.RewardEntryId, actual.RewardEntryId);
        recordable.RecordChange("SoloClueMission_Rewards_RewardRefId", GetRewardItemRefIds(copy), GetRewardItemRefIds(actual));
        recordable.RecordChange("SoloClueMission_Rewards_RewardType", GetRewardItemTypes(copy), GetRewardItemTypes(actual));
        recordable.RecordChange("SoloClueMission_Rewards_RewardId", GetRewardItemIds(copy), GetRewardItemIds(actual));
        recordable.RecordChange("SoloClueMission_Rewards_RewardAmount", GetRewardItemAmounts(copy), GetRewardItemAmounts(actual));
        recordable.RecordChange("SoloClueMission_Rewards_CurrencySource", GetRewardItemCurrencySources(copy), GetRewardItemCurrencySources(actual));
        recordable.RecordChange("SoloClueMission_Cost", copy.Cost, actual.Cost);
        // Cost and RandomSeed each go to RecordDelta with the same old and new values as their
        // RecordChange call.
        recordable.RecordDelta("SoloClueMission_Cost", copy.Cost, actual.Cost);
        recordable.RecordChange("SoloClueMission_CostType", copy.CostType, actual.CostType);
        recordable.RecordChange("SoloClueMission_RandomSeed", copy.RandomSeed, actual.RandomSeed);
        recordable.RecordDelta("SoloClueMission_RandomSeed", copy.RandomSeed, actual.RandomSeed);
        recordable.RecordChange("SoloClueMission_Completed", copy.Completed, actual.Completed);
        recordable.RecordChange("SoloClueMission_Opponents", GetOpponents(copy), GetOpponents(actual));
        recordable.RecordChange("SoloClueMission_OpponentRarities", GetOpponentRarities(copy), GetOpponentRarities(actual));
        recordable.RecordChange("SoloClueMission_OpponentLevels", GetOpponentLevels(copy), GetOpponentLevels(actual));

        if (recordable.HasRecords)
        {
            recordable.RecordField("SoloClueMission_RefId", actual.RefId);
        }
    }
    
    /// <summary>
    /// Emits one ';'-terminated slot per non-null reward, left empty when GetRewardRefId finds no
    /// ref id, and no slot for a null reward. Example: an XpItem reward with RefId 12 followed by a
    /// reward of another type gives "12;;".
    /// </summary>
    private string GetRewardItemRefIds(SoloClueMission model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.Rewards.Count; i++)
        {
            if (model.Rewards[i] != null)
            {
                long? refId = GetRewardRefId(model.Rewards[i]);
                ret += refId.HasValue == true ? refId.Value.ToString() : string.Empty;
                ret += ";";
            }
        }
        
        return ret;
    }
    
    /// <summary>
    /// Same lookup as in the reward-entry tracker: the RefId of the sub-item matching RewardType,
    /// or null for other types or a null sub-item.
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
    /// This and the next three builders read each reward without a null check, so a null reward
    /// throws here even though GetRewardItemRefIds skips it. Their slots line up by index with
    /// Rewards.
    /// </summary>
    private string GetRewardItemTypes(SoloClueMission model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.Rewards.Count; i++)
        {
            ret += model.Rewards[i].RewardType.ToString() + ";";
        }
        
        return ret;
    }
    
    private string GetRewardItemIds(SoloClueMission model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.Rewards.Count; i++)
        {
            ret += model.Rewards[i].RewardId + ";";
        }
        
        return ret;
    }
    
    private string GetRewardItemAmounts(SoloClueMission model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.Rewards.Count; i++)
        {
            ret += model.Rewards[i].RewardAmount + ";";
        }
        
        return ret;
    }
    
    private string GetRewardItemCurrencySources(SoloClueMission model)
    {
        string ret = string.Empty;
        for (int i = 0; i < model.Rewards.Count; i++)
        {
            ret += model.Rewards[i].CurrencySource + ";";
        }
        
        return ret;
    }
    
    /// <summary>
    /// Writes one "key,value;" pair for each element of each key's list, in the collection's
    /// enumeration order, and a key with an empty list adds nothing. Example: key 1 with list [10,
    /// 11] gives "1,10;1,11;". A null list value throws on Count.
    /// </summary>
    private string GetOpponents(SoloClueMission model)
    {
        string ret = string.Empty;
        foreach (var kvp in model.Opponents)
        {
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                ret += kvp.Key + "," + kvp.Value[i] + ";";
            }
        }
        
        return ret;
    }
    
    /// <summary>
    /// Same flattening as GetOpponents, applied to OpponentRarities.
    /// </summary>
    private string GetOpponentRarities(SoloClueMission model)
    {
        string ret = string.Empty;
        foreach (var kvp in model.OpponentRarities)
        {
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                ret += kvp.Key + "," + kvp.Value[i] + ";";
            }
        }
        
        return ret;
    }
    
    /// <summary>
    /// Same flattening as GetOpponents, applied to OpponentLevels.
    /// </summary>
    private string GetOpponentLevels(SoloClueMission model)
    {
        string ret = string.Empty;
        foreach (var kvp in model.OpponentLevels)
        {
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                ret += kvp.Key + "," + kvp.Value[i] + ";";
            }
        }
        
        return ret;
    }
}
