/*
 * Broker service for running inside Unity that forwards each call, after trace logging, to
 * delegate fields set by the host. When a delegate is null the call only logs. The two publish
 * methods pack a command message with the command type, broker id, sender id and payload before
 * handing it to OnPublish. Shared models are read from files through UnityStorageService.
 */
using System;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;
using Brivatec.Sdk.Communication;
using Brivatec.Sdk.Serializers;

namespace QuareTor.Sdk
{
    public class UnityBrokerService : IBrokerService
    {
        private readonly ILog _log = LogManager.GetLogger<UnityBrokerService>();

        /// <summary>
        /// Receives the broker id and a request id; a plain Subscribe passes 0 as the request id.
        /// </summary>
        public delegate void SubscribeDelegate(Guid id, long requestId);
        public SubscribeDelegate OnSubscribe;

        public delegate void UnsubscribeDelegate(Guid id);
        public UnsubscribeDelegate OnUnsubscribe;

        public delegate void PublishDelegate(Guid id, byte[] data);
        public PublishDelegate OnPublish;

        public delegate void LoadSharedModelDelegate(Guid id, byte[] data);
        public LoadSharedModelDelegate OnLoadSharedModel;

        #region IBrokerService

        /// <summary>
        /// Creates a fresh Guid as the new broker id; it is generated only when a subscriber is
        /// attached.
        /// </summary>
        void IBrokerService.CreateAndSubscribe(long requestId)
        {
            _log.Trace(() => "CreateAndSubscribe");
            if (OnSubscribe != null)
            {
                var newId = Guid.NewGuid();
                OnSubscribe.Invoke(newId, requestId);
            }
        }

        void IBrokerService.Subscribe(Guid brokerId)
        {
            _log.Trace(() => $"Subscribe {brokerId}");
            if (OnSubscribe != null)
            {
                OnSubscribe.Invoke(brokerId, 0);
            }
        }

        void IBrokerService.Unsubscribe(Guid brokerId)
        {
            _log.Trace(() => $"Unsubscribe {brokerId}");
            if (OnUnsubscribe != null)
            {
                OnUnsubscribe.Invoke(brokerId);
            }
        }

        [Obsolete]
        void IBrokerService.Publish(Guid brokerId, Guid senderId, byte commandType, byte[] payload)
        {
            _log.Trace(() => $"Publish {brokerId}");
            if (OnPublish != null)
            {
                using (var builder = BrivatecMessageBuilder.Command())
                {
                    var command = builder
                        .Write(commandType)
                        .Write(brokerId)
                        .Write(senderId)
                        .Write(payload)
                        .BuildCopy();
                    OnPublish.Invoke(brokerId, command);
                }
            }
        }

        /// <summary>
        /// Only logs; no sync data is produced.
        /// </summary>
        void IBrokerService.Sync(Guid brokerId, long from, long to)
        {
            _log.Trace(() => $"Sync {brokerId} {from} {to}");
        }

        /// <summary>
        /// The model gets a new Guid and its data is passed straight to OnLoadSharedModel, without
        /// being stored first.
        /// </summary>
        void IBrokerService.CreateSharedModel(byte[] data)
        {
            _log.Trace(() => $"CreateSharedModel");

            if (OnLoadSharedModel != null)
            {
                var id = Guid.NewGuid();
                OnLoadSharedModel.Invoke(id, data);
            }
        }

        /// <summary>
        /// Reads the saved model file for the id; a missing file yields an empty array rather than
        /// null.
        /// </summary>
        void IBrokerService.LoadSharedModel(Guid id)
        {
            _log.Trace(() => $"LoadSharedModel {id}");
            if (OnLoadSharedModel != null)
            {
                var data = UnityStorageService.LoadModel(id.ToString());
                OnLoadSharedModel.Invoke(id, data);
            }
        }

        /// <summary>
        /// Unloading is reported through OnUnsubscribe with the model id.
        /// </summary>
        void IBrokerService.UnloadSharedModel(Guid id)
        {
            _log.Trace(() => $"UnloadSharedModel {id}");
            if (OnUnsubscribe != null)
            {
                OnUnsubscribe.Invoke(id);
            }
        }

        #endregion //IBrokerService

        /// <summary>
        /// Same layout as the interface Publish, but the command type is always
        /// PlatformCommand.SharedMessage.
        /// </summary>
        public void Publish(Guid id, Guid senderId, byte[] payload)
        {
            _log.Trace(() => $"Publish {id}");
            if (OnPublish != null)
            {
                using (var builder = BrivatecMessageBuilder.Command())
                {
                    var command = builder
                        .Write(PlatformCommand.SharedMessage)
                        .Write(id)
                        .Write(senderId)
                        .Write(payload)
                        .BuildCopy();
                    OnPublish.Invoke(id, command);
                }
            }
        }
    }
}
