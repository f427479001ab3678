using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Brivatec.Sdk.Communication;
using Brivatec.Sdk.Extensions;
using Brivatec.Sdk.Analytics;

namespace Brivatec.Sdk
{
    public sealed class CommandPipeline : ICommandPipeline, IDisposable
    {
        private const uint _timeout = 30000;
        private const uint _sessionIdleTimeout = 300000;
        private const int _ackIncomingCommandsPeriod = 10;

        private readonly Dictionary<string, string> _sessionCreationData;


        private readonly ILoggingService _log;

        private readonly uint _heartbeatThreshold = 5000;

        private byte[] _sessionId;
        private long _sequence;
        private long _utcDelta;

        private Guid _publicId;
        private byte[] _deviceToken;

        private AccountRequest _accountRequest;

        private readonly Dictionary<long, CommandWrapper> _outgoingCommandQueue =
            new Dictionary<long, CommandWrapper>();

        private readonly Dictionary<long, byte[]> _incomingMessageQueue =
            new Dictionary<long, byte[]>();

        private Dictionary<Guid, ContentRequest> _contentRequests =
            new Dictionary<Guid, ContentRequest>();

        private readonly Dictionary<string, List<Action>> _ongoingModelLoads =
            new Dictionary<string, List<Action>>();
            
        
        private ConnectionState _connectionState;
        private long _reconnectStartTime;
        private int _reconnectAttempt;
        
        private IGameEntryPoint _game;
        private GameManager _gameManager;
        private IClientSharedModelManager _sharedModelManager;
        
        private readonly IClientCommandExecutionContext _context;
        private readonly ISaveContext _saveContext;

        private PipelineOptions _options;

        private long _lastReceivedMessageTime;
        private long _lastHandledMessageSequence;
        private long _lastSentMessageTime;
        private IClientContentService _contentService;
        private string _cdnUrlBaseAddress;
        private IClientInboxService _inboxService;
        private ICommandPipelineTransport _transport;
        private List<ICommandPipelineFilter> _filters;

        private string _authToken;

        public delegate void SharedModelDelegate(Guid id, SharedModel model);
        public event SharedModelDelegate OnSharedModel = delegate { };

        public delegate void SharedModelChanged(String id, byte[] data);
        public event SharedModelChanged OnSharedModelChanged;

        public delegate void SharedMessageDelegate(Guid brokerId, long sequence, Guid senderId, ISharedMessage message);
        public event SharedMessageDelegate OnSharedMessage = delegate { };

        public delegate void SubscribeBrokerDelegate(Guid id, long brokerSequence, long requestId);
        public event SubscribeBrokerDelegate OnSubscribeBroker = delegate { };

        public delegate void UnsubscribeBrokerDelegate(Guid id);
        public event UnsubscribeBrokerDelegate OnUnsubscribeBroker = delegate { };

        public event CommandExecutedDelegate OnCommandExecuted = delegate { };
        public event SharedCommandExecutedDelegate OnSharedCommandExecuted = delegate { };

        private Queue<ModelCommand> _executedCommands = new Queue<ModelCommand>();

        /// <summary>
        /// Handles command pipeline.
        /// </summary>
        /// <param name="transport">Pipeline transport layer.</param>
        /// <param name="log">Logging service.</param>
        public CommandPipeline(IGameEntryPoint game, string deviceOSFamily, IClientCommandExecutionContext context,
            ISaveContext saveContext, ICommandPipelineTransport transport, ILoggingService log)
        {
            _log = log;

            _game = game;
            _context = context;
            _saveContext = saveContext;

            _contentService = (IClientContentService)_context.ContentService;
            _inboxService = (IClientInboxService)_context.InboxService;

            _transport = transport;
            _transport.Setup(OnTransportData, OnTransportError);

            _sessionCreationData = new Dictionary<string, string> {
                { "DeviceOSFamily" , deviceOSFamily }
            };

            EnableAnalyticsEvents = true;
        }

        /// <summary>
        /// Time without any received message after which a reconnect starts: twice the heartbeat
        /// interval, 10000 ms.
        /// </summary>
        private uint ReconnectThreshold
        {
            get { return _heartbeatThreshold * 2; }
        }

        /// <summary>
        /// Number of reconnect tries that fit inside the overall timeout, minus one: 30000 / 10000
        /// - 1 = 2.
        /// </summary>
        private uint MaxReconnectAttempts
        {
            get { return (_timeout / ReconnectThreshold) - 1; }
        }

        static readonly byte[] _heartbeatCommand = BrivatecMessageBuilder.Command()
            .Write(PlatformCommand.Heartbeat)
            .BuildCopy();

        static readonly string[] s_protocols = new string[] { "http://", "https://", "//" };

        public long Time
        {
            // Server-aligned clock in Unix milliseconds. _utcDelta is zero until OnCreateSession
            // has read the server time.
            get { return DateTime.UtcNow.ToUnixTimeMilliseconds() - _utcDelta; }
        }

        public IContentManager ContentManager
        {
            get { return _gameManager.ContentManager; }
        }

        public Guid PublicId
        {
            get { return _publicId; }
        }

        public byte[] SessionToken
        {
            get { return _sessionId; }
        }

        public long TimeSinceLastMessage
        {
            get { return Time - _lastReceivedMessageTime; }
        }

        public bool EnableAnalyticsEvents { get; set; }

