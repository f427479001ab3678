namespace Brivatec.Sdk.ModelMigration
{
    public interface IModelMigrationService
    {
        /// <summary>
        /// Brings the envelope's payload up to the current version of its model type; true when
        /// it was changed.
        /// </summary>
        bool MigrateIfNeeded(ModelEnvelope envelope);
    }
}
