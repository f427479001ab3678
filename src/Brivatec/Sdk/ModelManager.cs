using System;
using System.Collections.Generic;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Newtonsoft.Json;

namespace Brivatec.Sdk
{
	/// <summary>
	/// Keeps every registered model by RefId and every dynamic reference by RefId; commands reach
	/// models only through these tables.
	/// </summary>
	public class ModelManager : IModelManager
	{
		private readonly ISerializer _serializer;
		private ModelCommandContext _commandContext;
		private ContentManager _contentManager;
		private AnalyticsManager _analyticsManager;
		/// <summary>
		/// Holds at most one inbox payload, queued during a command and run after that command
		/// finishes.
		/// </summary>
		private byte[] _pendingInboxCommand;
		private IModelMigrationService _modelMigrationService;
		private Func<PrimaryModel> _createPrimaryModel;

		public event CommandExecutedDelegate OnCommandExecuted = c => { };

		/// <summary>
		/// RefIds must be unique: Dictionary.Add throws if a model is registered twice with the
		/// same RefId.
		/// </summary>
		private Dictionary<long, Model> _models = new Dictionary<long, Model>();
		private Dictionary<long, ModelRef> _dynamicRefs = new Dictionary<long, ModelRef>();

		public ModelManager(ISerializer serializer, Func<PrimaryModel> createPrimaryModel, ContentManager contentManager, AnalyticsManager analyticsManager, string currentModelVersion, IModelMigrationService modelMigrationService)
		{
			_serializer = serializer;
			_contentManager = contentManager;
			_analyticsManager = analyticsManager;
			_modelMigrationService = modelMigrationService;
			_createPrimaryModel = createPrimaryModel;
		}

		public PrimaryModel Primary { get; private set; }

		public void SetPublicId(Guid publicId)
		{
			_commandContext = new ModelCommandContext(publicId, _contentManager, _analyticsManager, this, _serializer);
			_analyticsManager.Context = _commandContext;
		}

		/// <summary>
		/// Primary must be set before registering any model without a RefId, because new ids come
		/// from Primary.RunningRefId.
		/// </summary>
		private void RegisterModel(Model model)
		{
			if (model.RefId == 0)
			{
				// Pre-increment means the first id handed out is 1, so 0 keeps meaning "not yet
				// assigned".
				model.RefId = ++Primary.RunningRefId;
			}

			_models.Add(model.RefId, model);

			var dynamicRefs = model.GetDynamicRefs();
			foreach (var dynamicRef in dynamicRefs)
			{
				if (dynamicRef != null)
				{
					_dynamicRefs.Add(dynamicRef.RefId, dynamicRef);
				}
			}

			// Register analysable object with the analytics manager
			if (model is IAnalyzable analyzable)
			{
				_analyticsManager.RegisterAnalyzable(analyzable, null);
			}

			// Recursively register all child models within parent models
			var childModels = model.GetModels();
			// Children are registered after the parent, depth first; a child already registered
			// throws from Add.
			foreach (var childModel in childModels)
			{
				if (childModel != null)
				{
					RegisterModel(childModel);
				}
			}
		}

		public T Create<T>() where T : Model, new()
		{
			var model = new T();
			RegisterModel(model);
			return model;
		}

		public ModelRef<T> CreateRef<T>() where T : Model, new()
		{
			var obj = new T();
			RegisterModel(obj);
			var modelRef = new ModelRef<T>(obj);
			// The ref is recorded so SaveModels writes this model as its own entry keyed by RefId.
			_dynamicRefs.Add(modelRef.RefId, modelRef);
			return modelRef;
		}

		public void SubscribeInbox()
		{
			_commandContext.BrivatecContext.InboxService.Subscribe();
		}

		public void ExecuteInboxCommand()
		{
			if (_pendingInboxCommand == null)
			{
				// Only fetched here; the payload is executed after the current command completes,
				// in ExecuteCommand.
				_pendingInboxCommand = _commandContext.BrivatecContext.InboxService.GetPayload();
			}
			else
			{
				_commandContext.BrivatecContext.LoggingService.Error(() =>
					"ExecuteInboxCommand requested while command already pending!"
				);
			}
		}

