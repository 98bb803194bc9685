// Stand-in for the Ixtarex engine's localization parameters (engine library absent).
namespace Ixtarex.Engine
{
	public class LocParams
	{
		public static LocParams Default { get; } = new LocParams();
	}
}
