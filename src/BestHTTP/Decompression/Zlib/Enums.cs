/*
 * Option and state enums for the zlib compression code: compression mode, strategy, flush kind,
 * deflate flavor, block state and stream format.
 */
namespace BestHTTP.Decompression.Zlib
{
    internal enum BlockState { NeedMore, BlockDone, FinishStarted, FinishDone }
    public enum CompressionMode { Compress, Decompress }
    public enum CompressionStrategy { Default, Filtered, HuffmanOnly }
    internal enum DeflateFlavor { Store, Fast, Slow }
    public enum FlushType { None, Partial, Sync, Full, Finish }
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
