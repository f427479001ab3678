/*
 * Tracks a SettingsModel for analytics: RecordSnapshot writes RefId, CurrentLanguage, Effects and
 * Music, and RecordChange passes the old value from copy and the new one from actual for the three
 * settings. GetCopy copies all four fields, and RefId serves as both the hash and the match key.
 */
using System;
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

public class SettingsModelAnalytics : Analyzable<SettingsModel>
{
    public SettingsModelAnalytics(SettingsModel o) : base(o)
    {
    }

    protected override SettingsModel GetCopy(SettingsModel o)
    {
        return new SettingsModel
        {
            RefId = o.RefId, CurrentLanguage = o.CurrentLanguage, Effects = o.Effects, Music = o.Music
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(SettingsModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Settings_RefId", actual.RefId);
        recordable.RecordField("Settings_CurrentLanguage", actual.CurrentLanguage);
        recordable.RecordField("Settings_Effects", actual.Effects);
        recordable.RecordField("Settings_Music", actual.Music);
    }

    /// <summary>
    /// RefId is not compared; it is added only once HasRecords is true, so change records are
    /// tagged with the settings' RefId.
    /// </summary>
    protected override void RecordChange()
    {
        recordable.RecordChange("Settings_CurrentLanguage", copy.CurrentLanguage, actual.CurrentLanguage);
        recordable.RecordChange("Settings_Effects", copy.Effects, actual.Effects);
        recordable.RecordChange("Settings_Music", copy.Music, actual.Music);

        if (recordable.HasRecords)
        {
            recordable.RecordField("Settings_RefId", actual.RefId);
        }
    }
}
