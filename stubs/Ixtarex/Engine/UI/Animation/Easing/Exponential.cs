// Stand-in for the Ixtarex engine's exponential easing (Penner's equations).
using System;

namespace Ixtarex.Engine.UI.Animation.Easing
{
	public static class Exponential
	{
		public static double EaseIn(double t, double b, double c, double d) { return t == 0 ? b : c * System.Math.Pow(2, 10 * (t / d - 1)) + b; }
		public static double EaseOut(double t, double b, double c, double d) { return t == d ? b + c : c * (-System.Math.Pow(2, -10 * t / d) + 1) + b; }
		public static double EaseInOut(double t, double b, double c, double d)
		{
			if (t == 0) return b;
			if (t == d) return b + c;
			t /= d / 2;
			if (t < 1) return c / 2 * System.Math.Pow(2, 10 * (t - 1)) + b;
			t--;
			return c / 2 * (-System.Math.Pow(2, -10 * t) + 2) + b;
		}
	}
}
