using System.IO;

namespace Org.BouncyCastle.Utilities.Encoders
{
    /// <summary>
    /// General interface for an Encoder.
    /// </summary>
    /// <remarks>
    /// This interface defines the standard functions implemented by Encoders in this namespace,
    /// and should be used by clients of this namespace to access these classes allowing easy
    /// substitution.
    /// For example:
    /// <code>
    /// IEncoder encoder = new HexEncoder();
    /// encoder.Encode(data, 0, data.Length, outStream);
    /// Stream inStream = encoder.Decode(encodedString);
    /// </code>
    /// Note that the Decode() function with the single string below is defined as an extension
    /// method for the IEncoder interface in Org.BouncyCastle.Utilities.Encoders.BinaryEncoders.cs. 
    /// </remarks>
    public interface IEncoder
    {
        /**
        * encode the input data producing a base 64 output stream.
        *
        * @return the number of bytes produced.
        */
        int Encode(byte[] data, int off, int length, Stream outStream);

        /**
        * Decode the base 64 data producing a byte array.
        *
        * @return the number of bytes produced.
        */
        int Decode(byte[] data, int off, int length, Stream outStream);

        /**
        * decode the string data producing a byte array.
        *
        * @return the number of bytes produced.
        */
        int DecodeString(string data, Stream outStream);
    }
}
