/*
 * Migrates a PegasusModel from 0.9.0 to 0.10.0. It deserializes the payload, clears its Combat
 * model and serializes and packs the model again.
 */
using System;
using Brivatec.Sdk.Serializers;
using Pegasus.Model;

public class PegasusModel_0_9_0_to_0_10_0 : Brivatec.Sdk.ModelMigration.IModelMigration<PegasusModel>
{
  public System.Version[] MigratesFrom => new Version[]
  {
          new Version(0,9,0),
  };

  public System.Version MigratesTo => new Version(0, 10, 0);

  public byte[] Migrate(byte[] data, Brivatec.Sdk.IModelMigrationContext context)
  {
    var serializer = (JsonSerializer)context.Serializer;
    PegasusModel pegasus = serializer.Deserialize<PegasusModel>(serializer.ExtractPayload(data));

    // With Combat null, the next begin-mission command creates a new CombatModel because it finds
    // none.
    pegasus.Combat = null;

    context.LoggingService.Info(() => $"From 0.9.0 PegasusModel migration to 0.10.0, wiping out combat");

    return serializer.Pack(typeof(PegasusModel), serializer.Serialize(pegasus));
  }
}
