// Stand-in for the Ixtarex engine's linear easing (Penner's equations: t time, b begin, c change, d duration).
namespace Ixtarex.Engine.UI.Animation.Easing
{
	public static class Linear
	{
		public static double EaseNone(double t, double b, double c, double d) { return c * t / d + b; }
		public static double EaseIn(double t, double b, double c, double d) { return c * t / d + b; }
		public static double EaseOut(double t, double b, double c, double d) { return c * t / d + b; }
		public static double EaseInOut(double t, double b, double c, double d) { return c * t / d + b; }
	}
}
