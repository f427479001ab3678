using System;

namespace Brivatec.Sdk.ModelMigration
{
    /// <summary>
    /// Upgrades the serialized data of a model from any of MigratesFrom to MigratesTo.
    /// </summary>
    public interface IModelMigration
    {
        Version[] MigratesFrom { get; }

        Version MigratesTo { get; }

        byte[] Migrate(byte[] data, IModelMigrationContext context);
    }
}
