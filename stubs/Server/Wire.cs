// Stand-in for the game server's wire format, as the game's GameSocket/NetworkMessage/NetworkByteStream define it:
// a 19-byte big-endian head (start byte 0x84, type = ordinal of ENetworkMessageType, payload size, timestamp, index, RPC key)
// and a payload of one tagged value (INT64, C string, or a raw-deflated JSON document in a byte array; none for no payload).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Game.Online;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
	public sealed class Frame
	{
		public ENetworkMessageType Type;
		public uint Timestamp;
		public uint Index;
		public uint RpcKey;
		public byte[] Payload = Array.Empty<byte>();

		// null (no payload), long, string or JToken
		public object Value => Wire.Decode(Payload);
	}

	public static class Wire
	{
		public const byte kStartByte = 0x84;
		public const int kHeadSize = 19;

		const byte kTagByteArray = 5;
		const byte kTagCString = 6;
		const byte kTagInt64 = 8;

		public static byte[] None() => Array.Empty<byte>();

		public static byte[] Long(long value)
		{
			var bytes = new byte[9];
			bytes[0] = kTagInt64;
			BinaryPrimitives.WriteInt64BigEndian(bytes.AsSpan(1), value);
			return bytes;
		}

		public static byte[] String(string value)
		{
			var text = Encoding.UTF8.GetBytes(value ?? "");
			var bytes = new byte[5 + text.Length + 1];
			bytes[0] = kTagCString;
			BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(1), text.Length + 1);
			text.CopyTo(bytes, 5);
			return bytes;
		}

		public static byte[] Json(JToken value)
		{
			var deflated = new MemoryStream();
			using (var deflate = new DeflateStream(deflated, CompressionLevel.Optimal, true))
			{
				var text = Encoding.UTF8.GetBytes(value.ToString(Formatting.None));
				deflate.Write(text, 0, text.Length);
			}
			var bytes = new byte[5 + deflated.Length];
			bytes[0] = kTagByteArray;
			BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(1), (int)deflated.Length);
			deflated.ToArray().CopyTo(bytes, 5);
			return bytes;
		}

		public static object Decode(byte[] payload)
		{
			if (payload.Length == 0)
				return null;
			switch (payload[0])
			{
				case kTagInt64:
					return BinaryPrimitives.ReadInt64BigEndian(payload.AsSpan(1, 8));
				case kTagCString:
					int length = BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(1, 4));
					return Encoding.UTF8.GetString(payload, 5, Math.Max(0, length - 1));
				case kTagByteArray:
					int size = BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(1, 4));
					using (var deflate = new DeflateStream(new MemoryStream(payload, 5, size), CompressionMode.Decompress))
					using (var reader = new StreamReader(deflate, Encoding.UTF8))
						return JToken.Parse(reader.ReadToEnd());
				default:
					throw new InvalidDataException($"unknown payload tag {payload[0]}");
			}
		}

		public static byte[] Encode(ENetworkMessageType type, uint index, uint rpcKey, byte[] payload)
		{
			var bytes = new byte[kHeadSize + payload.Length];
			bytes[0] = kStartByte;
			BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(1), (ushort)type);
			BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(3), payload.Length);
			BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(7), (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(11), index);
			BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(15), rpcKey);
			payload.CopyTo(bytes, kHeadSize);
			return bytes;
		}

		// Returns null at the end of the stream.
		public static async Task<Frame> ReadAsync(Stream stream)
		{
			var head = new byte[kHeadSize];
			if (!await ReadExactlyAsync(stream, head).ConfigureAwait(false))
				return null;
			if (head[0] != kStartByte)
				throw new InvalidDataException($"bad start byte {head[0]}");
			var frame = new Frame
			{
				Type = (ENetworkMessageType)BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(1)),
				Timestamp = BinaryPrimitives.ReadUInt32BigEndian(head.AsSpan(7)),
				Index = BinaryPrimitives.ReadUInt32BigEndian(head.AsSpan(11)),
				RpcKey = BinaryPrimitives.ReadUInt32BigEndian(head.AsSpan(15)),
			};
			int size = BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(3));
			if (size > 0)
			{
				frame.Payload = new byte[size];
				if (!await ReadExactlyAsync(stream, frame.Payload).ConfigureAwait(false))
					return null;
			}
			return frame;
		}

		static async Task<bool> ReadExactlyAsync(Stream stream, byte[] buffer)
		{
			for (int offset = 0; offset < buffer.Length;)
			{
				int read = await stream.ReadAsync(buffer, offset, buffer.Length - offset).ConfigureAwait(false);
				if (read == 0)
					return false;
				offset += read;
			}
			return true;
		}
	}
}
