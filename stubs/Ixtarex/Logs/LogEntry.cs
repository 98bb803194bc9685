// Stand-in for the Ixtarex log entry (engine library absent).
using System;

namespace Ixtarex.Logs
{
	public class LogEntry
	{
		public LogLevel Level { get; }
		public string Message { get; }
		public string Category { get; }
		public Exception Exception { get; }
		public DateTime Time { get; }
		public string StackTrace { get; }

		public LogEntry(LogLevel level, string message, string category, Exception exception, string stackTrace)
		{
			Level = level;
			Message = message;
			Category = category;
			Exception = exception;
			StackTrace = stackTrace;
			Time = DateTime.Now;
		}

		public override string ToString()
		{
			var text = string.IsNullOrEmpty(Category) ? $"[{Level}] {Message}" : $"[{Level}] [{Category}] {Message}";
			if (Exception != null) text += Environment.NewLine + Exception;
			if (!string.IsNullOrEmpty(StackTrace)) text += Environment.NewLine + StackTrace;
			return text;
		}
	}
}