		/// <summary>
		/// In versions <= 2.3.3, on serializer only serializes to binary and
		/// doesn't keep track of the type.
		/// In 2.4.0 we store the type of the model in the envelope.
		/// 
		/// For backwards compatibilty reasons, if the envelope is 'legacy data',
		/// just load it first, deserialize it and use the type of it in
		/// the actual Load function.
		/// </summary>
		/// <param name="envelope"></param>
		private void EnsureEnvelopeHasModelType(ModelEnvelope envelope)
		{
			// Only legacy data without a type, or typed as the base PrimaryModel, is deserialized
			// to discover its real type; the payload is deserialized again later.
			if (envelope.IsLegacyData)
			{
#pragma warning disable CS0618 // Type or member is obsolete
				if (envelope.ModelType == null || envelope.ModelType == typeof(PrimaryModel))
				{
					Model model = _serializer.DeserializeWithType<Model>(envelope.Payload);
					envelope.ModelType = model.GetType();
				}
#pragma warning restore CS0618 // Type or member is obsolete
			}
		}

		private string GetCurrentDataVersion(Type modelType)
		{
			// No registered migration version is reported as "0.0.0", matching the legacy default.
			Version currentVersion = ModelMigrationService.GetCurrentModelVersion(modelType, null);
			return currentVersion != null ? currentVersion.ToString() : "0.0.0";
		}

		public ILoadModelResult LoadPrimaryModel(ILoadModelDescription description)
		{
			return LoadPrimaryModel<PrimaryModel>(description);
		}

		public ILoadModelResult LoadPrivateModel(ILoadModelDescription description)
		{
			// Copied so the envelope owns an array starting at index 0 regardless of the segment
			// offset.
			byte[] data = new byte[description.Data.Count];
			Buffer.BlockCopy(description.Data.Array, description.Data.Offset, data, 0, data.Length);
			ModelEnvelope envelope = ModelEnvelope.Load(data);

			EnsureEnvelopeHasModelType(envelope);

			bool wasMigrated = false;
			if (_modelMigrationService != null)
			{
				wasMigrated = _modelMigrationService.MigrateIfNeeded(envelope);
			}

			var model = _serializer.DeserializeWithType<Model>(envelope.Payload);

			// The ref must already be registered, normally via the primary model's GetDynamicRefs;
			// an unknown RefId throws KeyNotFoundException.
			var modelRef = _dynamicRefs[model.RefId];
			modelRef.Attach(model);

			RegisterModel(model);

			if (wasMigrated)
			{
				// Returning the re-saved envelope lets the caller persist migrated data;
				// unmigrated loads return the original bytes unchanged.
				byte[] migratedData = envelope.Save();
				return new PrivateLoadModelResult() { Data = new ArraySegment<byte>(migratedData) };
			}
			return new PrivateLoadModelResult() { Data = description.Data };
		}

		public ILoadModelResult LoadPrimaryModel<P>(ILoadModelDescription description) where P : PrimaryModel, new()
		{
			// 1.1 client always pass empty primary model data
			// Allow for loading empty primary models in 1.2 clients, with no saved primary model
			if (description.Data.Count < 1)
			{
				// With no saved data a fresh primary model is built, registered, and returned
				// already wrapped so it can be persisted at the current version.
				Primary = _createPrimaryModel();
				RegisterModel(Primary);
				var type = Primary.GetType();
				byte[] data = ModelEnvelope.Save(type, GetCurrentDataVersion(type), _serializer.SerializeWithType(Primary));
				return new PrivateLoadModelResult() { Data = new ArraySegment<byte>(data) };
			}

			byte[] buffer = new byte[description.Data.Count];
			Buffer.BlockCopy(description.Data.Array, description.Data.Offset, buffer, 0, buffer.Length);

			// This is a bit icky and need another mechanism of explicitly specifying a type other
			// than calling load on that type, this is so we can load a type other than the original
			// saved game service primary model.
			ModelEnvelope envelope = ModelEnvelope.Load(buffer, typeof(P));
			EnsureEnvelopeHasModelType(envelope);

			bool wasMigrated = false;
			if (_modelMigrationService != null)
			{
				wasMigrated = _modelMigrationService.MigrateIfNeeded(envelope);
			}

			// This isn't ideal, deserializing the model with the envelope type always makes more sense.
			Primary = _serializer.DeserializeWithType<P>(envelope.Payload) as PrimaryModel;
			RegisterModel(Primary);

			if (wasMigrated)
			{
				byte[] migratedData = envelope.Save();
				return new PrivateLoadModelResult() { Data = new ArraySegment<byte>(migratedData) };
			}
			return new PrivateLoadModelResult() { Data = description.Data };
		}

