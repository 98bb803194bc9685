// Stand-in for the Ixtarex engine's per-component log (Component.Log): entries go to Ixtarex.Log under the component's category (engine library absent).
namespace Ixtarex.Logs
{
	public class ComponentLog
	{
		public ComponentLog(string category) { Category = category; }

		public string Category { get; }
		public LogSettings Settings => Ixtarex.Log.Settings;

		public void Err(string message) => Ixtarex.Log.AddEntry(LogLevel.Error, message, Category);
		public void Warning(string message) => Ixtarex.Log.AddEntry(LogLevel.Warning, message, Category);
		public void ErrorWhen(bool condition, string message) => Ixtarex.Log.ErrorWhen(condition, message, Category);
		public void WarningWhen(bool condition, string message) => Ixtarex.Log.WarningWhen(condition, message, Category);
	}
}
