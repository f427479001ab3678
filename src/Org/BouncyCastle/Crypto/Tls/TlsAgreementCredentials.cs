/*
 * Credentials that derive agreement bytes from a peer's public key, possibly raising IOException.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsAgreementCredentials
        : TlsCredentials
    {
        /// <exception cref="System.IO.IOException"></exception>
        byte[] GenerateAgreement(AsymmetricKeyParameter peerPublicKey);
    }
}
