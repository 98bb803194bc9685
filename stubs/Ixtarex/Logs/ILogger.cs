// Stand-in for the Ixtarex log sink interface (engine library absent).
namespace Ixtarex.Logs
{
	public interface ILogger
	{
		void EntryAdded(LogEntry entry);
	}
}
