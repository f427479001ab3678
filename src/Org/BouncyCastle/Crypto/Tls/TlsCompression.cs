/*
 * Wraps streams for compression and for decompression; each method takes and returns a Stream and
 * may raise IOException.
 */
using System.IO;

namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsCompression
    {
        /// <exception cref="System.IO.IOException"></exception>
        Stream Compress(Stream output);

        /// <exception cref="System.IO.IOException"></exception>
        Stream Decompress(Stream output);
    }
}
