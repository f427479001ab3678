/*
 * Supplies a logging service and a serializer to model migration code.
 */
namespace Brivatec.Sdk
{
    public interface IModelMigrationContext
    {
        ILoggingService LoggingService { get; }

        Brivatec.Sdk.Serializers.ISerializer Serializer { get; }
    }
}
