using System;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;

namespace Brivatec.Sdk
{
    /// <summary>
    /// One player's session: owns the ModelManager, which loads, migrates, saves and runs
    /// commands on the models, and the ContentManager that holds the content the session
    /// consumed. Built by the game's IGameEntryPoint.CreateSession.
    /// </summary>
    public class GameManager : IGameSession
    {
        private readonly ISerializer _serializer;
        private readonly SupportViewDefinition[] _supportViewDefinitions;
        private readonly SupportSearchIndexDefinition _supportSearchIndexDefinition;
        private readonly CreateSessionContext _context;
        private Guid _publicId;

        /// <summary>
        /// A null migration service loads saved data as it is, without migrating it.
        /// </summary>
        public GameManager(ISerializer serializer, ContentDefinition[] contentDefinitions,
            SupportViewDefinition[] supportViewDefinitions, SupportSearchIndexDefinition supportSearchIndexDefinition,
            Func<PrimaryModel> createPrimaryModel, CreateSessionContext context, ModelMigrationService migrationService)
        {
            _serializer = serializer;
            _supportViewDefinitions = supportViewDefinitions;
            _supportSearchIndexDefinition = supportSearchIndexDefinition;
            _context = context;

            ContentManager = new ContentManager(contentDefinitions);
            ModelManager = new ModelManager(serializer, createPrimaryModel, ContentManager, new AnalyticsManager(),
                null, migrationService);
        }

        public ModelManager ModelManager { get; private set; }

        public ContentManager ContentManager { get; private set; }

        public PrimaryModel Primary
        {
            get { return ModelManager.Primary; }
        }

        /// <summary>
        /// Must come before any command runs and before CreateSharedModelManager: commands and
        /// shared models act as this player.
        /// </summary>
        public void SetPublicId(Guid publicId)
        {
            _publicId = publicId;
            ModelManager.SetPublicId(publicId);
        }

        /// <summary>
        /// A null id loads the primary model (empty data creates a new one); any other id loads
        /// the dynamic model with that RefId. Returns the migrated data to store, or null.
        /// </summary>
        public byte[] LoadModel(string id, byte[] data)
        {
            return ModelManager.LoadModel(id, data);
        }

        /// <summary>
        /// Runs the command on the models and returns it serialized with its type, as it is sent
        /// to the server.
        /// </summary>
        public byte[] ExecuteCommand(ICommandExecutionContext2 context, ModelCommand command)
        {
            return ModelManager.ExecuteCommand(context, command);
        }

        /// <summary>
        /// Runs a command that arrives serialized, as the server does; trusted commands are refused.
        /// </summary>
        public void ExecuteCommand(ICommandExecutionContext context, long time, byte[] data)
        {
            ModelManager.ExecuteCommand((ICommandExecutionContext2)context, new ArraySegment<byte>(data));
        }

        public void Save(ISaveContext context)
        {
            ModelManager.SaveModels(context);
        }

        /// <summary>
        /// Takes the downloaded bytes of the transaction from the content service and stores them,
        /// read by the definition of their type, under the path.
        /// </summary>
        public void ConsumeContent(ICommandExecutionContext context, Guid transactionId, string definitionType, string path)
        {
            ContentManager.ConsumeContent(definitionType, path, context.ContentService.GetContent(transactionId));
        }

        /// <summary>
        /// The session itself when it implements the feature, otherwise null.
        /// </summary>
        public T GetFeature<T>() where T : class, IFeature
        {
            return this as T;
        }

        /// <summary>
        /// Shared models track their executed commands in the primary model, so this needs the
        /// primary model loaded.
        /// </summary>
        public ISharedModelManager CreateSharedModelManager()
        {
            return new SharedModelManager(_serializer, _publicId, Primary.HighestExecutedSharedCommand);
        }
    }
}
