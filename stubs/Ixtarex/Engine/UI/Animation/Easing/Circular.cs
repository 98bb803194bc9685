// Stand-in for the Ixtarex engine's circular easing (Penner's equations).
using System;

namespace Ixtarex.Engine.UI.Animation.Easing
{
	public static class Circular
	{
		public static double EaseIn(double t, double b, double c, double d) { t /= d; return -c * (System.Math.Sqrt(1 - t * t) - 1) + b; }
		public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return c * System.Math.Sqrt(1 - t * t) + b; }
		public static double EaseInOut(double t, double b, double c, double d)
		{
			t /= d / 2;
			if (t < 1) return -c / 2 * (System.Math.Sqrt(1 - t * t) - 1) + b;
			t -= 2;
			return c / 2 * (System.Math.Sqrt(1 - t * t) + 1) + b;
		}
	}
}
