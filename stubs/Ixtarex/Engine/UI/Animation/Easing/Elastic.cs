// Stand-in for the Ixtarex engine's elastic easing (Penner's equations, amplitude c, period 0.3 d).
using System;

namespace Ixtarex.Engine.UI.Animation.Easing
{
	public static class Elastic
	{
		public static double EaseIn(double t, double b, double c, double d)
		{
			if (t == 0) return b;
			t /= d;
			if (t == 1) return b + c;
			double p = d * 0.3, s = p / 4;
			t -= 1;
			return -(c * System.Math.Pow(2, 10 * t) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p)) + b;
		}

		public static double EaseOut(double t, double b, double c, double d)
		{
			if (t == 0) return b;
			t /= d;
			if (t == 1) return b + c;
			double p = d * 0.3, s = p / 4;
			return c * System.Math.Pow(2, -10 * t) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p) + c + b;
		}

		public static double EaseInOut(double t, double b, double c, double d)
		{
			if (t == 0) return b;
			t /= d / 2;
			if (t == 2) return b + c;
			double p = d * (0.3 * 1.5), s = p / 4;
			t -= 1;
			if (t < 0) return -0.5 * (c * System.Math.Pow(2, 10 * t) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p)) + b;
			return c * System.Math.Pow(2, -10 * t) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p) * 0.5 + c + b;
		}
	}
}
