// Stand-in for the Ixtarex engine's sinusoidal easing (Penner's equations).
using System;

namespace Ixtarex.Engine.UI.Animation.Easing
{
	public static class Sine
	{
		public static double EaseIn(double t, double b, double c, double d) { return -c * System.Math.Cos(t / d * (System.Math.PI / 2)) + c + b; }
		public static double EaseOut(double t, double b, double c, double d) { return c * System.Math.Sin(t / d * (System.Math.PI / 2)) + b; }
		public static double EaseInOut(double t, double b, double c, double d) { return -c / 2 * (System.Math.Cos(System.Math.PI * t / d) - 1) + b; }
	}
}
