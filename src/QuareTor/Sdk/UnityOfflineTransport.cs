using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Brivatec.Sdk;
using Brivatec.Sdk.Communication;
using QuareTor.Sdk.Logging;
using UnityEngine;

namespace QuareTor.Sdk
{
    /// <summary>
    /// The server on the device for offline mode. Commands have already run on the client, so they
    /// are only acknowledged; models come from UnityStorageService, content from StreamingAssets
    /// and discoverables from UnityDiscoveryService's files. What the local broker, shared-model and
    /// inbox services do comes back as the frames a server would send. Every reply is queued and
    /// delivered on a later frame, never inside Open, Send or a service call, because the pipeline
    /// is still in the middle of the call that caused it.
    /// </summary>
    public class UnityOfflineTransport : ICommandPipelineTransport
    {
        private const int SESSION_ID_LENGTH = 18;

        private readonly ILog _log = LogManager.GetLogger<UnityOfflineTransport>();
        private readonly MonoBehaviour _host;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private readonly Dictionary<Guid, long> _brokerSequences = new Dictionary<Guid, long>();

        private PipelineTransportDataDelegate _onData;
        private PipelineTransportErrorDelegate _onError;
        private Coroutine _delivery;
        private byte[] _sessionId;
        private long _lastReceivedSequence;

        /// <summary>
        /// Hooks the local services' delegates. The host runs the coroutine that delivers the
        /// replies.
        /// </summary>
        public UnityOfflineTransport(UnityBrokerService brokerService, UnitySharedModelService sharedModelService,
            UnityInboxService inboxService, MonoBehaviour host)
        {
            _host = host;

            brokerService.OnSubscribe = OnSubscribe;
            brokerService.OnUnsubscribe = OnUnsubscribe;
            brokerService.OnPublish = OnPublish;
            brokerService.OnLoadSharedModel = OnLoadSharedModel;

            sharedModelService.OnSubscribe = OnSubscribe;
            sharedModelService.OnUnsubscribe = OnUnsubscribe;
            sharedModelService.OnPublish = OnPublish;
            sharedModelService.OnLoadSharedModel = OnLoadSharedModel;

            inboxService.OnSend = OnInboxSend;
        }

