// Stand-in for the Ixtarex async timeout switch (engine library absent).
namespace Ixtarex.Util
{
	public static class AsyncTimeout
	{
		public static bool TimeoutEnabled { get; set; } = true;
	}
}
