using System;
using System.Collections.Generic;
using Brivatec.Sdk.Serializers;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Holds one context per loaded shared model, keyed by id. Watermarks are written into the
    /// dictionary passed to the constructor.
    /// </summary>
    public class SharedModelManager : IClientSharedModelManager, ISharedModelManager2, ISharedModelManager {
        private Guid _publicId;
        private readonly ISerializer _serializer;
        private readonly SequenceTracker _sequenceTracker;

        private readonly Dictionary<Guid, SharedCommandContext> _contexts = new Dictionary<Guid, SharedCommandContext>();
        private readonly Dictionary<SharedModel, SharedCommandExecutedDelegate> _onExecuted = new Dictionary<SharedModel, SharedCommandExecutedDelegate>();

        public SharedModelManager(ISerializer serializer, Guid publicId, Dictionary<Guid, long> highestExecutedSequences)
        {
            _serializer = serializer;
            _publicId = publicId;
            // The tracker keeps this dictionary itself, so the caller sees every update.
            _sequenceTracker = new SequenceTracker(highestExecutedSequences);
        }

        public ILoadSharedModelResult LoadModel(ILoadSharedModelDescription description)
        {
            Guid id;
            try {
                // Ids that are not GUID strings are rejected.
                id = new Guid(description.Id);
            } catch {
                throw new SdkException("Unable to support shared model not using GUID as id");
            }

            // Loading an id that is already loaded keeps the existing model and still echoes the
            // given data.
            if (!_contexts.ContainsKey(id)) {
                var data = new byte[description.Data.Count];
                Buffer.BlockCopy(description.Data.Array, description.Data.Offset, data, 0, data.Length);
                SharedModel model = _serializer.DeserializeWithType<SharedModel>(data);
                _contexts.Add(id, new SharedCommandContext(_publicId, id, model, _sequenceTracker.StartTracking(id, description.Sequence), _serializer));
            }

            return new LoadSharedModelResult() {Data = description.Data};
        }
		
        public void LoadModel(Guid id, byte[] data)
        {
            SharedModel model = _serializer.DeserializeWithType<SharedModel>(data);
            // Deserialization runs before the duplicate check, so a second load still pays for it
            // before throwing.
            if (_contexts.ContainsKey(id)) {
                throw new Exception($"Already loaded {id} {model.GetType()}");
            }
            // Starts at 0, so any command from this client with a positive sequence runs its
            // effects.
            _contexts.Add(id, new SharedCommandContext(_publicId, id, model, 0, _serializer));
        }

        public bool Authorize(Guid id, ICommandExecutionContext context)
        {
            // Throws KeyNotFoundException if the id is not loaded. A model that refuses this
            // player is dropped, so later commands for it are logged as not loaded.
            if (!_contexts[id].SharedModel.Authorize(_publicId)) {
                _contexts.Remove(id);
                return false;
            }
			
            return true;
        }

        public void ExecuteCommand(Guid id, Guid senderId, byte[] data, ICommandExecutionContext context)
        {
            ISharedCommand command = null;
            try {
                command = _serializer.DeserializeWithType<ISharedCommand>(data);
                if (!_contexts.ContainsKey(id)) {
                    throw new Exception($"SharedModel {id} not loaded for executing {command.GetType()}");
                }
				
                var ctx = _contexts[id];
                // If the context lacks ICommandExecutionContext2, the cast throws and the catch
                // below logs it.
                ctx.BrivatecContext = (ICommandExecutionContext2) context;
                ctx.SenderId = senderId;
                command.Execute(ctx);
                ctx.PostExecute();

                // Runs after PostExecute so the tracker receives the watermark this command may
                // have raised.
                _sequenceTracker.Update(id, ctx.HighestExecutedSequence);

                SharedCommandExecutedDelegate onExecuted;
                if (_onExecuted.TryGetValue(ctx.SharedModel, out onExecuted) && onExecuted != null) {
                    onExecuted.Invoke(senderId, command);
                }
            } catch (Exception ex) {
                context.LoggingService.Error(
                    () => $"Uncaught exception while executing shared command type {(command == null ? "<unknown>" : command.GetType().FullName)} id={id} senderId={senderId}: {ex.ToString()}");
            }
        }

        public void RegisterOnSharedCommandExecuted(SharedModel sharedModel, SharedCommandExecutedDelegate onExecuted)
        {
            if (_onExecuted.ContainsKey(sharedModel)) {
                // Delegates are combined, so a handler registered twice is called twice.
                _onExecuted[sharedModel] += onExecuted;
            } else {
                _onExecuted.Add(sharedModel, onExecuted);
            }
        }
        
        public void UnregisterOnSharedCommandExecuted(SharedModel sharedModel, SharedCommandExecutedDelegate onExecuted)
        {
            if (!_onExecuted.ContainsKey(sharedModel)) {
                return;
            }
            
            _onExecuted[sharedModel] -= onExecuted;
        }

        public void UnloadModel(Guid id)
        {
            SharedCommandContext ctx = null;
            if(!_contexts.TryGetValue(id, out ctx)) {
                return;
            }
            // Drops every handler registered for this model, not just one.
            _onExecuted.Remove(ctx.SharedModel);
            _contexts.Remove(id);
        }

        public bool IsLoaded(Guid id)
        {
            return _contexts.ContainsKey(id);
        }

        public T GetModel<T>(Guid id) where T : SharedModel
        {
            return (T) _contexts[id].SharedModel;
        }

        public byte[] GetData(Guid id)
        {
            return _serializer.SerializeWithType(_contexts[id].SharedModel);
        }

        private sealed class LoadSharedModelResult : ILoadSharedModelResult
        {
            public ArraySegment<byte> Data { get; set; }
        }

        private sealed class SequenceTracker {
            private readonly Dictionary<Guid, long> _highestExecutedSequences;

            public SequenceTracker(Dictionary<Guid, long> highestExecutedSequences) {
                _highestExecutedSequences = highestExecutedSequences;
            }

            /// <summary>
            /// If the stored value is at or below the server sequence, it is removed, since the
            /// server has caught up, and returned. For example, stored 8 with server 10 returns 8.
            /// Stored 12 with server 10 keeps 12 and returns 12. If nothing is stored, it returns
            /// 0.
            /// </summary>
            public long StartTracking(Guid id, long sequence) {
                // In case we stored a shared model locally
                // The highestExecutedSequences is automatically updated by the shared command manager when executing commands.
                // Until we unload the shared model (and stop listening)
                if (_highestExecutedSequences.TryGetValue(id, out long minSequence) && 
                    minSequence <= sequence) {
                    _highestExecutedSequences.Remove(id);
                }
                return minSequence;
            }

            public void Update(Guid id, long sequence) {
                _highestExecutedSequences.TryGetValue(id, out long currentSequence);
                // Never lowers a stored watermark.
                _highestExecutedSequences[id] = System.Math.Max(sequence, currentSequence);
            }
        }
    }
}
