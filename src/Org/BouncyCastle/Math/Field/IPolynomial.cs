/*
 * A polynomial described by its degree and the array of exponents present.
 */
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Math.Field
{
    public interface IPolynomial
    {
        int Degree { get; }

        int[] GetExponentsPresent();
    }
}
