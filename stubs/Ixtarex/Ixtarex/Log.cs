// Stand-in for the Ixtarex engine's static Log (engine library absent): writes to stderr and to the registered loggers.
using System;
using System.Linq;
using Ixtarex.Logs;

namespace Ixtarex
{
	public static class Log
	{
		static readonly object consoleLock = new object();

		public static LogSettings Settings { get; } = new LogSettings();
		public static bool DisableLogFileMemberLine { get; set; }
		public static Func<string> StackTraceProvider { get; set; }

		public static void AddEntry(LogLevel level, string message, string category = null, Exception exception = null)
		{
			if (level == LogLevel.None)
				return;
			string stackTrace = level <= LogLevel.Error ? StackTraceProvider?.Invoke() : null;
			var entry = new LogEntry(level, message, category, exception, stackTrace);

			var filter = Settings.CategoryFilter;
			if (level <= Settings.ConsoleLevel && (filter == null || filter.Length == 0 || level <= LogLevel.Error || filter.Contains(category)))
			{
				lock (consoleLock)
					Console.Error.WriteLine(entry.ToString());
			}

			foreach (var logger in Settings.Loggers)
			{
				try { logger.EntryAdded(entry); }
				catch (Exception e) { lock (consoleLock) Console.Error.WriteLine($"[Error] [Log] logger {logger.GetType().Name} failed: {e.Message}"); }
			}
		}

		public static void Fatal(string message, string category = null, Exception exception = null) => AddEntry(LogLevel.Fatal, message, category, exception);
		public static void Err(string message, string category = null, Exception exception = null) => AddEntry(LogLevel.Error, message, category, exception);

		public static void ErrorWhen(bool condition, string message, string category = null)
		{
			if (condition) AddEntry(LogLevel.Error, message, category);
		}

		public static void WarningWhen(bool condition, string message, string category = null)
		{
			if (condition) AddEntry(LogLevel.Warning, message, category);
		}
	}
}
