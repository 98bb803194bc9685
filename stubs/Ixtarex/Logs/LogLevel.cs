// Stand-in for the Ixtarex log level enum (engine library absent).
namespace Ixtarex.Logs
{
	public enum LogLevel
	{
		None,
		Fatal,
		Error,
		Type2,
		Warning,
		Info,
		Debug,
		Verbose,
	}
}