        /// <summary>
        /// Must be called while Disconnected and before CreateSession, because CreateSession and
        /// Reconnect read _options. Each call rebuilds the device fields that are sent with a new
        /// session.
        /// </summary>
        public CommandPipeline Setup(PipelineOptions options)
        {
            if (_connectionState != ConnectionState.Disconnected)
            {
                throw new InvalidOperationException(
                    "Cannot perform Setup when pipeline is initialized.\nPlease call Logout first!");
            }

            _options = options;
            _options.EnsureOptions();

            _sessionCreationData["Device"] = _options.DeviceModel;
            _sessionCreationData["DeviceOS"] = _options.DeviceOperatingSystem;
            _sessionCreationData["ConnectionType"] = _options.ConnectionType;
            _sessionCreationData["DeviceCountryCode"] = _options.DeviceCountryCode;
            _sessionCreationData["DeviceLanguage"] = _options.DeviceLanguage;
            _sessionCreationData["DeviceModel"] = _options.DeviceModel;
            _sessionCreationData["GraphicsDeviceName"] = _options.GraphicsDeviceName;
            _sessionCreationData["GraphicsMemory"] = _options.GraphicsMemory;
            _sessionCreationData["ScreenHeight"] = _options.ScreenHeight;
            _sessionCreationData["ScreenWidth"] = _options.ScreenWidth;
            _sessionCreationData["SystemMemory"] = _options.SystemMemory;

            // The advertising id is sent only when present. An earlier value stays in the
            // dictionary if a later Setup omits it.
            if (!string.IsNullOrEmpty(_options.AdvertisingIdentifier))
            {
                _sessionCreationData["AdvertisingIdentifier"] = _options.AdvertisingIdentifier;
            }

            _log.Trace(() => string.Format("Timeout {0}, Heartbeat {1}, Reconnect {2}, Reconnect attempts {3}",
                _timeout, _heartbeatThreshold, ReconnectThreshold, MaxReconnectAttempts));

            if (_filters != null)
            {
                for (int i = 0; i < _filters.Count; ++i)
                {
                    _filters[i].Setup(_options);
                }
            }

            return this;
        }

        public void AddFilter(ICommandPipelineFilter filter)
        {
            if (_filters == null)
            {
                _filters = new List<ICommandPipelineFilter>();
            }

            _filters.Add(filter);
        }

        public void RegisterOnSharedCommandExecuted(SharedModel sharedModel, SharedCommandExecutedDelegate onExecuted)
        {
            _sharedModelManager.RegisterOnSharedCommandExecuted(sharedModel, onExecuted);
        }

        public void UnregisterOnSharedCommandExecuted(SharedModel sharedModel, SharedCommandExecutedDelegate onExecuted)
        {
            _sharedModelManager.UnregisterOnSharedCommandExecuted(sharedModel, onExecuted);
        }

        public void Update()
        {
            if (_connectionState != ConnectionState.Disconnected)
            {
                CheckTimeouts();
            }
        }

        /// <summary>
        /// Starts a new session. Filters may replace the device token in order. A null token sends
        /// the device details so that the server can create an identity; a non-null token is stored
        /// for later resumes and account calls.
        /// </summary>
        public void CreateSession(byte[] deviceToken)
        {
            if (_filters != null)
            {
                for (int i = 0; i < _filters.Count; ++i)
                {
                    deviceToken = _filters[i].CreateSession(deviceToken);
                }
            }

            _lastReceivedMessageTime = Time;
            _lastSentMessageTime = _lastReceivedMessageTime;

            _reconnectAttempt = 0;
            _connectionState = ConnectionState.Connecting;
            // Clearing the session id makes the next CreateSession reply count as new rather than
            // as a duplicate; the new session numbers its messages from 1 again.
            _sessionId = null;
            _lastHandledMessageSequence = 0;
            _incomingMessageQueue.Clear();

            SendClientAnalytics("ConnectStart");


            try
            {
                using (var message = BrivatecMessageBuilder.Command())
                {
                    message.Write(PlatformCommand.CreateSession)
                        .Write(_options.GameCode)
                        .Write(_options.GameVersion)
                        .Write(deviceToken ?? new byte[0])
                        .Write(Guid.NewGuid());

                    if (deviceToken == null)
                    {
                        message.Write(_sessionCreationData);
                    }
                    else
                    {
                        _deviceToken = deviceToken;
                    }

                    message.Write(_options.ExternalServiceNames ?? new string[]{});
                    
                    var data = message.Build();
                    // The whole CreateSession message, Base64-encoded, is passed to the transport
                    // as the auth token. Reconnect reuses it unless a session id exists by then.
                    _authToken = Convert.ToBase64String(data.Array, data.Offset, data.Count);
                }

                _transport.Open(_options.ServerEndpoint, _options.ServerPort, _authToken);
            }
            catch (Exception e)
            {
                var error = string.Format("CreateSession {0}", e);
                _log.Error(() => error);
                _options.OnError(SdkTransportError.CreateSession, error);
            }
        }

        /// <summary>
        /// Called from Update while not Disconnected. The idle check comes first and applies in
        /// every state: 300000 ms with nothing sent logs out.
        /// </summary>
        private void CheckTimeouts()
        {
            var time = Time;

            if (time > _lastSentMessageTime + _sessionIdleTimeout)
            {
                _log.Trace(() => string.Format("No message sent for {0}ms, close session", time - _lastSentMessageTime));
                Logout();
                _options.OnError(SdkTransportError.ForcedDisconnect, "Idle Timeout");
            }
            else if (_connectionState == ConnectionState.Connecting)
            {
                if (time > _lastReceivedMessageTime + ReconnectThreshold)
                {
                    _log.Trace(() => string.Format("Not connected in {0}ms, reconnecting", time - _lastReceivedMessageTime));
                    Reconnect();
                }
            }
            else if (_connectionState == ConnectionState.Connected)
            {
                if (time > _lastReceivedMessageTime + ReconnectThreshold)
                {
                    _log.Trace(() => string.Format("No message received for {0}ms, reconnecting",
                        time - _lastReceivedMessageTime));

                    Reconnect();
                }
                else if (time > _lastSentMessageTime + _heartbeatThreshold)
                {
                    _log.Trace(() => string.Format("No message sent for {0}ms, sending heartbeat", time - _lastSentMessageTime));
                    Dispatch(_heartbeatCommand);
                }
            }
            else if (_connectionState == ConnectionState.Reconnecting &&
                     time > _reconnectStartTime + ReconnectThreshold)
            {
                // With MaxReconnectAttempts of 2, the session is given up after the second try
                // that gets no reply within ReconnectThreshold.
                if (_reconnectAttempt >= MaxReconnectAttempts)
                {
                    _log.Trace(() => string.Format("No message received for {0}ms, close session", time - _lastReceivedMessageTime));
                    Logout();
                    _options.OnError(SdkTransportError.Connection, "Timeout");
                }
                else
                {
                    _log.Trace(() => string.Format("Not reconnected in {0}ms, retrying", time - _reconnectStartTime));
                    Reconnect();
                }
            }
        }

