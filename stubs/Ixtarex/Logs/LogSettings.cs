// Stand-in for the Ixtarex log settings (engine library absent).
using System.Collections.Generic;

namespace Ixtarex.Logs
{
	public class LogSettings
	{
		readonly List<ILogger> loggers = new List<ILogger>();

		public LogLevel ConsoleLevel { get; set; } = LogLevel.Debug;
		public string[] CategoryFilter { get; set; }

		public void AddLogger(ILogger logger)
		{
			lock (loggers) if (!loggers.Contains(logger)) loggers.Add(logger);
		}

		public void RemoveLogger(ILogger logger)
		{
			lock (loggers) loggers.Remove(logger);
		}

		public ILogger[] Loggers
		{
			get { lock (loggers) return loggers.ToArray(); }
		}
	}
}
