namespace Org.BouncyCastle.Math.EC.Endo
{
    /**
     * Interface for efficient endomorphisms that admit GLV scalar decomposition
     */
    public interface GlvEndomorphism
        : ECEndomorphism
    {
        /// <summary>
        /// Splits k into smaller components so multiplication can use the endomorphism.
        /// </summary>
        BigInteger[] DecomposeScalar(BigInteger k);
    }
}
