// Stand-in for the Ixtarex engine's GameLog (engine library absent): installs the loggers the start arguments ask for.
using System;
using System.IO;
using Ixtarex.Logs;

namespace Ixtarex.Engine
{
	public static class GameLog
	{
		class FileLogger : ILogger, IDisposable
		{
			readonly StreamWriter writer;
			public FileLogger(string path) { writer = new StreamWriter(path, true) { AutoFlush = true }; }
			public void EntryAdded(LogEntry entry) { lock (writer) writer.WriteLine($"{entry.Time:O} {entry}"); }
			public void Dispose() { lock (writer) writer.Dispose(); }
		}

		static FileLogger fileLogger;

		public static void AddLoggers(GameApplication.Arguments args)
		{
			RemoveLoggers();
			if (!string.IsNullOrEmpty(args?.LogCategoryFilter))
				Log.Settings.CategoryFilter = args.LogCategoryFilter.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (args != null && args.LogElkToFile)
			{
				fileLogger = new FileLogger(Path.Combine(AppContext.BaseDirectory, "game.log"));
				Log.Settings.AddLogger(fileLogger);
			}
		}

		public static void RemoveLoggers()
		{
			if (fileLogger == null)
				return;
			Log.Settings.RemoveLogger(fileLogger);
			fileLogger.Dispose();
			fileLogger = null;
		}
	}
}
