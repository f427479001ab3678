/*
 * Tracks one character model for analytics by holding a baseline from GetCopy next to the live
 * object in actual. RecordSnapshot writes the ids, level, XP, rarity and equipped memory ids.
 * RecordChange compares the values read through copy with those read through actual. Level and XP
 * get both a change and a delta record, while rarity and memory ids get a change record only.
 * HasObject and HashCode both key the tracker on RefId.
 */
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class CharacterModelAnalytics : Analyzable<CharacterModel>
{
    public CharacterModelAnalytics(CharacterModel o) : base(o)
    {
    }

    /// <summary>
    /// Builds a new CharacterModel by assigning each listed property from o. StatsModel,
    /// Progression and MemoryContainer are assigned as they are, and no new objects are built for
    /// their contents here.
    /// </summary>
    protected override CharacterModel GetCopy(CharacterModel o)
    {
        return new CharacterModel
        {
            Id = o.Id,
            RefId = o.RefId,
            ScrapReward = o.ScrapReward,
            ScrapRewardAmount = o.ScrapRewardAmount,
            StatsModel = o.StatsModel,
            Progression = o.Progression,
            MemoryContainer = o.MemoryContainer
        };
    }

    /// <summary>
    /// Uses the same RefId that HasObject compares, so any object HasObject accepts gives the same
    /// hash.
    /// </summary>
    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(CharacterModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Character_RefId", actual.RefId);
        recordable.RecordField("Character_Id", actual.Id);
        recordable.RecordField("Character_Level", actual.Progression.Level);
        recordable.RecordField("Character_Xp", actual.Progression.CurrentLevelXP);
        recordable.RecordField("Character_Rarity", actual.Progression.Rarity);
        recordable.RecordField("Character_Memory_RefIds", GetMemoryRefIds(actual));
    }

    protected override void RecordChange()
    {
        // Each call pairs the baseline value (copy) with the current value (actual), in that
        // order.
        recordable.RecordChange("Character_Level", copy.Progression.Level, actual.Progression.Level);
        recordable.RecordDelta("Character_Level", copy.Progression.Level, actual.Progression.Level);
        
        recordable.RecordChange("Character_Xp", copy.Progression.CurrentLevelXP, actual.Progression.CurrentLevelXP);
        recordable.RecordDelta("Character_Xp", copy.Progression.CurrentLevelXP, actual.Progression.CurrentLevelXP);
        
        recordable.RecordChange("Character_Rarity", copy.Progression.Rarity, actual.Progression.Rarity);
        
        recordable.RecordChange("Character_Memory_RefIds", GetMemoryRefIds(copy), GetMemoryRefIds(actual));
        
        // Id and RefId are appended only when a comparison above produced a record, so an
        // unchanged character adds no identity fields.
        if (recordable.HasRecords)
        {
            recordable.RecordField("Character_Id", actual.Id);
            recordable.RecordField("Character_RefId", actual.RefId);
        }
    }

    /// <summary>
    /// Joins the RefId of every non-null memory slot, each followed by ';'. Slots [RefId 5, null,
    /// RefId 9] give "5;9;", and an all-empty array gives an empty string. Empty slots leave no
    /// mark, so [5, null] and [null, 5] give the same string. MemoryContainer and its MemorySlots
    /// must be non-null.
    /// </summary>
    private string GetMemoryRefIds(CharacterModel model)
    {
        string refIds = string.Empty;
        for (int i = 0; i < model.MemoryContainer.MemorySlots.Length; i++)
        {
            if (model.MemoryContainer.MemorySlots[i] != null)
            {
                refIds += model.MemoryContainer.MemorySlots[i].RefId + ";";
            }
        }

        return refIds;
    }
}
