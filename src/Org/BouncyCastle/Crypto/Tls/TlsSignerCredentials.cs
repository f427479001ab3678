/*
 * Credentials that sign a given hash and report their signature-and-hash algorithm.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsSignerCredentials
        : TlsCredentials
    {
        byte[] GenerateCertificateSignature(byte[] hash);
        SignatureAndHashAlgorithm SignatureAndHashAlgorithm { get; }
    }
}
