namespace Brivatec.Sdk.ModelMigration
{
    /// <summary>
    /// A migration for the model type T; ModelMigrationService finds migrations by this T.
    /// </summary>
    public interface IModelMigration<T> : IModelMigration
    {
    }
}
