/*
 * Sends error-level log entries to Crashlytics. The entry message is logged first. Any attached
 * exception is then written as text lines (type, message, stack trace, and inner exceptions in
 * turn) and recorded once.
 */
using Ixtarex.Logs;

namespace Ixtarex.Firebase.Crashlytics
{
    internal class FirebaseCrashlyticsLogger : ILogger
    {
        public void EntryAdded(LogEntry entry)
        {
            // Only Error entries are forwarded, and every other level is dropped.
            if (entry.Level == LogLevel.Error)
            {
                FirebaseCrashlytics.Instance.Log(entry.Message);
                System.Exception e = entry.Exception;
                if (e != null)
                {
                    LogException(e);
                }
            }
        }

        private void LogException(System.Exception e)
        {
            // The text lines are logged first, so they sit ahead of the recorded exception in the
            // Crashlytics log.
            LogExceptionMessage(e);
            FirebaseCrashlytics.Instance.RecordException(e);
        }

        private void LogExceptionMessage(System.Exception e)
        {
            string exceptionMessage = e.Message;
            string exceptionType = e.GetType().Name;

            FirebaseCrashlytics.Instance.Log($"-> A {exceptionType} exception has occured.");
            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                string message = "Message : " + e.Message;
                FirebaseCrashlytics.Instance.Log(message);
            }

            if (!string.IsNullOrEmpty(e.StackTrace))
            {
                // The type name is joined straight onto the trace text with no separator.
                string stackTrace = "Stacktrace : " + exceptionType + e.StackTrace.ToString();
                FirebaseCrashlytics.Instance.Log(stackTrace);
            }

            if (e.InnerException != null)
            {
                FirebaseCrashlytics.Instance.Log("Inner exception : ");
                // This recurses down the InnerException chain, so a chain of three exceptions
                // writes three blocks of lines. RecordException still runs only for the outermost
                // exception.
                LogExceptionMessage(e.InnerException);
            }
        }
    }
}
