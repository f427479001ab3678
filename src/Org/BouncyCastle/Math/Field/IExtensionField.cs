/*
 * A finite field built over a subfield, exposing that subfield and its degree.
 */
namespace Org.BouncyCastle.Math.Field
{
    public interface IExtensionField
        : IFiniteField
    {
        IFiniteField Subfield { get; }

        int Degree { get; }
    }
}
