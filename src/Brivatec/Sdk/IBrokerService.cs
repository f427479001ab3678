/*
 * Contract for a message broker keyed by Guid ids, covering subscribe, unsubscribe, publishing
 * payloads tagged with a sender id, and syncing a from-to range. The members marked obsolete
 * direct callers to the three-argument Publish and to ISharedModelService.
 */
using System;

namespace Brivatec.Sdk
{
    public interface IBrokerService
    {
        void Subscribe(Guid id);

        /// <summary>
        /// Takes a numeric request id instead of a Guid and returns nothing, so the id of whatever
        /// is created is not returned by this call.
        /// </summary>
        void CreateAndSubscribe(long requestId);

        void Unsubscribe(Guid id);

        void Publish(Guid id, Guid senderId, byte[] payload);

        void Sync(Guid id, long from, long to);

        /*
         * DEPRECATED BELOW!
         */

        [Obsolete("Use 'Publish(id, publicId, payload)' for sending shared messages")]
        void Publish(Guid id, Guid senderId, byte commandType, byte[] payload);

        [Obsolete("Use 'ISharedModelService.CreateSharedModel(data)'")]
        void CreateSharedModel(byte[] data);

        [Obsolete("Use 'ISharedModelService.LoadSharedModel(id)'")]
        void LoadSharedModel(Guid id);

        [Obsolete("Use 'ISharedModelService.UnloadSharedModel(id)'")]
        void UnloadSharedModel(Guid id);
    }
}
