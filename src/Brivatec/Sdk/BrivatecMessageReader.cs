using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brivatec.Sdk {
    /// <summary>
    /// The exact opposite of the <see cref="BrivatecMessageBuilder"/> - it takes a message payload (bytes) and provides facilities
    /// to fetch types from it in an order
    /// </summary>
    public sealed class BrivatecMessageReader {
        private static Encoding encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        private readonly byte[] message;
        private readonly int offset;
        private int readOffset;
        private int headerSize;
        /// <summary>
        /// This is an instance field, not a constant, because the constructor sets it to 0 for
        /// headerless input.
        /// </summary>
        int MessageLengthSize = 4;
        private int messageLength;

        /// <summary>
        /// <see cref="BrivatecMessageReader"/>  constructor. Takes an entire message
        /// </summary>
        /// <param name="message">the raw data contained in the message, including the header</param>
        public BrivatecMessageReader(byte[] message) : this(message, 0, 1) { }

        /// <summary>
        /// <see cref="BrivatecMessageReader"/>  constructor. Takes an entire message
        /// </summary>
        /// <param name="message">an message slice containing the raw bytes contained in the message, including the header</param>
        public BrivatecMessageReader(ArraySegment<byte> message) : this(message.Array, message.Offset, 1) { }

        /// <summary>
        /// <see cref="BrivatecMessageReader"/>  constructor. Takes an entire message
        /// </summary>
        /// <param name="message">the raw data contained in the message, including the header</param>
        /// <param name="offset">the offset in the message</param>
        /// <param name="headerSize">the size of message header</param>
        public BrivatecMessageReader(byte[] message, int offset, int headerSize) {
            if (message == null) {
                throw new ArgumentNullException("message");
            }

            this.message = message;
            this.offset = offset;
            this.headerSize = headerSize;

            // If less than a length field follows the header or headerSize is 0, the rest of the
            // array is payload read from offset. MessageLengthSize then drops to 0, so the end-of-payload
            // sums below leave it out. Otherwise the layout is header, 4-byte length, payload.
            // Example: offset 0 and headerSize 1 take the length from bytes 1 to 4 and start
            // reading at 5.
            if (message.Length - offset - headerSize < MessageLengthSize || headerSize == 0) {
                MessageLengthSize = 0;
                this.readOffset = offset;
                this.messageLength = message.Length - offset - headerSize;
            } else {
                this.readOffset = offset + headerSize + MessageLengthSize;
                this.messageLength = BitConverter.ToInt32(message, offset + headerSize);
            }
        }

        /// <summary>
        /// Return a slice of the message that contains the header
        /// </summary>
        public ArraySegment<byte> Header {
            get { return new ArraySegment<byte>(this.message, this.offset, this.headerSize); }
        }

        public bool HasMoreData {
            get {
                // The payload ends at offset + headerSize + 4 + length, e.g. offset 0, header 1
                // and length 4 give 9.
                return this.readOffset < this.offset + this.messageLength + headerSize + MessageLengthSize;
            }
        }

        public byte[] GetRaw() {
            return this.message;
        }

        /// <summary>
        /// Frames are read back to back from one array, and the next frame starts where this one
        /// ends with an assumed one-byte header. Returns false when the array ends exactly at this
        /// frame's end.
        /// </summary>
        public bool TryReadNextMessage(out BrivatecMessageReader reader) {
            if (this.message.Length > this.offset + this.messageLength + headerSize + MessageLengthSize) {
                reader = new BrivatecMessageReader(this.message, this.offset + this.messageLength + headerSize + MessageLengthSize, 1);
                return true;
            }

            reader = null;
            return false;
        }

        /// <summary>
        /// Reads an <see cref="Guid"/> from the message
        /// </summary>
        /// <returns>the <see cref="Guid"/> instance</returns>
        public Guid ReadGuid() {
            // Consumes 16 bytes in the order Write(Guid) produced them.
            byte[] guidBytes = new byte[16];

            Buffer.BlockCopy(this.message, this.readOffset, guidBytes, 0, 16);

            Guid value = new Guid(guidBytes);
            this.readOffset += 16;
            return value;
        }

        /// <summary>
        /// Reads a byte from the message
        /// </summary>
        /// <returns>the byte</returns>
        public byte ReadByte() {
            return this.message[this.readOffset++];
        }

        /// <summary>
        /// Reads a boolean from the message
        /// </summary>
        /// <returns>the boolean</returns>
        public bool ReadBool() {
            // Any nonzero byte reads as true.
            return BitConverter.ToBoolean(this.message, this.readOffset++);
        }

        /// <summary>
        /// Reads a short from the message
        /// </summary>
        /// <returns>the short</returns>
        public short ReadInt16() {
            // BitConverter uses host byte order, which matches the builder's
            // least-significant-first layout on little-endian hosts.
            short value = BitConverter.ToInt16(this.message, this.readOffset);
            this.readOffset += 2;
            return value;
        }

        /// <summary>
        /// Reads an integer from the message
        /// </summary>
        /// <returns>the integer</returns>
        public int ReadInt32() {
            int value = BitConverter.ToInt32(this.message, this.readOffset);
            this.readOffset += 4;
            return value;
        }

        /// <summary>
        /// Reads a long from the message
        /// </summary>
        /// <returns>the long</returns>
        public long ReadInt64() {
            long value = BitConverter.ToInt64(this.message, this.readOffset);
            this.readOffset += 8;
            return value;
        }

        /// <summary>
        /// Reads a unsigned short from the message
        /// </summary>
        /// <returns>the unsigned short</returns>
        public ushort ReadUInt16() {
            ushort value = BitConverter.ToUInt16(this.message, this.readOffset);
            this.readOffset += 2;
            return value;
        }

        /// <summary>
        /// Reads an unsigned integer from the message
        /// </summary>
        /// <returns>the unsigned integer</returns>
        public uint ReadUInt32() {
            uint value = BitConverter.ToUInt32(this.message, this.readOffset);
            this.readOffset += 4;
            return value;
        }

        /// <summary>
        /// Reads an unsigned long from the message
        /// </summary>
        /// <returns>the unsigned long</returns>
        public ulong ReadUInt64() {
            ulong value = BitConverter.ToUInt64(this.message, this.readOffset);
            this.readOffset += 8;
            return value;
        }

        /// <summary>
        /// Reads an string from the message
        /// </summary>
        /// <returns>the string instance</returns>
        public string ReadString() {
            var length = 0;

            // At or past the payload end, no prefix is read and an empty string is returned
            // without moving the cursor. A negative prefix, or one larger than what remains after
            // it, throws FormatException. Bytes that are not valid UTF-8 throw from the decoder.
            if (this.readOffset < this.offset + this.messageLength + headerSize + MessageLengthSize) {
                length = BitConverter.ToInt32(this.message, this.readOffset);
                if (length < 0 || length > this.offset + this.messageLength + headerSize + MessageLengthSize - this.readOffset - 4) {
                    throw new FormatException("Failed to read object. Size of an object exceeds size of remaining payload");
                }

                this.readOffset += 4;
            }
            var value = encoding.GetString(this.message, this.readOffset, length);
            this.readOffset += length;

            return value;
        }

        /// <summary>
        /// Reads an array of strings from the array
        /// </summary>
        /// <returns>the array of strings</returns>
        public string[] ReadStringArray() {
            int count = this.ReadInt32();
            // The count may not exceed the bytes left in the payload, which caps the size of the
            // array allocated below.
            if (count < 0 || count > this.offset + this.messageLength + headerSize + MessageLengthSize - this.readOffset) {
                throw new FormatException("Failed to read object. Size of an object exceeds size of remaining payload");
            }
            string[] stringArray = new string[count];

            for (int i = 0; i < stringArray.Length; i++) {
                stringArray[i] = this.ReadString();
            }

            return stringArray;
        }

        /// <summary>
        /// Readd a dictionary with key-value pair of string
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> ReadDictionary() {
            var count = ReadUInt16();
            var dictionary = new Dictionary<string, string>(count);
            for (int i = 0; i < count; i++) {
                // Arguments are evaluated left to right, so the key is read before its value,
                // matching the builder. A repeated key makes Dictionary.Add throw
                // ArgumentException.
                dictionary.Add(this.ReadString(), this.ReadString());
            }

            return dictionary;
        }

        /// <summary>
        /// Read an array of bytes from the message
        /// </summary>
        /// <returns></returns>
        public ArraySegment<byte> ReadBytes() {
            var count = 0;

            // The end-of-payload and bounds rules are the same as in ReadString, and at the end an
            // empty segment is returned.
            if (this.readOffset < this.offset + this.messageLength + headerSize + MessageLengthSize) {
                count = BitConverter.ToInt32(this.message, this.readOffset);
                if (count < 0 || count > this.offset + this.messageLength + headerSize + MessageLengthSize - this.readOffset - 4) {
                    throw new FormatException("Failed to read object. Size of an object exceeds size of remaining payload");
                }

                this.readOffset += 4;
            }

            // The segment shares the message array and copies nothing. Use ReadBytesCopy to get
            // bytes independent of it.
            var value = new ArraySegment<byte>(this.message, this.readOffset, count);
            this.readOffset += count;

            return value;
        }

        public byte[] ReadBytesCopy() {
            var segment = this.ReadBytes();
            var copy = new byte[segment.Count];
            System.Buffer.BlockCopy(segment.Array, segment.Offset, copy, 0, segment.Count);

            return copy;
        }

        /// <summary>
        /// Reads count raw bytes with no length prefix, bounded by the end of the array rather than
        /// the end of this frame.
        /// </summary>
        public byte[] ReadBytesCopy(int count) {
            if (count < 0 || count > this.message.Length - this.readOffset) {
                throw new ArgumentOutOfRangeException("count");
            }
            var copy = new byte[count];
            Buffer.BlockCopy(this.message, this.readOffset, copy, 0, count);
            this.readOffset += count;
            return copy;
        }

        public StreamReader ReadStream() {
            var bytes = this.ReadBytes();
            // A read-only stream over the same array, with text decoded by the strict UTF-8
            // encoding.
            MemoryStream ms = new MemoryStream(bytes.Array, bytes.Offset, bytes.Count, writable: false);
            return new StreamReader(ms, encoding);
        }
    }
}
