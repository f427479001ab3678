/*
 * Decides whether a certificate chain is acceptable for a target URI, and may throw while doing
 * so.
 */
using System;

using Org.BouncyCastle.Asn1.X509;

namespace Org.BouncyCastle.Crypto.Tls
{
    public interface ICertificateVerifyer
    {
        /// <exception cref="Exception"></exception>
        bool IsValid(Uri targetUri, X509CertificateStructure[] certs);
    }
}
