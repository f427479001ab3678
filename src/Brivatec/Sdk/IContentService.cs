/*
 * Returns content bytes for a transaction id.
 */
using System;

namespace Brivatec.Sdk
{
    public interface IContentService
    {
        byte[] GetContent(Guid transactionId);
    }
}
