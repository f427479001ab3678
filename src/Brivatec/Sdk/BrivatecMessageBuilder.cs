using System;
using System.Collections.Generic;
using System.Text;

namespace Brivatec.Sdk {
    /// <summary>
    /// Builds one frame laid out as header, then a 4-byte payload length, then the payload. Every
    /// builder on a thread writes into the same thread-static array (512 KB, grown to the largest
    /// maximum size asked for), so a segment returned by Build stays valid only until the next
    /// builder is created on that thread. Use BuildCopy to keep the bytes.
    /// </summary>
    public sealed class BrivatecMessageBuilder : IDisposable {
        private static readonly byte[] CommandHeader = new byte[] { 0 };
        private static readonly byte[] ZeroHeader = new byte[] { 0 };
        private const int MessageLengthSize = sizeof(int);
        private const int DefaultBufferSize = 1024 * 512;

        /// <summary>
        /// ThreadStatic gives each thread its own array, so builders on different threads never
        /// share bytes. Field initializers do not run per thread, which is why the constructor
        /// allocates the array on first use.
        /// </summary>
        [ThreadStatic]
        private static byte[] clientBuffer;
        private readonly byte[] buffer;
        private int offset;
        private static readonly Encoding encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        private BrivatecMessageBuilder(byte[] header, int maxSize) {
            if (header.Length > maxSize) {
                throw new ArgumentException("Message header size exceeds maximum message size");
            }

            if (clientBuffer == null || clientBuffer.Length < maxSize) {
                clientBuffer = new byte[System.Math.Max(DefaultBufferSize, maxSize)];
            }
            this.buffer = clientBuffer;

            // The header bytes go first, and Build fills in the length slot that follows them.
            header.CopyTo(buffer, 0);

            // length(4), header(x), payload(y)
            this.offset = header.Length + MessageLengthSize;
        }

        /// <summary>
        /// Create a new builder with the command message type set in the header
        /// </summary>        
        public static BrivatecMessageBuilder Command() {
            return new BrivatecMessageBuilder(CommandHeader, 1024 * 1024);
        }

        /// <summary>
        /// Create a new builder with the package message type set in the header
        /// </summary>        
        public static BrivatecMessageBuilder Package(int size = 1024 * 1024) {
            return new BrivatecMessageBuilder(ZeroHeader, size);
        }

        /// <summary>
        /// Create a new builder with the command message type set in the header 
        /// </summary>
        /// <param name="sequence">Sequence number of the message</param>
        public static BrivatecMessageBuilder CommandResponse(long sequence) {
            // The 8-byte sequence is written before anything else, so it is the first payload
            // field a reader sees.
            return new BrivatecMessageBuilder(ZeroHeader, 1024 * 1024 * 5).Write(sequence);
        }

        /// <summary>
        /// Create a new builder with the command message type in the header
        /// </summary>
        /// <param name="sequence">Sequence number of the request message</param>
        /// <param name="response">The serialized payload of the command response</param>
        public static BrivatecMessageBuilder CommandResponse(long sequence, ArraySegment<byte> response) {
            // The response is appended without a length prefix, so the reader takes whatever
            // follows the sequence up to the frame end.
            return new BrivatecMessageBuilder(ZeroHeader, 1024 * 1024 * 5).Write(sequence).WriteRaw(response.Array, response.Offset, response.Count);
        }

        /// <summary>
        /// Writes a byte value to the byte array
        /// </summary>
        /// <param name="value">the byte value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(byte value) {
            buffer[offset++] = value;
            return this;
        }

