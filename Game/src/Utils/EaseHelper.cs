/*
 * Picks one of the engine's easing functions at run time from two settings, a base curve and an
 * ease direction, and evaluates it. Callers set Function and EaseDirection, through the
 * constructor or the properties, and then call Interpolate. Interpolate dispatches on direction
 * first and on curve second.
 */
using Ixtarex.Engine.UI.Animation.Easing;

namespace Game.Utils
{
	public class EaseHelper
	{
		/// <summary>
		/// With the parameterless constructor this stays at its default, Back, the first enum
		/// member, and EaseDirection stays at In.
		/// </summary>
		public BaseFunction Function { get; set; }
		public Direction EaseDirection { get; set; }

		public enum BaseFunction
		{
			Back,
			Bounce,
			Circular,
			Cubic,
			Elastic,
			Exponential,
			Linear,
			Quadratic,
			Quartic,
			Quintic,
			Sine
		}

		public enum Direction
		{
			In,
			Out,
			InOut
		}

		public EaseHelper()
		{
		}

		public EaseHelper(BaseFunction baseFunction, Direction easeDirection)
		{
			Function = baseFunction;
			EaseDirection = easeDirection;
		}

		/// <summary>
		/// t, b, c and d are handed unchanged to the selected easing call, in the usual easing
		/// order of elapsed time, start value, total change and duration.
		/// </summary>
		public double Interpolate(double t, double b, double c, double d)
		{
			switch (EaseDirection)
			{
				case Direction.In:
					switch (Function)
					{
						case BaseFunction.Back: return Back.EaseIn(t, b, c, d);
						case BaseFunction.Bounce: return Bounce.EaseIn(t, b, c, d);
						case BaseFunction.Circular: return Circular.EaseIn(t, b, c, d);
						case BaseFunction.Cubic: return Cubic.EaseIn(t, b, c, d);
						case BaseFunction.Elastic: return Elastic.EaseIn(t, b, c, d);
						case BaseFunction.Exponential: return Exponential.EaseIn(t, b, c, d);
						// Linear has no direction variant, so In, Out and InOut all route to the
						// same EaseNone call.
						case BaseFunction.Linear: return Linear.EaseNone(t, b, c, d);
						case BaseFunction.Quadratic: return Quadratic.EaseIn(t, b, c, d);
						case BaseFunction.Quartic: return Quartic.EaseIn(t, b, c, d);
						case BaseFunction.Quintic: return Quintic.EaseIn(t, b, c, d);
						case BaseFunction.Sine: return Sine.EaseIn(t, b, c, d);
					}
					// Reached only when Function holds a value outside the declared members, for
					// example one cast from an int; control then falls through to the final
					// return.
					break;
				case Direction.Out:
					switch (Function)
					{
						case BaseFunction.Back: return Back.EaseOut(t, b, c, d);
						case BaseFunction.Bounce: return Bounce.EaseOut(t, b, c, d);
						case BaseFunction.Circular: return Circular.EaseOut(t, b, c, d);
						case BaseFunction.Cubic: return Cubic.EaseOut(t, b, c, d);
						case BaseFunction.Elastic: return Elastic.EaseOut(t, b, c, d);
						case BaseFunction.Exponential: return Exponential.EaseOut(t, b, c, d);
						case BaseFunction.Linear: return Linear.EaseNone(t, b, c, d);
						case BaseFunction.Quadratic: return Quadratic.EaseOut(t, b, c, d);
						case BaseFunction.Quartic: return Quartic.EaseOut(t, b, c, d);
						case BaseFunction.Quintic: return Quintic.EaseOut(t, b, c, d);
						case BaseFunction.Sine: return Sine.EaseOut(t, b, c, d);
					}

					break;
				case Direction.InOut:
					switch (Function)
					{
						case BaseFunction.Back: return Back.EaseInOut(t, b, c, d);
						case BaseFunction.Bounce: return Bounce.EaseInOut(t, b, c, d);
						case BaseFunction.Circular: return Circular.EaseInOut(t, b, c, d);
						case BaseFunction.Cubic: return Cubic.EaseInOut(t, b, c, d);
						case BaseFunction.Elastic: return Elastic.EaseInOut(t, b, c, d);
						case BaseFunction.Exponential: return Exponential.EaseInOut(t, b, c, d);
						case BaseFunction.Linear: return Linear.EaseNone(t, b, c, d);
						case BaseFunction.Quadratic: return Quadratic.EaseInOut(t, b, c, d);
						case BaseFunction.Quartic: return Quartic.EaseInOut(t, b, c, d);
						case BaseFunction.Quintic: return Quintic.EaseInOut(t, b, c, d);
						case BaseFunction.Sine: return Sine.EaseInOut(t, b, c, d);
					}

					break;
			}

			// An undeclared EaseDirection or Function value yields 0 here instead of throwing, so
			// such misconfiguration shows up as a value stuck at 0.
			return 0;
		}
	}
}
