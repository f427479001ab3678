/*
 * Tracks the player's name, XP, level, guild and chosen character. RecordSnapshot writes these
 * five values. RecordChange compares each of them between copy and actual, and XP and level also
 * get delta records. HasObject and HashCode read RefId from actual only.
 */
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

public class PlayerModelAnalytics : Analyzable<PlayerModel>
{
    public PlayerModelAnalytics(PlayerModel o) : base(o)
    {
    }

    /// <summary>
    /// RefId is not copied, so the baseline's RefId keeps whatever default PlayerModel gives it.
    /// HasObject and HashCode read RefId from actual, not from copy.
    /// </summary>
    protected override PlayerModel GetCopy(PlayerModel o)
    {
        return new PlayerModel
        {
            Name = o.Name,
            CurrentLevelXP = o.CurrentLevelXP,
            Level = o.Level,
            GuildId = o.GuildId,
            PlayerCharacterId = o.PlayerCharacterId
        };
    }

    /// <summary>
    /// Uses the same RefId as HasObject, so matching players share a hash.
    /// </summary>
    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(PlayerModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Player_Name", actual.Name);
        recordable.RecordField("Player_Xp", actual.CurrentLevelXP);
        recordable.RecordField("Player_Level", actual.Level);
        recordable.RecordField("Player_GuildId", actual.GuildId);
        recordable.RecordField("Player_CharacterId", actual.PlayerCharacterId);
    }

    /// <summary>
    /// No identity field is appended after these comparisons. Name is itself one of the compared
    /// values.
    /// </summary>
    protected override void RecordChange()
    {
        recordable.RecordChange("Player_Name", copy.Name, actual.Name);
        recordable.RecordChange("Player_Xp", copy.CurrentLevelXP, actual.CurrentLevelXP);
        recordable.RecordDelta("Player_Xp", copy.CurrentLevelXP, actual.CurrentLevelXP);
        recordable.RecordChange("Player_Level", copy.Level, actual.Level);
        recordable.RecordDelta("Player_Level", copy.Level, actual.Level);
        recordable.RecordChange("Player_GuildId", copy.GuildId, actual.GuildId);
        recordable.RecordChange("Player_CharacterId", copy.PlayerCharacterId, actual.PlayerCharacterId);
    }
}
