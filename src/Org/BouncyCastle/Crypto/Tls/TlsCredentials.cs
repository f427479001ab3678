namespace Org.BouncyCastle.Crypto.Tls
{
    /// <summary>
    /// Common base for agreement, encryption and signer credentials; each one exposes its
    /// certificate.
    /// </summary>
    public interface TlsCredentials
    {
        /// <returns>a <see cref="Certificate"/> containing the client certificate</returns>
        Certificate Certificate { get; }
    }
}
