// Host side of the game's server stand-in: starts stubs/Server as a child process on 127.0.0.1 at the port the game
// connects to (EasyOnlineComponent.LocalPort of <data>/Config/WorldComponents.json, default 5001), prints its log and
// the game's connection status, and stops it at exit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Game.Online;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;

namespace Host
{
	sealed class ServerProcess : IDisposable
	{
		readonly Process process;

		ServerProcess(Process process) => this.process = process;

		public static ServerProcess Start(IList<string> appArgs)
		{
			int at = appArgs.IndexOf("--DataPaths");
			var data = Path.GetFullPath(at >= 0 && at + 1 < appArgs.Count ? appArgs[at + 1].Split(';')[0] : ".");
			int port = 5001;
			var settings = Path.Combine(data, "Config", "WorldComponents.json");
			if (File.Exists(settings) && JObject.Parse(File.ReadAllText(settings))["EasyOnlineComponent"]?["LocalPort"] is JToken configured)
				port = configured.Value<int>();

			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			foreach (var arg in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Server.dll"), "--port", port.ToString(), "--data", data })
				start.ArgumentList.Add(arg);
			var process = Process.Start(start);
			var listening = new ManualResetEventSlim();
			process.OutputDataReceived += (s, e) =>
			{
				if (e.Data == null)
					return;
				Console.WriteLine(e.Data);
				if (e.Data.Contains("listening on"))
					listening.Set();
			};
			process.BeginOutputReadLine();
			if (!listening.Wait(TimeSpan.FromSeconds(20)))
				Console.WriteLine("The server stand-in did not start.");
			return new ServerProcess(process);
		}

		// Prints the game's connection status whenever it changes.
		public void Watch(GameApplication app)
		{
			void Hook(EasyOnlineComponent online) => online.OnConnectionStatusChanged += status => Console.WriteLine("Connection: " + status);
			foreach (var online in app.World.WorldComponents.Components.OfType<EasyOnlineComponent>())
				Hook(online);
			app.World.AnyComponentAdded += args =>
			{
				if (args.Component is EasyOnlineComponent online)
					Hook(online);
			};
		}

		public void Dispose()
		{
			try
			{
				process.StandardInput.Close();
				if (!process.WaitForExit(5000))
					process.Kill();
				process.WaitForExit();
			}
			catch (InvalidOperationException) { }
		}
	}
}
