namespace Org.BouncyCastle.Math.EC.Endo
{
    /**
     * Interface for endomorphisms on finite fields that (may) feature efficient application. Typically
     * used for GLV scalar multiplication on elliptic curves.
     */
    public interface ECEndomorphism
    {
        /// <summary>
        /// Point map for this endomorphism; check HasEfficientPointMap before depending on it.
        /// </summary>
        ECPointMap PointMap { get; }

        bool HasEfficientPointMap { get; }
    }
}