        public void ForceReconnect()
        {
            Reconnect();
        }

        /// <summary>
        /// Each call counts as one attempt. Without a session id the stored CreateSession token is
        /// reused, so the reconnect becomes a fresh create.
        /// </summary>
        private void Reconnect()
        {
            _reconnectStartTime = Time;
            _reconnectAttempt++;
            _connectionState = ConnectionState.Reconnecting;

            _log.Debug(() => string.Format("Reconnect {0}", _reconnectAttempt));
            SendClientAnalytics("ReconnectStart");

            try
            {
                if (_sessionId != null)
                {
                    using (var message = BrivatecMessageBuilder.Command())
                    {
                        // The session id is written raw, without a length prefix; OnCreateSession
                        // reads it back as a fixed 18 bytes.
                        var data = message.Write(PlatformCommand.ResumeSession)
                            .WriteRaw(_sessionId, 0, _sessionId.Length)
                            .Write(_lastHandledMessageSequence)
                            .Write(_options.GameCode)
                            .Write(_deviceToken)
                            .Build();

                        _authToken = Convert.ToBase64String(data.Array, data.Offset, data.Count);
                    }
                }

                _transport.Open(_options.ServerEndpoint, _options.ServerPort, _authToken);
            }
            catch (Exception e)
            {
                var error = string.Format("Reconnect {0}", e);
                _log.Error(() => error);
                _options.OnError(SdkTransportError.Connection, error);
            }
        }

        // this method is added to player logout to prevent unnecessary loading 
        // of the Model when the primary model is not loaded 
        public void SaveModels()
        {
            if (_gameManager!= null && _gameManager.Primary != null) {
                _gameManager.Save(_saveContext);
            }
        }

