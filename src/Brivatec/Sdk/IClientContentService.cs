/*
 * Client content service that loads items for a transaction and reports success through the
 * onLoaded bool callback. It also reads cached checksums by definition type and path, and aborts
 * pending requests.
 */
using System;
using System.Collections.Generic;

namespace Brivatec.Sdk
{
    public interface IClientContentService : IContentService
    {
        void LoadContent(Guid transactionId, string definitionType, string path, List<ClientContentItem> items, Action<bool> onLoaded);

        List<byte[]> GetCachedChecksums(string definitionType, string path);

        void AbortRequests();
    }
}
