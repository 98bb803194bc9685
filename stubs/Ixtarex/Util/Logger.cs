// Stand-in for the Ixtarex native logger bridge (engine library absent).
using System;

namespace Ixtarex.Util
{
	public static class Logger
	{
		public enum LogLevel { Fatal, Error, Warning, Info, Debug, Verbose }

		public delegate void LogFunction(LogLevel logLevel, string category, string log);

		static LogFunction logFunction;

		public static void SetLogFunction(LogFunction function)
		{
			logFunction = function;
		}

		public static void Log(LogLevel level, string category, string message)
		{
			var function = logFunction;
			if (function != null)
				function(level, category, message);
			else
				Console.Error.WriteLine($"[{level}] [{category}] {message}");
		}
	}
}
