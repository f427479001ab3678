/*
 * Credentials that decrypt an encrypted pre-master secret into its raw bytes.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsEncryptionCredentials
        : TlsCredentials
    {
        /// <exception cref="System.IO.IOException"></exception>
        byte[] DecryptPreMasterSecret(byte[] encryptedPreMasterSecret);
    }
}
