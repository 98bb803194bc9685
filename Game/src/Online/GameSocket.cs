/*
 * Wraps one TCP connection to a game server and carries two kinds of traffic over it:
 * newline-terminated JSON commands, and binary framed NetworkMessages. Connect must finish before
 * anything is sent or read, because the stream is only obtained after a successful connect.
 * ReceiveMessages runs a read loop that alternates between a 19-byte head and its payload, builds
 * messages through the dispatcher and queues them in dispatcher.IncommingMessages until the
 * connection drops. SendMessage serializes a message onto the same stream. While the static
 * Recording flag is on, it also logs each sent message into a JSON record that is written to a
 * save file when recording is switched off.
 */
using Game.Components;
using Game.SaveData;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Game.Online
{
	public class GameSocket : IDisposable
	{
		private const int READ_BUFFER_SIZE = 512 * 1024;
		private const int MAX_SEND_MESSAGE_SIZE = 512 * 1024;
		/// <summary>
		/// An empty RecordName means recording is off, and the Recording getter relies on that. The
		/// field is static and shared by all sockets, and the constructor resets it to empty, so
		/// creating a socket makes Recording read false.
		/// </summary>
		private static String RecordName = "";
		static JObject recordLog = null;
		[Serializable]
		class MalformedNetworkMessageException : System.Exception
		{
			public int MessageType { get; private set; }
			public MalformedNetworkMessageException() : base($"Head parsing failed!")
			{ MessageType = -1; }
			public MalformedNetworkMessageException(int messageType) : base($"Unknown message type: {messageType}")
			{ MessageType = messageType; }
		}
		enum EProtocolError
		{
			UnreportedError,
			UnknownError,
			UnrecognisedError,
			UnrecognisedMessage,
			MalformedHeader,
			DeserializationFailed,
		}

		public bool SlowRead { get; set; } = false;
		/// <summary>
		/// ReceiveState and SendState are progress codes set at each step of the receive loop and
		/// of SendMessage. For example, 22 instead of 2 shows that data was already buffered when
		/// the read began.
		/// </summary>
		public int ReceiveState { get; private set; } = 0;
		public int SendState { get; private set; } = 0;

		public long ServerTime { get; private set; }
		public long ServerTimeOffset { get; private set; }
		public long LastArrivedMessageTimeLocal { get; private set; }
		public long LastSentMessageStarted { get; private set; }
		public long LastSentMessagePassed { get; private set; }
		public long LastReceiveStarted { get; private set; }
		public long LastReceivePassed { get; private set; }
		public int LastReadSize { get; private set; }
		/// <summary>
		/// Counts as connected only when the underlying Socket exists and TcpClient reports a
		/// connection.
		/// </summary>
		public bool Connected { get { return client?.Client != null && client.Connected; } }
		public event EventHandler ClientDisconnected;

		private TcpClient client;
		private NetworkStream stream = null;
		private String host;
		private int port;
		private byte[] rawReadBuffer = new byte[READ_BUFFER_SIZE];
		NetworkMessage currentMessage = null;

		public GameSocket(String host, int port)
		{
			// Build a dual-stack socket ipv4/ipv6, in IOS avoid UnauthorizedAccessException
			client = new TcpClient(AddressFamily.InterNetworkV6);
			// With DualMode set, this IPv6 socket can also reach IPv4 addresses, so both
			// ConnectAsync overloads used below work.
			client.Client.DualMode = true;
			this.host = host;
			this.port = port;
			RecordName = "";
		}
		public async Task Connect(Boolean forceIPv6 = false)
		{
			// With forceIPv6, the host is resolved and the first IPv6 address is used. If it has
			// none, the code falls back to connecting by host name.
			if (forceIPv6)
			{
				var entry = await Dns.GetHostEntryAsync(host);
				var ipv6Builder = new UriBuilder();
				var ipv6 = entry.AddressList.FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetworkV6);
				if (ipv6 != null)
				{
					await client.ConnectAsync(ipv6, port);
				}
				else
				{
					await client.ConnectAsync(host, port);
				}
			}
			else
			{
				await client.ConnectAsync(host, port);
			}
			client.SendTimeout = 5000;
			stream = client.GetStream();
		}

		public void Close()
		{
			client.Close();
			stream?.Dispose();
			stream = null;
			// Resets the arrival time to 0 so the value no longer reflects the closed connection.
			LastArrivedMessageTimeLocal = 0;
		}

		public async Task SendAsync(byte[] data, Int32 offset, Int32 length)
		{
			await stream?.WriteAsync(data, offset, length);
		}

		public async Task SendAnubisCommandAsync(JObject command)
		{
			var cmd = JsonConvert.SerializeObject(command);
			// The trailing newline is the frame end that ReceiveAnubisCommandAsync reads up to.
			cmd += '\n';
			byte[] data = Encoding.UTF8.GetBytes(cmd);
			await SendAsync(data, 0, data.Length);
		}

		public async Task<JObject> ReceiveAnubisCommandAsync(byte[] readBuffer)
		{
			// Reads accumulate until the buffer is full, the stream returns 0 bytes, or the last
			// byte read is '\n'. For example, a first read of 40 bytes ending in '\n' stops the
			// loop with offset 40. The method returns null when there is no stream, nothing was
			// read, or the text is not valid JSON.
			Int32 offset = 0;
			Int32 bytesRead = 0;
			do
			{
				if (stream == null)
					return null;
				bytesRead = await stream.ReadAsync(readBuffer, offset, readBuffer.Length - offset);
				offset += bytesRead;
			}
			while (offset < readBuffer.Length && bytesRead != 0 && readBuffer[offset - 1] != '\n');

			if (offset > 0) // 0 means no answer
			{
				var response = Encoding.UTF8.GetString(readBuffer, 0, offset);
				try
				{
					JObject jsonResponse = JObject.Parse(response);
					return jsonResponse;
				}
				catch (JsonReaderException) { }
			}
			return null;
		}
		[Ixtarex.Engine.UI.Diagnostics.Debug("Online")]
		public static bool Recording
		{
			set
			{
				// The setter only acts when the value changes. Turning it on creates the log with
				// an empty "sent" array and a snapshot of the player save, named from local time.
				// Turning it off writes the log to that file and clears both fields.
				if (Recording != value)
				{
					if (RecordName == "")
					{
						RecordName = "record" + System.DateTime.Now.ToString("yyyy_MM_dd__H_mm") + ".json";
						recordLog = new JObject();
						recordLog.Add("sent", new JArray());
						recordLog.Add("save", GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().GetSaveSnapshot());
					}
					else
					{
						using (var saveFile = Ixtarex.Engine.SaveStream.OpenWrite(RecordName))
						{
							saveFile.Write(recordLog.ToString());
						}
						RecordName = "";
						recordLog = null;
					}
				}
			}
			get { return RecordName != ""; }
		}
		/// <summary>
		/// Only valid while recording, since recordLog is null otherwise. It stores the id, name,
		/// timestamp and the Base64 of the serialized bytes.
		/// </summary>
		private void AddRecord(NetworkMessage msg, NetworkByteStream nbs)
		{
			JObject message = new JObject();
			message.Add("message_type", msg.Id);
			message.Add("message_type_str", msg.Name);
			message.Add("timestamp", msg.Timestamp);
			message.Add("bytestream_data", System.Convert.ToBase64String(nbs.Stream.ToArray()));
			((JArray)recordLog["sent"]).Add(message);
		}
		public async Task SendMessage(NetworkMessage msg)
		{
			// If Serialize returns false, nothing is written and SendState goes straight from 1 to
			// 4.
			SendState = 1;
			using (NetworkByteStream nbs = new NetworkByteStream())
			{
				if (msg.Serialize(nbs))
				{
					// The stream is rewound so CopyToAsync sends from the first byte. It is
					// rewound again after recording.
					nbs.Stream.Position = 0;

					if (Recording)
					{
						AddRecord(msg, nbs);
						nbs.Stream.Position = 0;
					}

					SendState = 2;
					LastSentMessageStarted = DateTime.UtcNow.ToEpoch();
					await nbs.Stream.CopyToAsync(stream);
					SendState = 3;
					LastSentMessagePassed = DateTime.UtcNow.ToEpoch();
				}
			}
			SendState = 4;
		}
		private async Task SendProtocolError(MessageDispatcherComponent dispatcher, int messageType, EProtocolError error)
		{
			if (dispatcher.CreateMessage(ENetworkMessageType.PROTOCOL_ERROR, 0) is MessageJsonParam msg)
			{
				msg.Value = new JObject();
				msg.Value["error_code"] = (int)error;
				msg.Value["message_id"] = messageType;
				var sendTask = SendMessage(msg);
				// Waits at most 3000 ms for the error to be sent. The send itself is not cancelled
				// if the delay finishes first.
				await Task.WhenAny(sendTask, Task.Delay(3000));
			}
		}

		public async void ReceiveMessages(MessageDispatcherComponent dispatcher)
		{
			// 19 is the head length. The loop reads exactly missingBytes, keeping partial reads in
			// rawReadBuffer at offset. For example, if a head read returns 7 bytes, offset becomes
			// 7 and missingBytes 12, and the next read asks for 12 bytes at offset 7.
			Int32 missingBytes = 19;
			Boolean waitingForHead = true;
			Int32 offset = 0;
			var sw = new Stopwatch();
			currentMessage = null;
			ReceiveState = 1;
			while (Connected)
			{
				try
				{
					Int32 targetAmount = Math.Min(missingBytes, READ_BUFFER_SIZE);
					LastReceiveStarted = DateTime.UtcNow.ToEpoch();
					ReceiveState = stream.DataAvailable ? 22 : 2;
					Int32 amount = await stream.ReadAsync(rawReadBuffer, offset, targetAmount);
					ReceiveState = 3;
					LastReceivePassed = DateTime.UtcNow.ToEpoch();
					LastReadSize = amount;
					sw.Start();
					// Only a read that completes targetAmount finishes a head or payload. A read
					// cannot return more than requested, so the three branches cover every result.
					if (amount == targetAmount)
					{
						ReceiveState = 4;
						if (waitingForHead)
						{
							ReceiveState = 5;
							Byte startByte;
							UInt16 type;
							UInt32 payloadSize;
							UInt32 timestamp;
							UInt32 messageIndex;
							UInt32 rpcKey;
							// offset is reset to 0 after each complete part, so the head always
							// starts at index 0.
							if (NetworkMessage.ParseHead(rawReadBuffer, out startByte, out type, out payloadSize, out timestamp, out messageIndex, out rpcKey))
							{
								currentMessage = dispatcher.CreateMessage(type, payloadSize, timestamp, messageIndex, rpcKey);
								ServerTime = timestamp;
								// ServerTimeOffset is the local epoch time minus the server
								// timestamp from the head.
								ServerTimeOffset = DateTime.UtcNow.ToEpoch() - timestamp;
								if (currentMessage == null)
								{
									ReceiveState = 6;
									await SendProtocolError(dispatcher, type, EProtocolError.UnrecognisedMessage);
									// The throw is caught below, which closes the client and ends
									// the loop.
									throw new MalformedNetworkMessageException(type);
								}
								LastArrivedMessageTimeLocal = DateTime.UtcNow.ToEpoch();
								// A zero-length payload means the message is complete and is
								// queued at once.
								if (payloadSize != 0)
								{
									missingBytes = (Int32)payloadSize;
									waitingForHead = false;
									ReceiveState = 7;
								}
								else
								{
									dispatcher.IncommingMessages.Enqueue(currentMessage);
									missingBytes = 19;
									currentMessage = null;
									waitingForHead = true;
									ReceiveState = 8;
								}
							}
							else
							{
								ReceiveState = 9;
								await SendProtocolError(dispatcher, -1, EProtocolError.MalformedHeader);
								throw new MalformedNetworkMessageException();
							}
						}
						else
						{
							ReceiveState = 10;
							// Here the buffer holds exactly the payload, in bytes 0 to
							// offset+amount.
							using (var nbs = new NetworkByteStream(rawReadBuffer, offset + amount))
							{
								if (currentMessage.DeserializePayload(nbs))
								{
									ReceiveState = 11;
									dispatcher.IncommingMessages.Enqueue(currentMessage);
								}
								else
								{
									ReceiveState = 12;
									await SendProtocolError(dispatcher, currentMessage.Id, EProtocolError.DeserializationFailed);
									throw new MalformedNetworkMessageException();
								}
							}
							missingBytes = 19;
							currentMessage = null;
							waitingForHead = true;
						}
						offset = 0;
					}
					else if (amount == 0)
					{
						// A zero-byte read means the peer closed the connection. Closing the
						// client makes Connected false, so the loop exits.
						ReceiveState = 13;
						client.Close();
					}
					else
					{
						ReceiveState = 14;
						offset += amount;
						missingBytes -= amount;
					}
				}
				catch (System.IO.IOException)
				{
					// Every exception closes the client. States 15 to 18 record which kind of
					// exception ended the loop.
					ReceiveState = 15;
					client.Close();
				}
				catch (System.ObjectDisposedException)
				{
					ReceiveState = 16;
					client.Close();
				}
				catch (MalformedNetworkMessageException)
				{
					ReceiveState = 17;
					client.Close();
				}
				catch (System.Exception)
				{
					ReceiveState = 18;
					client.Close();
				}
			}
			ReceiveState = 19;
			// Raised once, after the loop has exited.
			ClientDisconnected?.Invoke(this, EventArgs.Empty);
		}
		public void Dispose()
		{
			Close();
		}
	}
}
