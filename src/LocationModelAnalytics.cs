/*
 * Tracks the current location and which characters are present there. The characters are listed as
 * a ';'-joined string of their PlayerIds. GetCopy rebuilds the Characters dictionary so the
 * baseline has its own key/value set. RecordChange compares location id and the PlayerId string
 * between copy and actual, then adds RefId only if either comparison produced a record.
 */
using System.Linq;
using Brivatec.Sdk.Analytics;
using Pegasus.Model;

public class LocationModelAnalytics : Analyzable<LocationModel>
{
    public LocationModelAnalytics(LocationModel o) : base(o)
    {
    }

    /// <summary>
    /// ToDictionary creates a new dictionary with the same keys and values, and leaves Characters
    /// null when the source is null.
    /// </summary>
    protected override LocationModel GetCopy(LocationModel o)
    {
        return new LocationModel
        {
            RefId = o.RefId,
            CurrentLocationId = o.CurrentLocationId,
            Characters = o.Characters?.ToDictionary(kv => kv.Key, kv => kv.Value)
        };
    }

    protected override int HashCode()
    {
        return (int) actual.RefId;
    }

    protected override bool HasObject(LocationModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("Location_RefId", actual.RefId);
        recordable.RecordField("Location_CurrentLocationId", actual.CurrentLocationId);
        recordable.RecordField("Location_Character_PlayerIds", GetPlayerIds(actual));
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("Location_CurrentLocationId", copy.CurrentLocationId, actual.CurrentLocationId);
        // The PlayerId string changes when a character is added or removed.
        recordable.RecordChange("Location_Character_PlayerIds", GetPlayerIds(copy), GetPlayerIds(actual));

        if (recordable.HasRecords)
        {
            recordable.RecordField("Location_RefId", actual.RefId);
        }
    }

    /// <summary>
    /// Appends each entry's PlayerId followed by ';', so entries with PlayerIds 7 and 8 give
    /// "7;8;". Characters and every value in it must be non-null.
    /// </summary>
    private string GetPlayerIds(LocationModel model)
    {
        string playerIds = string.Empty;
        foreach (var character in model.Characters)
        {
            playerIds += character.Value.PlayerId + ";";
        }

        return playerIds;
    }
}