        /// <summary>
        /// Writes a boolean value to the byte array
        /// </summary>
        /// <param name="value">the boolean value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(bool value) {
            // Convert.ToByte maps true to 1 and false to 0.
            buffer[offset++] = Convert.ToByte(value);
            return this;
        }

        /// <summary>
        /// Writes a integer value to the byte array
        /// </summary>
        /// <param name="value">the integer value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(int value) {
            // The least significant byte goes first, e.g. 0x12345678 is written as 78 56 34 12.
            // BrivatecMessageReader decodes with BitConverter and expects this order.
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
            return this;
        }

        /// <summary>
        /// Writes a unsigned integer value to the byte array
        /// </summary>
        /// <param name="value">the unsigned integer value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(uint value) {
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
            return this;
        }

        /// <summary>
        /// Writes a short value to the byte array
        /// </summary>
        /// <param name="value">the short value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(short value) {
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            return this;
        }

        /// <summary>
        /// Writes a ushort value to the byte array
        /// </summary>
        /// <param name="value">the ushort value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(ushort value) {
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            return this;
        }

        /// <summary>
        /// Writes a long value to the byte array
        /// </summary>
        /// <param name="value">the long value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(long value) {
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
            buffer[offset++] = (byte)(value >> 32);
            buffer[offset++] = (byte)(value >> 40);
            buffer[offset++] = (byte)(value >> 48);
            buffer[offset++] = (byte)(value >> 56);
            return this;
        }

        /// <summary>
        /// Writes a ulong value to the byte array
        /// </summary>
        /// <param name="value">the ulong value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(ulong value) {
            buffer[offset++] = (byte)value;
            buffer[offset++] = (byte)(value >> 8);
            buffer[offset++] = (byte)(value >> 16);
            buffer[offset++] = (byte)(value >> 24);
            buffer[offset++] = (byte)(value >> 32);
            buffer[offset++] = (byte)(value >> 40);
            buffer[offset++] = (byte)(value >> 48);
            buffer[offset++] = (byte)(value >> 56);
            return this;
        }

        /// <summary>
        /// Writes a <see cref="Guid"/> value to the byte array
        /// </summary>
        /// <param name="guid">the guid value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(Guid guid) {
            // Writes 16 bytes in Guid.ToByteArray order, which new Guid(byte[]) in the reader
            // undoes.
            var guidBytes = guid.ToByteArray();
            guidBytes.CopyTo(buffer, this.offset);
            this.offset += guid.ToByteArray().Length;
            return this;
        }

        /// <summary>
        /// Writes a byte array value to the byte array
        /// </summary>
        /// <param name="value">the array to write</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(byte[] value) {
            // The int length prefix comes before the bytes. A null array throws here before
            // anything is written.
            Write(value.Length);

            Buffer.BlockCopy(value, 0, this.buffer, offset, value.Length);
            offset += value.Length;

            return this;
        }

        /// <summary>
        /// There is no length prefix, so the reader has to know the count, for example by reading
        /// to the frame end or calling ReadBytesCopy(count).
        /// </summary>
        public BrivatecMessageBuilder WriteRaw(byte[] value, int index, int count) {
            Buffer.BlockCopy(value, index, this.buffer, offset, count);
            offset += count;

            return this;
        }

        /// <summary>
        /// Writes a byte array to the byte array
        /// </summary>
        /// <param name="value">the value to write</param>
        /// <param name="index">the index to write from</param>
        /// <param name="count">the number of bytes to write</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(byte[] value, int index, int count) {
            Write(count);

            Buffer.BlockCopy(value, index, this.buffer, offset, count);
            offset += count;

            return this;
        }

        /// <summary>
        /// Writes a string value to the byte array
        /// </summary>
        /// <param name="value">the string value</param>
        /// <returns>the builder instance</returns>
        public BrivatecMessageBuilder Write(string value) {
            // The prefix counts encoded bytes, not chars: "é" is one char but two UTF-8 bytes. The
            // strict encoding throws on text it cannot encode, such as a lone surrogate, and it
            // emits no BOM.
            var count = encoding.GetByteCount(value);
            Write(count);

            encoding.GetBytes(value, 0, value.Length, this.buffer, this.offset);
            offset += count;

            return this;
        }

        /// <summary>
        /// Writes an array of string to the byte array
        /// </summary>
        /// <param name="value">The string value array to write</param>
        /// <returns></returns>
        public BrivatecMessageBuilder Write(string[] value) {
            // The element count comes first, then each string with its own length prefix, as
            // ReadStringArray expects.
            Write(value.Length);
            for (var i = 0; i < value.Length; i++) {
                this.Write(value[i]);
            }
            return this;
        }

        /// <summary>
        /// Writes dictionary (key-value pair of strings) to the array
        /// </summary>
        /// <param name="dictionary"></param>
        public BrivatecMessageBuilder Write(Dictionary<string, string> dictionary) {
            // The count travels as 16 bits to match ReadDictionary's ReadUInt16, and each key is
            // written just before its value.
            Write((ushort)dictionary.Count);
            foreach (var kvp in dictionary) {
                Write(kvp.Key).Write(kvp.Value);
            }

            return this;
        }

        /// <summary>
        /// Returns an <see cref="ArraySegment{Byte}"/> that indicates the slice of byte array that contains the message
        /// </summary>
        /// <returns>An <see cref="ArraySegment{Byte}"/> of bytes that represent the message</returns>
        public ArraySegment<byte> Build() {
            // The length excludes the one-byte header and the length field itself, and is stored
            // at index 1 right after the header. Example: a single Write(int) leaves offset at 9,
            // so the length is 9 - 1 - 4 = 4.
            WriteInternal((uint)(this.offset - 1 - MessageLengthSize), 1);
            return new ArraySegment<byte>(this.buffer, 0, this.offset);
        }

        /// <summary>
        /// Returns a detached array that survives later builders on the same thread.
        /// </summary>
        public byte[] BuildCopy() {
            var built = Build();
            byte[] copy = new byte[built.Count];
            System.Buffer.BlockCopy(built.Array, built.Offset, copy, 0, built.Count);
            return copy;
        }

        /// <summary>
        /// There is nothing to release, because the buffer belongs to the thread rather than the
        /// builder.
        /// </summary>
        public void Dispose() { }

        private void WriteInternal(uint value, int index) {
            this.buffer[index] = (byte)value;
            this.buffer[index + 1] = (byte)(value >> 8);
            this.buffer[index + 2] = (byte)(value >> 16);
            this.buffer[index + 3] = (byte)(value >> 24);
        }
    }
}