		public byte[] LoadModel(string id, byte[] data)
		{
			// A null id means the primary model.
			if (id == null)
			{
				return LoadPrimaryModel<PrimaryModel>(data);
			}
			ModelEnvelope envelope = ModelEnvelope.Load(data);
			EnsureEnvelopeHasModelType(envelope);

			bool wasMigrated = false;
			if (_modelMigrationService != null)
			{
				wasMigrated = _modelMigrationService.MigrateIfNeeded(envelope);
			}

			var model = _serializer.DeserializeWithType<Model>(envelope.Payload);

			var modelRef = _dynamicRefs[model.RefId];
			modelRef.Attach(model);

			RegisterModel(model);

			// Null means nothing changed and the stored data can stay as is.
			byte[] migratedData = wasMigrated ? envelope.Save() : null;
			return migratedData;
		}

		public byte[] LoadPrimaryModel<P>(byte[] data) where P : PrimaryModel, new()
		{
			// 1.1 client always pass empty primary model data
			// Allow for loading empty primary models in 1.2 clients, with no saved primary model
			if (data.Length == 0)
			{
				Primary = _createPrimaryModel();
				RegisterModel(Primary);
				var type = Primary.GetType();
				return ModelEnvelope.Save(type, GetCurrentDataVersion(type), _serializer.SerializeWithType(Primary));
			}

			// This is a bit icky and need another mechanism of explicitly specifying a type other
			// than calling load on that type, this is so we can load a type other than the original
			// saved game service primary model.
			ModelEnvelope envelope = ModelEnvelope.Load(data, typeof(P));
			EnsureEnvelopeHasModelType(envelope);

			bool wasMigrated = false;
			if (_modelMigrationService != null)
			{
				wasMigrated = _modelMigrationService.MigrateIfNeeded(envelope);
			}

			// This isn't ideal, deserializing the model with the envelope type always makes more sense.
			Primary = _serializer.DeserializeWithType<P>(envelope.Payload);
			RegisterModel(Primary);
			
			byte[] migratedData = wasMigrated ? envelope.Save() : null;
			return migratedData;
		}

		/// <summary>
		/// The primary model is written first without a key; each dynamic model with an attached
		/// object is written under its RefId as a string.
		/// </summary>
		public void SaveModels(ISaveContext context)
		{
			// Serialize primary model
			var primaryModelType = Primary.GetType();
			string primaryModelVersion = GetCurrentDataVersion(primaryModelType);
			byte[] serializedPrimaryModel = ModelEnvelope.Save(primaryModelType, primaryModelVersion, _serializer.SerializeWithType(Primary));
			context.SaveModel(serializedPrimaryModel);
			context.LoggingService.Trace(() => "Saved primary model of type " + Primary.GetType().FullName + ", data version " + primaryModelVersion);

			foreach (var modelRef in _dynamicRefs.Values)
			{
				var model = modelRef.GetObject();
				// Refs with no attached object are skipped and their data is not written.
				if (model != null)
				{
					// Serialize dynamic model
					var type = model.GetType();
					string submodelVersion = GetCurrentDataVersion(type);
					byte[] serializedModelObject = ModelEnvelope.Save(type, submodelVersion, _serializer.SerializeWithType(model));
					context.SaveModel(modelRef.RefId.ToString(), serializedModelObject);
					context.LoggingService.Trace(() => "Saved dynamic model " + modelRef.RefId + " of type " + model.GetType().FullName + ", data version " + submodelVersion);
				}
			}
			context.LoggingService.Trace(() => "SaveModels completed");
		}

