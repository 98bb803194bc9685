// Stand-in for the game's server (LocalServer mode of EasyOnlineComponent): listens on 127.0.0.1 only and answers the
// game's messages from its own small state. Static data from <data>/Server (sem_events.json, inbox.json,
// hestia_config.json, account_conflict.json, pointcuts.json) and <data>/Design (DailyLogin.xls, RandomRewards.xls, Levels.xls);
// runtime state under <data>/Save/Server (profiles, transactions.json, server.log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
	/// <summary>
	/// Start begins an accept loop on a background task that gives each loopback connection a
	/// Session tracked until its Run ends; Dispose cancels the loop, stops the listener and closes
	/// every tracked session. Write echoes each log line to Log or the console and appends it,
	/// timestamped, to server.log. Profiles live one JSON file per escaped credential; a missing
	/// one yields a new profile.
	/// </summary>
	public sealed class GameServer : IDisposable
	{
		readonly TcpListener listener;
		readonly List<Session> sessions = new List<Session>();
		readonly object logSync = new object();
		readonly CancellationTokenSource stop = new CancellationTokenSource();

		public string DataPath { get; }
		public string StaticPath => Path.Combine(DataPath, "Server");
		public string DesignPath => Path.Combine(DataPath, "Design");
		public string StatePath => Path.Combine(DataPath, "Save", "Server");
		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
		public object Sync { get; } = new object();
		public Action<string> Log { get; set; }

		// port 0 picks a free port
		public GameServer(string dataPath, int port)
		{
			DataPath = Path.GetFullPath(dataPath);
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public void Start()
		{
			listener.Start();
			Write($"listening on 127.0.0.1:{Port}, data {DataPath}");
			Task.Run(AcceptLoop);
		}

		async Task AcceptLoop()
		{
			while (!stop.IsCancellationRequested)
			{
				TcpClient client;
				try
				{
					client = await listener.AcceptTcpClientAsync(stop.Token).ConfigureAwait(false);
				}
				catch (Exception)
				{
					return;
				}
				var session = new Session(this, client);
				lock (sessions)
					sessions.Add(session);
				Task.Run(session.Run).ContinueWith(_ => { lock (sessions) sessions.Remove(session); });
			}
		}

		public void Dispose()
		{
			stop.Cancel();
			listener.Stop();
			Session[] open;
			lock (sessions)
				open = sessions.ToArray();
			foreach (var session in open)
				session.Close();
			Write("stopped");
		}

		public void Write(string line)
		{
			lock (logSync)
			{
				var text = "[server] " + line;
				(Log ?? Console.WriteLine)(text);
				try
				{
					Directory.CreateDirectory(StatePath);
					File.AppendAllText(Path.Combine(StatePath, "server.log"), $"{DateTime.UtcNow:O} {line}\n");
				}
				catch (IOException) { }
			}
		}

		#region State
		string ProfilePath(string credential) =>
			Path.Combine(StatePath, "profiles", Uri.EscapeDataString(credential) + ".json");

		public Profile LoadProfile(string credential, out bool created)
		{
			var path = ProfilePath(credential);
			created = !File.Exists(path);
			if (created)
				return new Profile { Credential = credential, FirstLoginDay = DateTime.UtcNow.Date };
			return JsonConvert.DeserializeObject<Profile>(File.ReadAllText(path));
		}

		public void SaveProfile(Profile profile)
		{
			var path = ProfilePath(profile.Credential);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(profile, Formatting.Indented));
		}

		public IEnumerable<Profile> AllProfiles()
		{
			var folder = Path.Combine(StatePath, "profiles");
			if (!Directory.Exists(folder))
				yield break;
			foreach (var file in Directory.GetFiles(folder, "*.json"))
				yield return JsonConvert.DeserializeObject<Profile>(File.ReadAllText(file));
		}

		// Transactions recorded for the server (by id): {"<id>": {"source": "...", "items": ...}}.
		public JObject Transactions()
		{
			var path = Path.Combine(StatePath, "transactions.json");
			return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
		}

		// A static data file of <data>/Server, or null when absent.
		public JToken StaticData(string name)
		{
			var path = Path.Combine(StaticPath, name);
			return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : null;
		}

		public Workbook Design(string name) => Workbook.Load(Path.Combine(DesignPath, name));
		#endregion
	}
}
