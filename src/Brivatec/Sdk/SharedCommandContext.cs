using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Context for one shared model. Guarded actions take effect only on the client that sent the
    /// command, and at most once per sequence.
    /// </summary>
    public sealed class SharedCommandContext
    {
        private readonly Brivatec.Sdk.Serializers.ISerializer _serializer;
        public Guid SharedModelId;
        public Guid SenderId;
        public SharedModel SharedModel;
        private bool _updateHighestExecutedSequence;

        public SharedCommandContext(Guid publicId, Guid sharedModelId, SharedModel sharedModel, long highestExecutedSequence, Brivatec.Sdk.Serializers.ISerializer serializer)
        {
            PublicId = publicId;
            SharedModelId = sharedModelId;
            SharedModel = sharedModel;
            HighestExecutedSequence = highestExecutedSequence;
            _serializer = serializer;
        }

        public Guid PublicId { get; private set; }
        public long HighestExecutedSequence { get; private set; }

        /// <summary>
        /// Must be set before any guarded action is called, because CanExecute reads Sequence from
        /// it.
        /// </summary>
        public ICommandExecutionContext2 BrivatecContext { get; set; }

        /// <summary>
        /// Moves the watermark to the command's sequence only if a guarded action ran. A command
        /// with no effects leaves it unchanged.
        /// </summary>
        public void PostExecute() {
            if (_updateHighestExecutedSequence) {
                _updateHighestExecutedSequence = false;
                HighestExecutedSequence = BrivatecContext.Sequence;
            }
        }


        public void SaveDiscoverable(IDiscoverable discoverable)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.DiscoveryService.SaveDiscoverable(DiscoverySink.Shared, SharedModelId, discoverable);

            _updateHighestExecutedSequence = true;
        }

        public void SaveWorldDiscoverable(IDiscoverable discoverable, string id)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.DiscoveryService.SaveDiscoverable(DiscoverySink.World, id, discoverable);

            _updateHighestExecutedSequence = true;
        }

        public bool TryCreateWorldDiscoverable(IDiscoverable discoverable, string id)
        {
            if (!CanExecute()) {
                return false;
            }

            // The flag is set even when creation fails, so a replay of the same sequence will not
            // try again.
            var res = BrivatecContext.DiscoveryService.TryCreateDiscoverable(DiscoverySink.World, id, discoverable);

            _updateHighestExecutedSequence = true;

            return res;
        }

        /// <summary>
        /// With HighestExecutedSequence at 7, a replayed command with sequence 7 is skipped and
        /// sequence 8 runs. Commands from other senders never run effects here.
        /// </summary>
        private bool CanExecute()
        {
            return SenderId == PublicId && BrivatecContext.Sequence > HighestExecutedSequence;
        }
        public void SendTrustedCommand(TrustedCommand command)
        {
            if (!CanExecute()) {
                return;
            }

            byte[] data = _serializer.SerializeWithType(command);
            BrivatecContext.InboxService.Send(TrustedCommandType.Script, data);

            _updateHighestExecutedSequence = true;
        }


        public void PublishCommand(Guid brokerId, ISharedCommand command)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.SharedModelService.Execute(brokerId, PublicId, _serializer.SerializeWithType(command));

            _updateHighestExecutedSequence = true;
        }

        public void PublishMessage(Guid brokerId, ISharedMessage message)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.BrokerService.Publish(brokerId, PublicId, _serializer.SerializeWithType(message));

            _updateHighestExecutedSequence = true;
        }


        public void CreateAndSubscribeBroker(long requestId)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.BrokerService.CreateAndSubscribe(requestId);

            _updateHighestExecutedSequence = true;
        }

        public void SubscribeBroker(Guid brokerId)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.BrokerService.Subscribe(brokerId);

            _updateHighestExecutedSequence = true;
        }

        public void UnsubscribeBroker(Guid brokerId)
        {
            if (!CanExecute()) {
                return;
            }

            BrivatecContext.BrokerService.Unsubscribe(brokerId);

            _updateHighestExecutedSequence = true;
        }
    }
}
