// Stand-in for the game's server: a console program listening on 127.0.0.1 (--port N, default the game's LocalPort 5001;
// --data DIR, the game's data folder, default Data). It stops at the end of its standard input (the host closes it) or Ctrl+C.
using System;
using System.Threading;

namespace Server
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port = 5001;
			string data = "Data";
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
					port = int.Parse(args[++i]);
				else if (args[i] == "--data")
					data = args[++i];
			}
			using (var server = new GameServer(data, port))
			{
				server.Start();
				var done = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
				new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
				done.Wait();
			}
			return 0;
		}
	}
}