		public void ExecuteCommand(ICommandExecutionContext2 context, ArraySegment<byte> data, bool allowTrusted = false)
		{
			byte[] bytes = new byte[data.Count];
			Buffer.BlockCopy(data.Array, data.Offset, bytes, 0, data.Count);
			// Copied out of the segment because the serializer takes a whole array.
			var command = _serializer.DeserializeWithType<ModelCommand>(bytes);
			if (command == null)
				throw new SdkSerializerException("Unable to deserialize command");

			// Trusted commands are only accepted when they come through the inbox path, which
			// passes allowTrusted.
			if (!allowTrusted && command is TrustedCommand)
				throw new InvalidOperationException($"Client trying to execute TrustedCommand {command.GetType()}");

			var commandType = command.GetType().Name;
			try
			{
				// Refs are attached before execution so the command sees the live registered
				// models; a RefId not in the model table throws KeyNotFoundException.
				AttachModelRefs(command);
				_analyticsManager.RecordCommandInfo(commandType);

				//Apply command on server
				_commandContext.BrivatecContext = context;
				_commandContext.Time = context.Time;
				command.Execute(_commandContext);

				OnCommandExecuted(command);
			}
			catch (Exception ex)
			{
				_analyticsManager.RecordCommandFailure(ex.Message);
				// The original exception is kept as the inner exception; analytics events are
				// still sent by the finally block.
				throw new SdkException("ExecuteCommand failed. commandType: " + commandType, ex);
			}
			finally
			{
				_analyticsManager.SendEvents();
			}

			// Very limited reentrancy here: inbox commands execute after the game command
			// that queued them, but after that any new inbox commands are postponed until
			// the command execution infrastructure spins the ModelManager again.
			if (_pendingInboxCommand != null)
				ExecutePendingInboxCommand(context);
		}

		private void ExecutePendingInboxCommand(ICommandExecutionContext2 context)
		{
			try
			{
				BrivatecMessageReader reader = new BrivatecMessageReader(_pendingInboxCommand);
				// Cleared before running so a command queued by the inbox command itself is not
				// lost and is taken on the next pass.
				_pendingInboxCommand = null;
				var msgType = (InboxMessageType) reader.ReadByte();
				switch (msgType)
				{
					case InboxMessageType.TrustedCommand:
						var bytes = reader.ReadBytes();
						ExecuteCommand(context, bytes, allowTrusted: true);
						break;
					case InboxMessageType.SupportCommand:
						ExecuteSupportCommand(context, reader);
						break;
					default:
						throw new SdkException("Unknown InboxMessageType " + msgType);
				}
			}
			catch (Exception ex)
			{
				context.LoggingService.Error(() =>
					string.Format("Uncaught exception while executing inbox command: {0}", ex)
				);
			}
		}

		private void ExecuteSupportCommand(ICommandExecutionContext2 context, BrivatecMessageReader reader)
		{
			// The support payload is read in order: id, type name, then the command as JSON.
			Guid id = reader.ReadGuid();

			string typeName = reader.ReadString();
			Type type = SdkTypeResolver.Resolve(typeName);
			if (type == null)
				throw new SdkException($"Unknown support command type {typeName}");
			string jsonCommand = reader.ReadString();
			// The JSON is deserialized to the resolved type and re-serialized with the regular
			// serializer so it runs through the normal ExecuteCommand path.
			SupportCommand command = (SupportCommand) JsonConvert.DeserializeObject(jsonCommand, type);

			command.SetModelRefs(this);
			command.Id = id;

			byte[] serializedCommand = _serializer.SerializeWithType(command);

			ExecuteCommand(context, new ArraySegment<byte>(serializedCommand), allowTrusted: true);
		}
		

		/// <summary>
		/// ExecuteCommand
		/// Executes the given command against the models, then runs any inbox command
		/// it queued and returns the serialized command.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="command">The command to execute</param>
		/// <returns>The serialized command</returns>
		public byte[] ExecuteCommand(ICommandExecutionContext2 context, ModelCommand command)
		{
			// Unlike the byte overload, this path does not check for TrustedCommand, record
			// analytics, or wrap exceptions.
			AttachModelRefs(command);

			//Apply command on server
			_commandContext.BrivatecContext = context;
			_commandContext.Time = context.Time;
			command.Execute(_commandContext);

			OnCommandExecuted(command);

			// Cascade to any command directly queued as a result
			if (_pendingInboxCommand != null)
				ExecutePendingInboxCommand(context);

			return _serializer.SerializeWithType(command);
		}

		private void AttachModelRefs(ModelCommand command)
		{
			var modelRefs = command.GetModelRefs();
			foreach (var modelRef in modelRefs)
			{
				if (modelRef != null)
				{
					var model = GetObject<Model>(modelRef.RefId);
					modelRef.Attach(model);
				}
			}
		}

		private T GetObject<T>(long refId) where T : Model
		{
			// Throws KeyNotFoundException for an unregistered id, and returns null when the model
			// is not of type T.
			return _models[refId] as T;
		}

		private sealed class PrivateLoadModelResult : ILoadModelResult
		{
			public PrivateLoadModelResult()
			{
			}

			public ArraySegment<byte> Data { get; set; }
		}
	}
}
