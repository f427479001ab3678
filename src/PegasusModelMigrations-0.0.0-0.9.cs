/*
 * Migrates a PegasusModel saved at 0.0.0, 0.6.0, 0.7.0 or 0.8.0 to 0.9.0. It ignores the stored
 * data and packs an empty JSON object instead, so all earlier state is dropped.
 */
using Brivatec.Sdk;
using System;
using System.Text;
using Brivatec.Sdk.ModelMigration;
using Pegasus.Model;

public class PegasusModel_0_0_0_to_0_9_0 : IModelMigration<PegasusModel>
{
    public Version[] MigratesFrom => new Version[]
    {
        new Version(0,0,0),
        new Version(0,6,0),
        new Version(0,7,0),
        new Version(0,8,0)
    };

    public Version MigratesTo => new Version(0, 9, 0);

    public byte[] Migrate(byte[] data, IModelMigrationContext context)
    {
        var serializer = (Brivatec.Sdk.Serializers.JsonSerializer)context.Serializer;

        context.LoggingService.Info(() => "Pre 0.9.0 primary model migration to 0.9.0, resetting primary model to null");

        // The input bytes are never read, so the result is the same for every input.
        return serializer.Pack(typeof(PegasusModel), Encoding.UTF8.GetBytes("{}"));
    }
}
