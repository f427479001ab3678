/*
 * Migrates a PlayerModel saved at 0.0.0, 0.6.0, 0.7.0, 0.8.0 or 0.9.0 to 0.11.0. The JSON payload
 * is deserialized and the player character id is replaced when it equals the old id. The model is
 * then serialized and packed again.
 */
using System;
using Brivatec.Sdk.Serializers;
using Pegasus.Model;

public class PlayerModel_0_0_0_to_0_11_0 : Brivatec.Sdk.ModelMigration.IModelMigration<PlayerModel>
{
  private const String c_oldCharacterId = "0073_Character_Trixie";
  private const String c_newCharacterId = "0159_Character_TrixieDoll";

  public System.Version[] MigratesFrom { get { return new System.Version[] { new System.Version(0, 0, 0), new System.Version(0, 6, 0), new System.Version(0, 7, 0), new System.Version(0, 8, 0), new System.Version(0, 9, 0) }; } }
  public System.Version MigratesTo { get { return new System.Version(0, 11, 0); } }

  public byte[] Migrate(byte[] data, Brivatec.Sdk.IModelMigrationContext context)
  {
    Brivatec.Sdk.Serializers.JsonSerializer serializer = (Brivatec.Sdk.Serializers.JsonSerializer)context.Serializer;
    var model = serializer.Deserialize<PlayerModel>(serializer.ExtractPayload(data));

    // Only an exact, case-sensitive match is replaced; any other id passes through unchanged, and
    // the log line is written either way.
    if (model.PlayerCharacterId == c_oldCharacterId)
    {
      model.PlayerCharacterId = c_newCharacterId;
    }

    context.LoggingService.Info(() => $"PlayerModel migration 0.0.0 -> 0.11.0, changing character ID from '{c_oldCharacterId}' to '{c_newCharacterId}'");

    return serializer.Pack(typeof(PlayerModel), serializer.Serialize(model));
  }
}