        /// <summary>
        /// Saves before closing so the primary model is persisted, and aborts content downloads.
        /// The outgoing queue and session id are not cleared here.
        /// </summary>
        public void Logout()
        {
            _log.Debug(() => "Logout");

            SaveModels();
            _transport.Close();
            _contentService.AbortRequests();
            _connectionState = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Byte-by-byte equality check. The same reference or two nulls count as equal.
        /// </summary>
        private bool CompareSessionIds(byte[] a, byte[] b)
        {
            if (a == b)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            for (var i = 0; i < a.Length; ++i)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Error statuses return before the session id is read, because their payloads carry
        /// different fields.
        /// </summary>
        private void OnCreateSession(BrivatecMessageReader reader)
        {
            _log.Trace(() => "OnCreateSession");

            var status = (CreateSessionStatus)reader.ReadByte();

            switch (status)
            {
                case CreateSessionStatus.InternalServerError:
                    _options.OnError(SdkTransportError.CreateSession, "Internal server error: " + reader.ReadString());
                    return;
                
                case CreateSessionStatus.PlayerBanned:
                    _options.OnServerStatus(new ServerStatus
                    {
                        Severity = ServerStatusSeverity.Error,
                        Type = ServerStatusKind.PlayerBlocked,
                        RelativeTime = reader.ReadInt64(),
                        Message = reader.ReadString(),
                    });

                    return;
            }

            // A repeated reply with the same id is ignored, which matters when a reconnect reuses
            // the CreateSession token. A different id while a session exists is reported as an
            // error.
            var sessionId = reader.ReadBytesCopy(18);

            if (_sessionId != null)
            {
                if (CompareSessionIds(sessionId, _sessionId))
                {
                    return;
                }

                _log.Error(() => "Session already created");
                _options.OnError(SdkTransportError.CreateSession, "Session already created");
                return;
            }

            switch (status)
            {
                case CreateSessionStatus.DeviceTokenCreated:
                case CreateSessionStatus.OK:
                    break;

                // The server asked for a fresh session with the stored device token. The
                // connection state is not changed here.
                case CreateSessionStatus.ReconnectRequired:
                    _log.Info(() => "Server requested reconnect");
                    CreateSession(_deviceToken);
                    return;

                default:
                    _options.OnError(SdkTransportError.CreateSession, string.Format("Unable to create session. Status={0}. {1}", status.ToString(), reader.ReadString()));
                    return;
            }
            
            _reconnectAttempt = 0;
            _connectionState = ConnectionState.Connected;
            _sessionId = sessionId;

            // The difference between local and server clocks, so that Time follows server time.
            // Example: local 1000500 and server 1000000 give a delta of 500.
            var serverTime = reader.ReadInt64();
            _utcDelta = DateTime.UtcNow.ToUnixTimeMilliseconds() - serverTime;

            _lastReceivedMessageTime = Time;

            _publicId = reader.ReadGuid();

            // Only a newly created identity carries a token to read; reading one for other
            // statuses would shift the remaining fields.
            if (status == CreateSessionStatus.DeviceTokenCreated)
            {
                _deviceToken = reader.ReadBytesCopy();
                _options.OnDeviceTokenCreated(_deviceToken);
            }

            var applicationVersion = reader.ReadString();
            _cdnUrlBaseAddress = reader.ReadString();

            var authServiceTokens = reader.ReadDictionary();

            // republish whatever's in the command queue
            foreach (var kvp in _outgoingCommandQueue)
            {
                Dispatch(kvp.Value.Payload);
            }
            
            SendClientAnalytics("ConnectComplete");

            _options.OnServiceTokensCreated(authServiceTokens);
            // Passing null loads the primary model. OnSessionCreated runs only once that model
            // exists.
            LoadModel(null, () => _options.OnSessionCreated(_gameManager.Primary, applicationVersion));
        }

        private void OnResumeSession(BrivatecMessageReader reader)
        {
            _log.Trace(() => "OnResumeSession");

            if (_sessionId == null)
            {
                _log.Error(() => "Session not created");
                _options.OnError(SdkTransportError.Connection, "Session not created");
                return;
            }

            var status = (ResumeSessionStatus)reader.ReadByte();

            // Only commands after the server's last received sequence are resent. Example: server
            // at 12 and queue 11..14 means 13 and 14 are resent.
            if(status == ResumeSessionStatus.OK)
            {
                _reconnectAttempt = 0;
                _connectionState = ConnectionState.Connected;

                var lastReceivedSequence = reader.ReadInt64();

                // republish whatever's in the command queue
                var unacked = _outgoingCommandQueue.Values.Where(c => c.Sequence > lastReceivedSequence);

                foreach (var cmd in unacked)
                {
                    Dispatch(cmd.Payload);
                }
                
                SendClientAnalytics("ReconnectComplete");
            }
            else
            {
                string error = string.Format("Unable to resume session: {0} {1}", status.ToString(), reader.ReadString());
                
                _log.Trace(() => error);
                _options.OnError(SdkTransportError.ForcedDisconnect, error);
            }
        }

        /// <summary>
        /// Calls back at once if the reference is already resolved; otherwise loads the model and
        /// then reads .Ref.
        /// </summary>
        public void LoadModel<T>(ModelRef<T> modelToLoad, Action<T> callback) where T : Model
        {
            if (modelToLoad.Ref != null)
            {
                callback(modelToLoad.Ref);
                return;
            }

            LoadModel(modelToLoad, () => callback(modelToLoad.Ref), typeof(T).ToString());
        }

        /// <summary>
        /// Loads are keyed by RefId text, with an empty key for the primary model. Concurrent
        /// requests for the same key share one server request and all get called back in
        /// HandleCallbacks.
        /// </summary>
        public void LoadModel(ModelRef objectRef, Action callback, string modelName=null)
        {
            _log.Trace(() => "LoadModel()");
            var id = objectRef != null ? objectRef.RefId.ToString() : String.Empty;

            if (objectRef != null && objectRef.GetObject() != null)
            {
                _log.Trace(() => string.Format("Model id={0} already loaded", id));
                callback();
                return;
            }

            if (_ongoingModelLoads.ContainsKey(id))
            {
                _ongoingModelLoads[id].Add(callback);
                return;
            }

            _ongoingModelLoads.Add(id, new List<Action> { callback });

            var builder = new ModelLoadBuilder(++_sequence, Time, id);
            if (_filters != null)
            {
                for (int i = 0; i < _filters.Count; ++i)
                {
                    _filters[i].FilterModelLoad(builder);
                }
            }
            var cmd = builder.Build();

            string modelType = objectRef == null ? "PrimaryModel" : "DynamicModel";
            long mofelRefId = objectRef == null ? -1 : objectRef.RefId;
            SendClientAnalytics("LoadModelStart", modelType, modelName:modelName, modelRefId:mofelRefId);
            cmd.ResultCallback = reader =>
            {
                var data = reader.ReadBytesCopy();
                SendClientAnalytics("LoadModelComplete", modelType, data.Length, modelName, mofelRefId);
                
                if (objectRef == null)
                {
                    _log.Debug(() => "Primary model data received");
                    // The game manager is created only when primary model data arrives, so members
                    // that use _gameManager or _sharedModelManager need this load to have
                    // finished.
                    _gameManager = _game.CreateSession(new CreateSessionContext(
                        Guid.NewGuid(),
                        string.Empty,
                        null
                        )) as GameManager;

                    _gameManager.SetPublicId(_publicId);

                    // Executed commands are buffered and raised after the command is queued in
                    // ExecuteCommand, not while the model is mid-execution.
                    _gameManager.ModelManager.OnCommandExecuted += command => _executedCommands.Enqueue(command);
                    _gameManager.ModelManager.LoadPrimaryModel<PrimaryModel>(data);

                    _sharedModelManager = (IClientSharedModelManager)_gameManager.CreateSharedModelManager();
                }
                else
                {
                    _log.Debug(() => "Model data received ID: " + id);
                    _gameManager.LoadModel(id, data);
                }
                
                SendClientAnalytics("DeserializeModelComplete", modelType, data.Length, modelName, mofelRefId);
                HandleCallbacks(id);
            };

            QueueAndDispatch(cmd);
        }

        /// <summary>
        /// Runs callbacks in registration order, then removes the key so that a later load of the
        /// same id starts a new request.
        /// </summary>
        private void HandleCallbacks(string id)
        {
            for (int i = 0; i < _ongoingModelLoads[id].Count; i++)
            {
                _ongoingModelLoads[id][i]();
            }

            _ongoingModelLoads.Remove(id);
        }

        /// <summary>
        /// Runs the command locally first. The sequence is incremented only if it succeeds, so a
        /// failed command uses no sequence number and nothing is sent.
        /// </summary>
        public void ExecuteCommand(ModelCommand command)
        {
            _log.Trace(() => string.Format("ExecuteCommand {0}, sequence {1}", command.GetType(), _sequence + 1));

            var time = Time;
            byte[] data;

            try
            {
                _context.Time = time;
                // The context sees the pre-increment sequence, while the wire command carries
                // _sequence + 1.
                _context.Sequence = _sequence;
                data = _gameManager.ExecuteCommand(_context, command);
            }
            catch(Exception e)
            {
                var error = string.Format("ExecuteCommand {0} {1}", command.GetType(), e);
                _log.Error(() => error);
                _options.OnError(SdkTransportError.ExecuteCommand, error);
                return;
            }


            var builder = new CommandBuilder(++_sequence, time, data);
            if (_filters != null)
            {
                for (int i = 0; i < _filters.Count; ++i)
                {
                    _filters[i].FilterCommand(builder);
                }
            }

            QueueAndDispatch(builder.Build());
            
            while (_executedCommands.Count > 0)
            {
                command = _executedCommands.Dequeue();
                OnCommandExecuted(command);
            }
        }

        public void LoadContent<T>(string path, bool loadToServerModel, Action<T> contentCallback) where T : class
        {
            LoadContent(typeof(T).Name, path, loadToServerModel, o => contentCallback((T)o));
        }

        /// <summary>
        /// Registers the request under a new transaction id before sending, so that the reply
        /// callback can find it. Cached checksums let the server send only changed items.
        /// </summary>
        public Guid LoadContent(string definitionType, string path, bool loadToServerModel, Action<object> callback)
        {
            _log.Trace(() => "LoadContent");

            var request = new ContentRequest
            {
                Path = path,
                Type = definitionType,
                Callback = callback
            };

            var transactionId = Guid.NewGuid();
            _contentRequests.Add(transactionId, request);

            PlatformCommand commandType = loadToServerModel ? PlatformCommand.LoadContent : PlatformCommand.LoadContentClientOnly;
            var checksums = _contentService.GetCachedChecksums(request.Type, request.Path);

            var builder = new ContentLoadBuilder(++_sequence, Time,
                commandType, transactionId, request, checksums);

            if (_filters != null)
            {
                for (int i = 0; i < _filters.Count; ++i)
                {
                    _filters[i].FilterContentLoad(builder);
                }
            }

            var command = builder.Build();

            command.ResultCallback = reader => ContentResultCallback(transactionId, reader);
            QueueAndDispatch(command);
            
            SendClientAnalytics("LoadContentStart", request.Type);
            return transactionId;
        }

        /// <summary>
        /// Each item either has a CDN url (flag true) or inline bytes. Inline data of zero length
        /// becomes null content. Only inline bytes count toward the reported size.
        /// </summary>
        private void ContentResultCallback(Guid transactionId, BrivatecMessageReader reader)
        {
            var request = _contentRequests[transactionId];
            var count = reader.ReadInt32();
            
            int contentSize = 0;
            var clientContentItems = new List<ClientContentItem>();
            
            for (int i = 0; i < count; ++i)
            {
                var dataAvailable = reader.ReadBool();

                var item = new ClientContentItem ();
                item.Checksum = reader.ReadBytesCopy();

                if (dataAvailable)
                {
                    item.Url = ResolveCdnUrl(reader.ReadString());
                }
                else
                {
                    var data = reader.ReadBytesCopy();
                    contentSize += data.Length;
                    // Zero-length inline data is stored as null rather than as an empty array.
                    item.Content = data.Length > 0 ? data : null;
                }

                clientContentItems.Add(item);
            }

            SendClientAnalytics("LoadContentComplete", request.Type, contentSize);

            _contentService.LoadContent(transactionId, request.Type, request.Path, clientContentItems,
                loaded => {
                    if (loaded)
                    {
                        _log.Debug(() => string.Format("Content loaded {0} {1}",
                            request.Type, request.Path));

                        OnLoadContent(transactionId, request);
                    }
                    else
                    {
                        string error = string.Format("Failed to download content {0} {1}", 
                            request.Type, request.Path);

                        _log.Error(() => error);
                        _options.OnError(SdkTransportError.Unknown, error);
                    }
                }
            );
        }

        /// <summary>
        /// The request is removed whether consumption succeeds or throws. A failed download in
        /// ContentResultCallback never reaches here, so that request stays registered.
        /// </summary>
        private void OnLoadContent(Guid transactionId, ContentRequest request)
        {
            try
            {
                SendClientAnalytics("DeserializeContentStart", request.Type);
                
                _gameManager.ConsumeContent(_context, transactionId, request.Type, request.Path);
                
                SendClientAnalytics("DeserializeContentComplete", request.Type);
                
                var definition = _gameManager.ContentManager.GetContent<object>(request.Path);

                // Callback is null when CancelContentRequest was used. The content is still
                // consumed into the model.
                if (request.Callback != null)
                {
                    request.Callback(definition);
                }
            }
            catch (Exception e)
            {
                string error = string.Format("Failed to consume content {0} {1} {2}",
                    request.Type, request.Path, e);

                _log.Error(() => error);
                _options.OnError(SdkTransportError.Unknown, error);
            }

            _contentRequests.Remove(transactionId);
        }

        /// <summary>
        /// Only one account request is held; a second call before the reply replaces the callback
        /// used by OnAccountEnable. This goes straight to Dispatch, so it is not queued and is lost
        /// if sent while not Connected.
        /// </summary>
        public void AccountEnable<T>(AccountType type, string id, Action<Guid, T> onEnableAccount) where T : class
        {
            _accountRequest = new AccountRequest
            {
                ResultType = typeof(T).Name,
                Callback = (restoreToken, result) => onEnableAccount(restoreToken, result != null ? result as T : null)
            };

            using (var message = BrivatecMessageBuilder.Command())
            {
                var data = message.Write(PlatformCommand.AccountEnableV2)
                    .Write(_accountRequest.ResultType)
                    .Write((byte)type)
                    .Write(id)
                    .Write(_deviceToken)
                    .BuildCopy();

                Dispatch(data);
            }
        }

        /// <summary>
        /// On failure the callback is never called. Token and result are optional and read only
        /// while data remains, defaulting to Guid.Empty and null.
        /// </summary>
        private void OnAccountEnable(BrivatecMessageReader reader)
        {
            var success = reader.ReadBool();

            if(!success)
            {
                return;
            }
            
            var restoreToken = Guid.Empty;
            object result = null;

            if (reader.HasMoreData)
            {
                restoreToken = reader.ReadGuid();
            }

            if (reader.HasMoreData)
            {
                result = _gameManager.ContentManager
                    .GetContentForDefinitionType(_accountRequest.ResultType, reader.ReadBytesCopy());
            }

            _accountRequest.Callback(restoreToken, result);
        }
        
        public void AccountRestore(Guid restoreToken)
        {
            using (var message = BrivatecMessageBuilder.Command())
            {
                var data = message.Write(PlatformCommand.AccountRestore)
                    .Write(restoreToken)
                    .BuildCopy();

                Dispatch(data);
            }
        }

        public void AccountOverwrite(Guid restoreToken)
        {
            using (var message = BrivatecMessageBuilder.Command())
            {
                var data = message.Write(PlatformCommand.AccountOverwrite)
                    .Write(restoreToken)
                    .BuildCopy();

                Dispatch(data);
            }
        }

        public Guid Discover<T>(DiscoverySink sink, string queryName, string[] parameters, Action<T[]> callback) where T : IDiscoverable
        {
            var type = typeof(T).Name;
            var request = new ContentRequest
            {
                Path = type,
                Type = type,
                Callback = content => callback((T[])content)
            };

            return Discover<T>(type, sink, queryName, parameters, request);
        }

        /// <summary>
        /// Discovery results arrive through the content-request table but are handled by OnDiscover
        /// instead of the content service.
        /// </summary>
        private Guid Discover<T>(string typeName, DiscoverySink sink, string queryName, string[] parameters, ContentRequest request)
        {
			var transactionId = Guid.NewGuid();

            _log.Debug(() => "Discover " + sink + " " + transactionId);
            _contentRequests.Add(transactionId, request);

            var builder = new DiscoveryBuilder(++_sequence, Time, sink, queryName, parameters, transactionId, typeName, request);
            if(_filters != null)
            {
                for(int i = 0; i < _filters.Count; ++i)
                {
                    _filters[i].FilterDiscovery(builder);
                }
            }

            var command = builder.Build();
            command.ResultCallback = (reader) => OnDiscover<T>(transactionId, reader);

            QueueAndDispatch(command);
            
            SendClientAnalytics("DiscoverStart", request.Type);
            return transactionId;
        }

        public Guid GetDiscoverable<T>(DiscoverySink sink, string[] ids, Action<T[]> callback) where T : IDiscoverable
        {
            var typeName = typeof(T).Name;

            var request = new ContentRequest
            {
                Path = typeName,
                Type = typeName,
                Callback = (content) => callback((T[])content)
            };

            return GetDiscoverable<T>(sink, ids, request);
        }

        private Guid GetDiscoverable<T>(DiscoverySink sink, string[] ids, ContentRequest request)
        {
            var transactionId = Guid.NewGuid();

            _log.Debug(() => "Get discoverable " + sink + " " + transactionId);
            _contentRequests.Add(transactionId, request);

            var builder = new GetDiscoverableBuilder(++_sequence, Time, sink, ids, transactionId, request);

            if(_filters != null)
            {
                for(int i = 0; i < _filters.Count; ++i)
                {
                    _filters[i].FilterGetDiscoverable(builder);
                }
            }

            var command = builder.Build();
            command.ResultCallback = (reader) => OnDiscover<T>(transactionId, reader);

            QueueAndDispatch(command);
            SendClientAnalytics("DiscoverStart", request.Type);
            return transactionId;
        }

        /// <summary>
        /// Events are sent only when analytics is enabled, unless sendForEveryPlayer is set. A
        /// value of -1 or null leaves a field out.
        /// </summary>
        public void SendClientAnalytics(string clientEventType, string dataType=null, int size=-1, string modelName=null, long modelRefId=-1, bool sendForEveryPlayer=false)
        {
            if (!EnableAnalyticsEvents && !sendForEveryPlayer)
            {
                return;
            }

            var analicsEvent = new Dictionary<string, string>();
            analicsEvent["ClientEventType"] = clientEventType;
            analicsEvent["Time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);

            if (dataType != null)
            {
                analicsEvent["DataType"] = dataType;
            }

            if (size != -1)
            {
                analicsEvent["Size"] = size.ToString();
            }

            if (modelName != null)
            {
                analicsEvent["ModelName"] = modelName;
            }

            if (modelRefId != -1)
            {
                analicsEvent["ModelRef"] = modelRefId.ToString();
            }

            var clientPackage = AnalyticsExtensions.GetClientAnalyticsPayload("ClientAnalytics", analicsEvent);
            SendClientAnalytics(new List<byte[]> { clientPackage }, null);
        }

        /// <summary>
        /// Analytics commands go into the outgoing queue like game commands, so they are resent
        /// after a reconnect until they are acknowledged.
        /// </summary>
        public void SendClientAnalytics(List<byte[]> clientPackages, Action<BrivatecMessageReader> sendClientAnalyticsCallback)
        {
            var commandType = PlatformCommand.ClientAnalytics;

            byte[] data;
            using (var message = BrivatecMessageBuilder.Command())
            {
                var builder = message.Write(commandType)
                    .Write(++_sequence)
                    .Write(Time);

                clientPackages.ForEach(c => builder.Write(c));
                data = builder.BuildCopy();
            }

            var command = new CommandWrapper
            {
                Sequence = _sequence,
                Time = Time,
                Payload = data,
                ResultCallback = sendClientAnalyticsCallback
            };

            QueueAndDispatch(command);
        }

        /// <summary>
        /// Only clears the callback. The request stays registered so that the reply can still be
        /// matched and removed.
        /// </summary>
        public void CancelContentRequest(Guid transactionId)
        {
            if (_contentRequests.ContainsKey(transactionId))
            {
                _contentRequests[transactionId].Callback = null;
            }
        }

        private void OnDiscover<T>(Guid transactionId, BrivatecMessageReader reader)
        {
            _log.Debug(() => "OnDiscover " + transactionId);

			var request = _contentRequests[transactionId];
            _log.Debug(() => "request.Type " + request.Type);

            int contentSize = 0;
            var results = new List<T>();
            // Reads length-prefixed entries until the message ends; an empty reply gives an empty
            // array.
            while (reader.HasMoreData)
            {
                var data = reader.ReadBytesCopy();
                var result = _gameManager.ContentManager.GetContentForDefinitionType(request.Type, data);

                results.Add((T)result);
                contentSize += data.Length;
            }

            SendClientAnalytics("DiscoverComplete", request.Type, contentSize);

            _log.Debug(() => results.Count + " discovery results found");
            if (request.Callback != null)
            {
                request.Callback(results.ToArray());
            }

            _contentRequests.Remove(transactionId);
        }

        public void RegisterPnsHandle(string pnsHandle)
        {
            _log.Trace(() => "RegisterPnsHandle");

            byte[] data;
            long time = Time;
            var requestId = Guid.NewGuid();

            using (var message = BrivatecMessageBuilder.Command())
            {
                data = message.Write(PlatformCommand.RegisterPnsHandle)
                    .Write(++_sequence)
                    .Write(time)
                    .Write(requestId)
                    .Write(pnsHandle)
                    .BuildCopy();
            }

            var command = new CommandWrapper
            {
                Sequence = _sequence,
                Time = time,
                Payload = data
            };

            QueueAndDispatch(command);
        }

        /// <summary>
        /// Queueing always happens, even when disconnected, so the command is resent on create or
        /// resume; an entry leaves the queue only on acknowledgement. A duplicate sequence would
        /// make Add throw.
        /// </summary>
        private void QueueAndDispatch(CommandWrapper command)
        {
            _log.Trace(() => string.Format("Queueing command with sequence {0}", command.Sequence));

            _outgoingCommandQueue.Add(command.Sequence, command);
            Dispatch(command.Payload);
        }

        /// <summary>
        /// Sends are silently dropped unless Connected. Callers that do not queue lose the message.
        /// </summary>
        private void Dispatch(byte[] payload)
        {
            if (_connectionState == ConnectionState.Connected)
            {
                _lastSentMessageTime = Time;
                _transport.Send(payload);
            }
        }

        private void OnSharedMsg(Guid brokerId, long sequence, Guid senderId, BrivatecMessageReader reader)
        {
            ISharedMessage message =
                _options.Serializer.DeserializeWithType<ISharedMessage>(reader.ReadBytesCopy());

            OnSharedMessage(brokerId, sequence, senderId, message);
        }

        private void OnSharedCommand(Guid id, Guid senderId, BrivatecMessageReader reader)
        {
            try
            {
                _sharedModelManager.ExecuteCommand(id, senderId, reader.ReadBytesCopy(), _context);
            }
            catch (Exception e)
            {
                string error = string.Format("ExecuteCommand SharedCommand {0}", e);

                _log.Error(() => error);
                _options.OnError(SdkTransportError.Unknown, error);
                return;
            }

            if (OnSharedModelChanged != null)
            {
                OnSharedModelChanged(id.ToString(), _sharedModelManager.GetData(id));
            }

            if (OnSharedCommandExecuted != null)
            {
                OnSharedCommandExecuted(id, null);
            }
        }

        private void OnTransportError(string error)
        {
            _log.Warn(() => string.Format("OnTransportError {0}", error));
        }

        /// <summary>
        /// Entry point for every server frame. The first Int64 is the server's message sequence: 0
        /// marks an unsequenced reply that is handled at once, the next expected sequence is
        /// handled and then drains any queued successors, older ones are dropped as duplicates, and
        /// later ones are parked until the gap fills.
        /// </summary>
        private void OnTransportData(byte[] data)
        {
            // Any received frame, heartbeats included, resets the reconnect timer that
            // CheckTimeouts uses.
            _lastReceivedMessageTime = Time;

            var reader = new BrivatecMessageReader(data);
            var incomingMessageSequence = reader.ReadInt64();

            if (incomingMessageSequence == 0)
            {
                _log.Trace(() => "Received message with sequence 0");
                HandleIncomingMessage(data);
                return;
            }

            if (_lastHandledMessageSequence + 1 == incomingMessageSequence)
            {
                _log.Trace(() => string.Format("Received message with sequence {0}", incomingMessageSequence));
                HandleIncomingMessage(data);

                byte[] dequeuedCommand;

                // Drains parked frames in order. With 5 handled and 7 and 8 parked, receiving 6
                // also handles 7 and then 8, and stops at the first gap.
                while (_incomingMessageQueue.TryGetValue(_lastHandledMessageSequence + 1, out dequeuedCommand))
                {
                    _incomingMessageQueue.Remove(_lastHandledMessageSequence + 1);
                    HandleIncomingMessage(dequeuedCommand);
                }
            }
            else if (incomingMessageSequence <= _lastHandledMessageSequence)
            {
                _log.Trace(() => string.Format("Received command with sequence which is already executed. Ignoring it. Sequence: {0} LastHandledMessageSequence: {1}", incomingMessageSequence, _lastHandledMessageSequence));
            }
            else
            {
                var commandType = (PlatformCommand)reader.ReadByte();
                _log.Trace(() => string.Format("Received out of order message. Queueing it up. currentSequence: {0} sequence: {1} type: {2}", _lastHandledMessageSequence, incomingMessageSequence, Enum.GetName(typeof(PlatformCommand), commandType)));
                // Keyed by sequence, so a repeated out-of-order frame overwrites its copy and is
                // not queued twice.
                _incomingMessageQueue[incomingMessageSequence] = data;
            }
        }

        /// <summary>
        /// Relative paths get the CDN base from the session reply; absolute or protocol-relative
        /// urls are left as they are. An empty url gives null.
        /// </summary>
        public string ResolveCdnUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            
            if (!s_protocols.Any(x => url.StartsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                url = _cdnUrlBaseAddress + url;
            }

            return url;
        }

        private void HandleIncomingMessage(byte[] message)
        {
            try
            {
                var reader = new BrivatecMessageReader(message);
                var lastReceivedSequence = reader.ReadInt64();

                // Sequence 0 must not move _lastHandledMessageSequence, otherwise ordering would
                // restart from zero and later frames would be treated as out of order.
                if (lastReceivedSequence > 0)
                {
                    _lastHandledMessageSequence = lastReceivedSequence;

                    // Acknowledges every 10th handled sequence (10, 20, 30...) instead of every
                    // message. This value is also sent on ResumeSession so the server knows where
                    // to resume.
                    if (_lastHandledMessageSequence % _ackIncomingCommandsPeriod == 0)
                    {
                        using (var ackMsg = BrivatecMessageBuilder.Command())
                        {
                            var data = ackMsg.Write(PlatformCommand.LastReceivedMessageSequence)
                                .Write(_lastHandledMessageSequence)
                                .Write(Time)
                                .BuildCopy();

                            Dispatch(data);
                        }
                    }
                }


                // The command type follows the sequence. Each case must read its fields in wire
                // order.
                var commandType = (PlatformCommand)reader.ReadByte();

                switch (commandType)
                {
                    case PlatformCommand.CreateSession:
                        OnCreateSession(reader);
                        break;

                    case PlatformCommand.ResumeSession:
                        OnResumeSession(reader);
                        break;

                    case PlatformCommand.CommandAcknowledgement:
                        CommandWrapper mc;
                        var sequence = reader.ReadInt64();
                        var time = reader.ReadInt64();

                        if (_outgoingCommandQueue.TryGetValue(sequence, out mc))
                        {
                            if (mc.ResultCallback != null)
                            {
                                mc.ResultCallback(reader);
                            }
                        }

                        // Removed even when there is no callback, which ends resending for this
                        // sequence.
                        _outgoingCommandQueue.Remove(sequence);

                        break;

                    case PlatformCommand.CommandFailed:
                        sequence = reader.ReadInt64();
                        time = reader.ReadInt64();

                        var error = string.Format("Command sequence {0} failed: {1}", sequence, reader.ReadString());

                        _log.Trace(() => error);
                        _options.OnError(SdkTransportError.ExecuteCommand, error);
                        break;

                    // Only reported; the state stays as it is, so CheckTimeouts may still try to
                    // reconnect.
                    case PlatformCommand.Disconnect:
                        _options.OnError(SdkTransportError.Connection, "Server has closed the session");
                        break;

                    case PlatformCommand.SharedCommand:
                        sequence = reader.ReadInt64();
                        time = reader.ReadInt64();
                        var id = reader.ReadGuid();
                        var senderId = reader.ReadGuid();
                        OnSharedCommand(id, senderId, reader);
                        break;

                    case PlatformCommand.SharedMessage:
                        sequence = reader.ReadInt64();
                        time = reader.ReadInt64();
                        id = reader.ReadGuid();
                        senderId = reader.ReadGuid();
                        OnSharedMsg(id, sequence, senderId, reader);
                        break;

                    case PlatformCommand.InboxMessage:
                        _inboxService.StorePayload(reader.ReadBytesCopy());
                        // Inbox payloads are applied through a normal command so that the change
                        // is sequenced and sent like any other.
                        ExecuteCommand(new ExecuteInboxCommand());
                        break;

                    case PlatformCommand.LoadSharedModel:
                        var modelWrapper = new ModelWrapper(reader.ReadGuid(), reader.ReadBytesCopy());

                        if(_filters != null)
                        {
                            for(int i = 0; i < _filters.Count; ++i)
                            {
                                _filters[i].FilterIncomingSharedModel(modelWrapper);
                            }
                        }

                        // An empty payload after filtering means the model is unavailable;
                        // listeners receive null.
                        if(modelWrapper.Payload.Length > 0)
                        {
                            _sharedModelManager.LoadModel(new LoadSharedModelDescription
                                {
                                    Id = modelWrapper.Id.ToString(),
                                    Data = new ArraySegment<byte>(modelWrapper.Payload),
                                }
                            );

                            if(OnSharedModelChanged != null)
                            {
                                OnSharedModelChanged(modelWrapper.Id.ToString(), _sharedModelManager.GetData(modelWrapper.Id));
                            }

                            OnSharedModel(modelWrapper.Id, _sharedModelManager.GetModel<SharedModel>(modelWrapper.Id));
                        }
                        else
                        {
                            OnSharedModel(modelWrapper.Id, null);
                        }

                        break;

                    case PlatformCommand.SubscribeBroker:
                        id = reader.ReadGuid();
                        sequence = reader.ReadInt64();
                        var requestId = reader.ReadInt64();
                        OnSubscribeBroker(id, sequence, requestId);
                        break;

                    case PlatformCommand.UnsubscribeBroker:
                        id = reader.ReadGuid();

                        if(_sharedModelManager.IsLoaded(id))
                        {
                            _sharedModelManager.UnloadModel(id);
                        }

                        OnUnsubscribeBroker(id);
                        break;
                    
                    case PlatformCommand.Heartbeat:
                        break;

                    case PlatformCommand.ServerStatus:
                        var status = new ServerStatus
                        {
                            Severity = (ServerStatusSeverity)reader.ReadByte(),
                            Type = (ServerStatusKind)reader.ReadByte(),
                            RelativeTime = reader.ReadInt64(),
                            Message = reader.ReadString(),
                        };

                        _log.Info(() => string.Format("Server status {0} {1} {2}", status.Severity, status.Type, status.Message));

                        // Error-severity notices end the session before the game is told.
                        if(status.Severity == ServerStatusSeverity.Error)
                        {
                            Logout();
                        }

                        _options.OnServerStatus(status);
                        break;

                    case PlatformCommand.AccountEnable:
                        _log.Warn(() => String.Format("Unsupported account response format. Expected platform command: {0} Actual: {1}", PlatformCommand.AccountEnableV2, PlatformCommand.AccountEnable));
                        break;
                        
                    case PlatformCommand.AccountEnableV2:
                        OnAccountEnable(reader);
                        break;

                    case PlatformCommand.AccountRestore:
                        reader.ReadBool();
                        break;

                    case PlatformCommand.AccountOverwrite:
                        reader.ReadBool();
                        break;
                    // Handled like CommandAcknowledgement: runs any result callback and drops the
                    // queued analytics command.
                    case PlatformCommand.ClientAnalytics:
                        mc = null;
                        sequence = reader.ReadInt64();
                        time = reader.ReadInt64();

                        if (_outgoingCommandQueue.TryGetValue(sequence, out mc))
                        {
                            if (mc.ResultCallback != null)
                            {
                                mc.ResultCallback(reader);
                            }
                        }

                        _outgoingCommandQueue.Remove(sequence);
                        break;

                    default:
                        _log.Warn(() => string.Format("Unknown message type received {0}", commandType));
                        break;
                }

            }
            catch (Exception e)
            {
                var error = string.Format("Failed to handle incoming message. {0}", e);

                _log.Error(() => error);
                _options.OnError(SdkTransportError.Unknown, error);
            }
        }

        private class AccountRequest
        {
            public string ResultType;
            public Action<Guid, object> Callback;
        }

        private enum ConnectionState
        {
            Disconnected,
            Connecting,
            Connected,
            Reconnecting
        }

        private sealed class LoadSharedModelDescription : ILoadSharedModelDescription
        {
            public string Id { get; set; }
            public long Sequence { get; set; }
            public ArraySegment<byte> Data { get; set; }
        }

        /// <summary>
        /// Disposes only the filters that implement IDisposable. The transport is not closed here.
        /// </summary>
        public void Dispose()
        {
            if(_filters != null)
            {
                for (int i = 0; i < _filters.Count; ++i)
                {
                    var disposable = _filters[i] as IDisposable;
                    if(disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }
    }
}
