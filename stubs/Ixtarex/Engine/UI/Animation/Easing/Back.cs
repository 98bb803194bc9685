// Stand-in for the Ixtarex engine's back (overshoot) easing (Penner's equations, overshoot s = 1.70158).
namespace Ixtarex.Engine.UI.Animation.Easing
{
	public static class Back
	{
		private const double S = 1.70158;

		public static double EaseIn(double t, double b, double c, double d) { t /= d; return c * t * t * ((S + 1) * t - S) + b; }
		public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return c * (t * t * ((S + 1) * t + S) + 1) + b; }
		public static double EaseInOut(double t, double b, double c, double d)
		{
			double s = S * 1.525;
			t /= d / 2;
			if (t < 1) return c / 2 * (t * t * ((s + 1) * t - s)) + b;
			t -= 2;
			return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
		}
	}
}
