using Brivatec.Sdk.Serializers;

namespace Brivatec.Sdk.ModelMigration
{
    public class ModelMigrationContext : IModelMigrationContext
	{
		/// <summary>
		/// Bundles the serializer and logger handed to migration code.
		/// </summary>
		public ModelMigrationContext(ISerializer serializer, ILoggingService loggingService)
		{
			Serializer = serializer;
			LoggingService = loggingService;
		}

		public ILoggingService LoggingService { get; private set; }
		public ISerializer Serializer { get; private set; }
	}
}
