/*
 * Builds and parses binary message bodies over one in-memory buffer. Each typed value is a
 * one-byte type tag followed by big-endian data, and each reader checks the tag before decoding.
 * Byte arrays carry a four-byte length prefix, strings add a trailing zero that their length
 * counts, and JSON is deflate-compressed into a byte-array record. Reads and writes share one
 * position, so values must be read in the order they were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Ixtarex.Engine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Online
{
    public class NetworkByteStream : IDisposable
    {
        /// <summary>
        /// Tag byte written before each typed value; readers return false when the tag they find is
        /// not the one they expect.
        /// </summary>
        private enum ETypeID : byte
        {
            TYPE_INT32 = 1,
            TYPE_UINT32 = 2,
            TYPE_BYTE = 3,
            TYPE_FLOAT = 4,
            TYPE_BYTE_ARRAY = 5,
            TYPE_C_STRING = 6,
            TYPE_BOOLEAN = 7,
            TYPE_INT64 = 8,
            TYPE_UINT64 = 9,
        }

        public MemoryStream Stream { get; }

        /// <summary>
        /// Write mode: starts empty with 1024 bytes of capacity, which the MemoryStream grows as
        /// needed.
        /// </summary>
        public NetworkByteStream()
        {
            Stream = new MemoryStream(1024);
        }
        /// <summary>
        /// Read mode: wraps the received buffer and trims it to the received length, so
        /// end-of-stream checks ignore unused buffer space.
        /// </summary>
        public NetworkByteStream(byte[] data, int length)
        {
            Stream = new MemoryStream(data);
            Stream.SetLength(length);
        }
        public bool WriteRawByte(byte value)
        {
            Stream.WriteByte(value);
            return true;
        }
        public bool WriteRawBytes(byte[] value)
        {
            Stream.Write(value, 0, value.Length);
            return true;
        }
        public bool WriteJson(JToken value)
        {
            using (MemoryStream tempStream = new MemoryStream())
            {
                // Compresses into a temporary buffer first because the record needs the compressed
                // length ahead of the data. The deflate stream is opened with leaveOpen true, so
                // disposing the writer chain flushes the compressed tail while tempStream stays
                // usable below.
                using (JsonWriter writer = new JsonTextWriter(new StreamWriter(new DeflateStream(tempStream, CompressionMode.Compress, true))))
                {
                    JsonSerializer ser = new JsonSerializer();
                    ser.Serialize(writer, value);
                    writer.Flush();
                }

                return WriteMemoryStream(tempStream);
            }
        }
        public JToken ReadJson()
        {
            using (MemoryStream tempStream = new MemoryStream())
            {
                if (ReadMemoryStream(tempStream))
                {
                    // Rewinds because the copy left the position at the end of the compressed
                    // data.
                    tempStream.Position = 0;

                    using (DeflateStream deflateStream = new DeflateStream(tempStream, CompressionMode.Decompress))
                    {
                        using (JsonReader reader = new JsonTextReader(new StreamReader(deflateStream)))
                        {
                            // Malformed JSON or corrupt deflate data yields null instead of an
                            // exception, which MessageJsonParam reports as a failed read.
                            try
                            {
                                return JToken.Load(reader);
                            }
                            catch (JsonReaderException)
                            {
                                return null;
                            }
                            catch (InvalidDataException)
                            {
                                return null;
                            }
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        public bool WriteMemoryStream(MemoryStream value)
        {
            // Layout is tag 5, a four-byte big-endian length, then the bytes; for example 300
            // bytes give 05 00 00 01 2C followed by the data.
            Stream.WriteByte((byte)ETypeID.TYPE_BYTE_ARRAY);
            var streamLen = (int)value.Length;
            var streamLenBytes = IPAddress.HostToNetworkOrder(streamLen);
            var bytes = BitConverter.GetBytes(streamLenBytes);
            Stream.Write(bytes, 0, bytes.Length);
            value.WriteTo(Stream);

            return true;
        }
        /// <summary>
        /// Accepts the record only as the last item in the stream: the declared length must equal
        /// exactly the bytes left after the prefix, and all of them are copied into value.
        /// </summary>
        public bool ReadMemoryStream(MemoryStream value)
        {
            var type = (ETypeID)Stream.ReadByte();
            if (type != ETypeID.TYPE_BYTE_ARRAY)
                return false;
            // Needs more than four bytes after the tag, so a record with zero data bytes is
            // rejected here.
            if (Stream.Position + 4 >= Stream.Length)
                return false;

            var bytes = new byte[4];
            Stream.Read(bytes, 0, bytes.Length);

            uint streamLen = BitConverter.ToUInt32(bytes, 0);
            streamLen = (uint)IPAddress.NetworkToHostOrder((int)streamLen);
            if (Stream.Length - Stream.Position != streamLen)
                return false;

            Stream.CopyTo(value);
            return true;
        }
        public bool WriteByteArray(byte[] value)
        {
            Stream.WriteByte((byte)ETypeID.TYPE_BYTE_ARRAY);
            var arrayLen = value.Length;
            var arrayLenBytes = IPAddress.HostToNetworkOrder(arrayLen);
            var bytes = BitConverter.GetBytes(arrayLenBytes);
            Stream.Write(bytes, 0, bytes.Length);
            Stream.Write(value, 0, value.Length);

            return true;
        }
        /// <summary>
        /// Overwrites bytes in place without growing the stream; the patched range may not reach
        /// the final byte, and the position returns to the end so later writes keep appending.
        /// </summary>
        public bool ReWriteRawBytes(byte[] value, int startOffset)
        {
            if (startOffset >= Stream.Length || startOffset + value.Length >= Stream.Length)
                return false;

            Stream.Seek(startOffset, SeekOrigin.Begin);
            Stream.Write(value, 0, value.Length);
            Stream.Seek(0, SeekOrigin.End);

            return true;
        }
        public bool ReadString(ref string value)
        {
            var type = (ETypeID)Stream.ReadByte();
            if (type != ETypeID.TYPE_C_STRING)
                return false;
            if (Stream.Position + 4 >= Stream.Length)
                return false;

            // Reads everything after the tag; its first four bytes are the length, which counts
            // the trailing zero, so the text is length - 1 bytes from offset 4.
            var bytes = new byte[Stream.Length - Stream.Position];
            Stream.Read(bytes, 0, (int)(Stream.Length - Stream.Position));

            uint length = BitConverter.ToUInt32(bytes, 0);
            length = (uint)IPAddress.NetworkToHostOrder((int)length);
            // A length of 0, or one claiming more bytes than were read, is rejected.
            if (length == 0 || length - 1 > bytes.Length - 4)
                return false;
            value = Encoding.UTF8.GetString(bytes, 4, (int)length - 1);
            return true;
        }
        public bool ReadLong(ref long value)
        {
            // Expects tag 8 followed by eight big-endian bytes, converted back to host order.
            var type = (ETypeID)Stream.ReadByte();
            if (type != ETypeID.TYPE_INT64)
                return false;
            if (Stream.Position + 4 >= Stream.Length)
                return false;

            var bytes = new byte[8];
            Stream.Read(bytes, 0, 8);

            long valueTmp = BitConverter.ToInt64(bytes, 0);
            value = IPAddress.NetworkToHostOrder(valueTmp);
            return true;
        }
        public void WriteLong(long value)
        {
            Stream.WriteByte((byte)ETypeID.TYPE_INT64);
            long valueTmp = IPAddress.HostToNetworkOrder(value);
            var bytes = BitConverter.GetBytes(valueTmp);
            Stream.Write(bytes, 0, bytes.Length);
        }
        public void WriteString(string value)
        {
            Stream.WriteByte((byte)ETypeID.TYPE_C_STRING);
            // Example: "hi" is written as 06, then 00 00 00 03, then its two bytes, then 00.
            int valueLen = Encoding.UTF8.GetByteCount(value) + 1;
            int valueLenTmp = IPAddress.HostToNetworkOrder(valueLen);
            var bytesLength = BitConverter.GetBytes(valueLenTmp);
            Stream.Write(bytesLength, 0, bytesLength.Length);
            var bytesValue = Encoding.UTF8.GetBytes(value);
            Stream.Write(bytesValue, 0, bytesValue.Length);
            Stream.WriteByte((byte)0);
        }

        public void Dispose() => Stream?.Dispose();
    }
}
