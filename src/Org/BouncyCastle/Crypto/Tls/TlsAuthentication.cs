/*
 * Receives the server's certificate and supplies client credentials in answer to a certificate
 * request; both methods may raise IOException.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsAuthentication
    {
        /// <exception cref="System.IO.IOException"></exception>
        void NotifyServerCertificate(Certificate serverCertificate);

        /// <exception cref="System.IO.IOException"></exception>
        TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
    }
}
