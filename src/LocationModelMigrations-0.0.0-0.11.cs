/*
 * Rewrites a saved LocationModel from version 0.0.0, 0.6.0, 0.7.0, 0.8.0 or 0.9.0 into the 0.11.0
 * form. It unpacks and deserializes the JSON payload and swaps one NPC character id for another in
 * each entry of Characters. It then logs the change and serializes and packs the model again.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

public class LocationModel_0_0_0_to_0_11_0 : Brivatec.Sdk.ModelMigration.IModelMigration<LocationModel>
{
  private const String c_oldCharacterId = "0073_Character_Trixie";
  private const String c_newCharacterId = "0159_Character_TrixieDoll";

  public System.Version[] MigratesFrom { get { return new System.Version[] { new System.Version(0, 0, 0), new System.Version(0, 6, 0), new System.Version(0, 7, 0), new System.Version(0, 8, 0), new System.Version(0, 9, 0) }; } }
  public System.Version MigratesTo { get { return new System.Version(0, 11, 0); } }

  public byte[] Migrate(byte[] data, Brivatec.Sdk.IModelMigrationContext context)
  {
    Brivatec.Sdk.Serializers.JsonSerializer serializer = (Brivatec.Sdk.Serializers.JsonSerializer)context.Serializer;
    var model = serializer.Deserialize<LocationModel>(serializer.ExtractPayload(data));

    // Only an exact match with the old id is replaced and other entries pass through untouched.
    // The log line below is written whether or not any entry matched.
    foreach (var c in model.Characters)
    {
      if (c.Value.NPCCharacterId == c_oldCharacterId)
      {
        c.Value.NPCCharacterId = c_newCharacterId;
      }
    }

    context.LoggingService.Info(() => $"LocationModel migration 0.0.0 -> 0.11.0, changing NPCCharacterIds from '{c_oldCharacterId}' to '{c_newCharacterId}'");

    return serializer.Pack(typeof(LocationModel), serializer.Serialize(model));
  }
}
