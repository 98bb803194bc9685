// Stand-in for the Ixtarex exception filter helper (engine library absent): logs every exception it lets callers swallow.
using System;
using System.Threading;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
	public static class ExceptionUtil
	{
		public static bool CanHandleException(Exception e)
		{
			if (e is OutOfMemoryException || e is StackOverflowException || e is AccessViolationException || e is ThreadAbortException)
				return false;
			Log.AddEntry(LogLevel.Error, e.GetType().Name + ": " + e.Message, "Exception", e);
			return true;
		}
	}
}
