namespace Org.BouncyCastle.Crypto.Tls
{
    /// <summary>Base interface for a factory of TLS ciphers.</summary>
    public interface TlsCipherFactory
    {
        /// <exception cref="System.IO.IOException"></exception>
        TlsCipher CreateCipher(TlsContext context, int encryptionAlgorithm, int macAlgorithm);
    }
}
