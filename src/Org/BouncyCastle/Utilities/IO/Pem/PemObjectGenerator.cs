namespace Org.BouncyCastle.Utilities.IO.Pem
{
    /// <summary>
    /// Base interface for all pem objects.
    /// </summary>
    public interface PemObjectGenerator
    {
        /// <summary>
        /// Generates a Pem Object from pem production details.
        /// </summary>
        PemObject Generate();
    }
}