        /// <summary>
        /// The public id of a device token: the same token always gives the same id.
        /// </summary>
        public static Guid GetPublicId(byte[] deviceToken)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(deviceToken));
            }
        }

        /// <summary>
        /// StreamingAssets as a file url ending in "/".
        /// </summary>
        public static string CdnBaseUrl
        {
            get { return new Uri(Path.GetFullPath(Application.streamingAssetsPath) + Path.DirectorySeparatorChar).AbsoluteUri; }
        }

        #region ICommandPipelineTransport

        public void Setup(PipelineTransportDataDelegate onData, PipelineTransportErrorDelegate onError)
        {
            _onData = onData;
            _onError = onError;
        }

        /// <summary>
        /// The auth token is the Base64 of the CreateSession or ResumeSession message, answered
        /// like a server would.
        /// </summary>
        public void Open(string host, uint port, string authToken)
        {
            if (_delivery == null)
            {
                _delivery = _host.StartCoroutine(Deliver());
            }

            var reader = new BrivatecMessageReader(Convert.FromBase64String(authToken));
            var command = (PlatformCommand)reader.ReadByte();

            switch (command)
            {
                case PlatformCommand.CreateSession:
                    CreateSession(reader);
                    break;

                case PlatformCommand.ResumeSession:
                    ResumeSession(reader);
                    break;

                default:
                    _log.Error(() => "Open with unknown message " + command);
                    break;
            }
        }

        /// <summary>
        /// Stops delivery; replies not yet delivered are dropped.
        /// </summary>
        public void Close()
        {
            if (_delivery != null)
            {
                _host.StopCoroutine(_delivery);
                _delivery = null;
            }

            _replies.Clear();
        }

        public void Send(byte[] data)
        {
            var reader = new BrivatecMessageReader(data);
            var command = (PlatformCommand)reader.ReadByte();

            _log.Trace(() => "Send " + command);

            switch (command)
            {
                case PlatformCommand.Heartbeat:
                    Reply(Response(PlatformCommand.Heartbeat).BuildCopy());
                    break;

                case PlatformCommand.ModelCommand:
                case PlatformCommand.RegisterPnsHandle:
                    Reply(Acknowledgement(PlatformCommand.CommandAcknowledgement, reader).BuildCopy());
                    break;

                case PlatformCommand.ClientAnalytics:
                    Reply(Acknowledgement(PlatformCommand.ClientAnalytics, reader).BuildCopy());
                    break;

                case PlatformCommand.GetModelData:
                    GetModelData(reader);
                    break;

                case PlatformCommand.LoadContent:
                case PlatformCommand.LoadContentClientOnly:
                    LoadContent(reader);
                    break;

                case PlatformCommand.DiscoverV2:
                    Discover(reader);
                    break;

                case PlatformCommand.GetDiscoverableV2:
                    GetDiscoverable(reader);
                    break;

                // Accounts cannot be linked without a server.
                case PlatformCommand.AccountEnableV2:
                    Reply(Response(PlatformCommand.AccountEnableV2).Write(false).BuildCopy());
                    break;

                case PlatformCommand.AccountRestore:
                case PlatformCommand.AccountOverwrite:
                    Reply(Response(command).Write(true).BuildCopy());
                    break;

                case PlatformCommand.LastReceivedMessageSequence:
                    break;

                default:
                    _log.Warn(() => "Unhandled message " + command);
                    break;
            }
        }

        #endregion //ICommandPipelineTransport

        /// <summary>
        /// A device without a token gets a new one; the public id is derived from the token.
        /// </summary>
        private void CreateSession(BrivatecMessageReader reader)
        {
            var gameCode = reader.ReadString();
            var gameVersion = reader.ReadString();
            var deviceToken = reader.ReadBytesCopy();

            var status = CreateSessionStatus.OK;
            if (deviceToken.Length == 0)
            {
                status = CreateSessionStatus.DeviceTokenCreated;
                deviceToken = Guid.NewGuid().ToByteArray();
            }

            var publicId = GetPublicId(deviceToken);

            _sessionId = new byte[SESSION_ID_LENGTH];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(_sessionId);
            }

            _log.Info(() => string.Format("CreateSession {0} {1} {2} player {3}", gameCode, gameVersion, status, publicId));

            var builder = Response(PlatformCommand.CreateSession)
                .Write((byte)status)
                .WriteRaw(_sessionId, 0, _sessionId.Length)
                .Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                .Write(publicId);

            if (status == CreateSessionStatus.DeviceTokenCreated)
            {
                builder.Write(deviceToken);
            }

            // No newer app version and no external service tokens. The CDN is StreamingAssets, so
            // relative content urls (e.g. the asset bundle collection) resolve to files there.
            Reply(builder
                .Write(string.Empty)
                .Write(CdnBaseUrl)
                .Write(new Dictionary<string, string>())
                .BuildCopy());
        }

        /// <summary>
        /// Tells the client the highest command sequence received, so it resends only later ones.
        /// </summary>
        private void ResumeSession(BrivatecMessageReader reader)
        {
            if (_sessionId == null)
            {
                Reply(Response(PlatformCommand.ResumeSession)
                    .Write((byte)ResumeSessionStatus.SessionNotFound)
                    .Write("Session not found")
                    .BuildCopy());
                return;
            }

            Reply(Response(PlatformCommand.ResumeSession)
                .Write((byte)ResumeSessionStatus.OK)
                .Write(_lastReceivedSequence)
                .BuildCopy());
        }

        /// <summary>
        /// An empty model id asks for the primary model; no saved model gives empty data, which
        /// makes the client create a new player.
        /// </summary>
        private void GetModelData(BrivatecMessageReader reader)
        {
            var builder = Acknowledgement(PlatformCommand.CommandAcknowledgement, reader);
            var modelId = reader.ReadString();

            Reply(builder.Write(UnityStorageService.LoadModel(modelId)).BuildCopy());
        }

        /// <summary>
        /// Answers with the file at the content path under StreamingAssets as one inline item, or
        /// fails the command when there is none.
        /// </summary>
        private void LoadContent(BrivatecMessageReader reader)
        {
            var sequence = reader.ReadInt64();
            var time = reader.ReadInt64();
            reader.ReadGuid();
            var definitionType = reader.ReadString();
            var path = reader.ReadString();

            var file = Path.Combine(Application.streamingAssetsPath, path);
            if (!File.Exists(file))
            {
                _log.Error(() => string.Format("No content {0} at {1}", definitionType, file));
                Reply(Response(PlatformCommand.CommandFailed)
                    .Write(sequence)
                    .Write(time)
                    .Write(string.Format("No content {0} {1}", definitionType, path))
                    .BuildCopy());
                return;
            }

            var content = File.ReadAllBytes(file);
            byte[] checksum;
            using (var md5 = MD5.Create())
            {
                checksum = md5.ComputeHash(content);
            }

            Reply(Response(PlatformCommand.CommandAcknowledgement)
                .Write(sequence)
                .Write(time)
                .Write(1)
                .Write(false)
                .Write(checksum)
                .Write(content)
                .BuildCopy());
        }

        /// <summary>
        /// Only GetByPlayerId can be answered from the saved files: its first parameter is the
        /// file's id. Any other query finds nothing.
        /// </summary>
        private void Discover(BrivatecMessageReader reader)
        {
            var builder = Acknowledgement(PlatformCommand.CommandAcknowledgement, reader);
            reader.ReadGuid();
            var typeName = reader.ReadString();
            var sink = (DiscoverySink)reader.ReadByte();
            var queryName = reader.ReadString();
            var parameters = reader.ReadStringArray();

            _log.Debug(() => string.Format("Discover {0} {1} {2}", typeName, sink, queryName));

            if (queryName == "GetByPlayerId" && parameters.Length > 0)
            {
                WriteDiscoverables(builder, sink, new[] { parameters[0] });
            }

            Reply(builder.BuildCopy());
        }

        private void GetDiscoverable(BrivatecMessageReader reader)
        {
            var builder = Acknowledgement(PlatformCommand.CommandAcknowledgement, reader);
            reader.ReadGuid();
            reader.ReadString();
            var sink = (DiscoverySink)reader.ReadByte();
            var ids = reader.ReadStringArray();

            WriteDiscoverables(builder, sink, ids);

            Reply(builder.BuildCopy());
        }

        /// <summary>
        /// One entry for each id that has a saved file.
        /// </summary>
        private static void WriteDiscoverables(BrivatecMessageBuilder builder, DiscoverySink sink, string[] ids)
        {
            foreach (var id in ids)
            {
                var data = UnityDiscoveryService.LoadDiscoverable(sink, id);
                if (data != null)
                {
                    builder.Write(data);
                }
            }
        }

        #region Service delegates

        private void OnSubscribe(Guid id, long requestId)
        {
            Reply(Response(PlatformCommand.SubscribeBroker)
                .Write(id)
                .Write(0L)
                .Write(requestId)
                .BuildCopy());
        }

        private void OnUnsubscribe(Guid id)
        {
            Reply(Response(PlatformCommand.UnsubscribeBroker)
                .Write(id)
                .BuildCopy());
        }

        /// <summary>
        /// The services publish [command][id][sender][bytes payload]; the client receives it with
        /// the broker's next sequence and the time inserted after the command.
        /// </summary>
        private void OnPublish(Guid id, byte[] data)
        {
            var reader = new BrivatecMessageReader(data);
            var command = (PlatformCommand)reader.ReadByte();
            var brokerId = reader.ReadGuid();
            var senderId = reader.ReadGuid();
            var payload = reader.ReadBytesCopy();

            long sequence;
            _brokerSequences.TryGetValue(brokerId, out sequence);
            _brokerSequences[brokerId] = ++sequence;

            Reply(Response(command)
                .Write(sequence)
                .Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                .Write(brokerId)
                .Write(senderId)
                .Write(payload)
                .BuildCopy());
        }

        /// <summary>
        /// Empty data tells the client the model is unavailable.
        /// </summary>
        private void OnLoadSharedModel(Guid id, byte[] data)
        {
            Reply(Response(PlatformCommand.LoadSharedModel)
                .Write(id)
                .Write(data ?? new byte[0])
                .BuildCopy());
        }

        /// <summary>
        /// Inbox messages come back to this player, as the only player there is.
        /// </summary>
        private void OnInboxSend(byte[] data)
        {
            Reply(Response(PlatformCommand.InboxMessage)
                .Write(data)
                .BuildCopy());
        }

        #endregion //Service delegates

        /// <summary>
        /// Replies are unsequenced (message sequence 0), so the client handles each at once.
        /// </summary>
        private static BrivatecMessageBuilder Response(PlatformCommand command)
        {
            return BrivatecMessageBuilder.CommandResponse(0).Write(command);
        }

        /// <summary>
        /// Reads the sequence and time of a client command and starts the reply that echoes them.
        /// </summary>
        private BrivatecMessageBuilder Acknowledgement(PlatformCommand command, BrivatecMessageReader reader)
        {
            var sequence = reader.ReadInt64();
            var time = reader.ReadInt64();

            _lastReceivedSequence = System.Math.Max(_lastReceivedSequence, sequence);

            return Response(command).Write(sequence).Write(time);
        }

        private void Reply(byte[] frame)
        {
            _replies.Enqueue(frame);
        }

        /// <summary>
        /// Each frame hands over the replies queued before it; replies queued while delivering
        /// wait for the next frame.
        /// </summary>
        private IEnumerator Deliver()
        {
            while (true)
            {
                yield return null;

                var count = _replies.Count;
                for (int i = 0; i < count && _replies.Count > 0; i++)
                {
                    var frame = _replies.Dequeue();
                    if (_onData != null)
                    {
                        _onData(frame);
                    }
                }
            }
        }
    }
}
