/*
 * Base for every wire message: a fixed header followed by a payload the subclass writes. The
 * header holds a start marker, a 16-bit type id, the payload length, a timestamp, an index and an
 * RPC key, all big-endian. Serialize writes the header with a zero length, lets the subclass
 * append its payload, then patches in the real length; ParseHead decodes the same layout from a
 * received buffer. Header values are set through SetInternals and are read-only outside the class.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Game.Online
{
    public abstract class NetworkMessage
    {
        /// <summary>
        /// Marker that must open every header; ParseHead rejects buffers starting with any other
        /// byte.
        /// </summary>
        public const byte k_HeadStartByte = 132;

        public const int k_HeadStartByteOffset = 0;
        /// <summary>
        /// Offsets: marker at 0, type at 1, length at 3, timestamp at 7, index at 11, RPC key at
        /// 15, for 19 bytes in all.
        /// </summary>
        public const int k_HeadMessageTypeOffset = 1;
        public const int k_HeadPayloadLengthOffset = 1 + sizeof(short);
        public const int k_HeadTimeStampOffset = 1 + sizeof(short) + sizeof(int);
        public const int k_HeadIndexOffset = 1 + sizeof(short) + sizeof(int) + sizeof(int);
        public const int k_HeadRpcKeyOffset = 1 + sizeof(short) + sizeof(int) + sizeof(int) + sizeof(int);
        public const int k_HeadSize = 1 + sizeof(short) + sizeof(int) + sizeof(int) + sizeof(int) + sizeof(int);

        public string Name { get; private set; }
        public ushort Id { get; private set; }
        public uint Timestamp { get; private set; }
        public uint Index { get; private set; }
        public uint RpcKey { get; private set; }
        /// <summary>
        /// Payload length as given to SetInternals; Serialize measures the stream instead of using
        /// it.
        /// </summary>
        public uint Size { get; private set; }
        public bool MakeDirt { get; private set; }
        public bool CacheDuringLogin { get; private set; }

        public abstract bool DeserializePayload(NetworkByteStream stream);

        protected abstract bool SerializePayload(NetworkByteStream stream);

        public bool Serialize(NetworkByteStream stream)
        {
            // Converted to network order before splitting into bytes, since BitConverter emits
            // host order.
            short msgType = IPAddress.HostToNetworkOrder((short)Id);
            int contentSize = 0;
            int timestampTmp = IPAddress.HostToNetworkOrder((int)Timestamp);
            int indexTmp = IPAddress.HostToNetworkOrder((int)Index);
            int rpcKeyTmp = IPAddress.HostToNetworkOrder((int)RpcKey);
            

            stream.WriteRawByte(k_HeadStartByte);
            stream.WriteRawBytes(BitConverter.GetBytes(msgType));

            // Remembers where the length field starts so it can be patched once the payload is
            // written.
            int contentSizePositionOffset = (int)stream.Stream.Length;
            stream.WriteRawBytes(BitConverter.GetBytes(contentSize));///Content size of the message, without this segment.
            stream.WriteRawBytes(BitConverter.GetBytes(timestampTmp));
            stream.WriteRawBytes(BitConverter.GetBytes(indexTmp));
            stream.WriteRawBytes(BitConverter.GetBytes(rpcKeyTmp));

            if (SerializePayload(stream))
            {
                // The length is total stream length minus the header size, which matches the
                // payload only if the stream was empty when Serialize began. Example: "hi" adds 8
                // payload bytes, the stream is 27 bytes, and 8 is written.
                contentSize = IPAddress.HostToNetworkOrder((int)stream.Stream.Length - k_HeadSize);

                stream.ReWriteRawBytes(BitConverter.GetBytes(contentSize), contentSizePositionOffset);
                return true;
            }

            // On payload failure the header written so far stays in the stream.
            return false;
        }

        internal void SetInternals(string name, ushort type, uint payloadSize, uint timestamp, uint messageIndex, uint rpcKey, bool makeSaveDirty, bool cacheDuringLogin)
        {
            Name = name;
            Id = type;
            Size = payloadSize;
            Timestamp = timestamp;
            Index = messageIndex;
            RpcKey = rpcKey;
            MakeDirt = makeSaveDirty;
            CacheDuringLogin = cacheDuringLogin;
        }

        /// <summary>
        /// The buffer must hold at least 19 bytes; on a wrong marker all other outputs are zeroed
        /// and false is returned. Unsigned fields pass through signed casts because
        /// NetworkToHostOrder has only signed overloads.
        /// </summary>
        public static bool ParseHead(byte[] readBuffer, out byte startByte, out ushort type, out uint payloadSize, out uint timestamp, out uint messageIndex, out uint rpcKey)
        {
            startByte = readBuffer[k_HeadStartByteOffset];
            if (startByte != k_HeadStartByte)
            {
                type = 0;
                payloadSize = 0;
                timestamp = 0;
                messageIndex = 0;
                rpcKey = 0;

                return false;
            }

            ushort messageTypeTmp = BitConverter.ToUInt16(readBuffer, NetworkMessage.k_HeadMessageTypeOffset);
            type = (ushort)IPAddress.NetworkToHostOrder((short)messageTypeTmp);

            uint payloadSizeTmp = BitConverter.ToUInt32(readBuffer, NetworkMessage.k_HeadPayloadLengthOffset);
            payloadSize = (uint)IPAddress.NetworkToHostOrder((int)payloadSizeTmp);

            uint timestampTmp = BitConverter.ToUInt32(readBuffer, NetworkMessage.k_HeadTimeStampOffset);
            timestamp = (uint)IPAddress.NetworkToHostOrder((int)timestampTmp);

            uint indexTmp = BitConverter.ToUInt32(readBuffer, NetworkMessage.k_HeadIndexOffset);
            messageIndex = (uint)IPAddress.NetworkToHostOrder((int)indexTmp);

            uint rpcKeyTmp = BitConverter.ToUInt32(readBuffer, NetworkMessage.k_HeadRpcKeyOffset);
            rpcKey = (uint)IPAddress.NetworkToHostOrder((int)rpcKeyTmp);

            return true;
        }
    }
}
