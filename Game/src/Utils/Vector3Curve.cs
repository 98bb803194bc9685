/*
 * Vector3 curve built from three scalar curves, one per axis. Add inserts the same time key into
 * each curve with the shared interpolation, and Evaluate samples all three at t and recombines
 * them.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public class Vector3Curve
    {
        private readonly Curve[] curves = new Curve[3] { new Curve(), new Curve(), new Curve() };

        public void Add(float t, Vector3 value, CurveInterpolation interpolation = CurveInterpolation.Linear)
        {
            curves[0].Add(new Vector2(t, value.X), interpolation);
            curves[1].Add(new Vector2(t, value.Y), interpolation);
            curves[2].Add(new Vector2(t, value.Z), interpolation);
        }

        public Vector3 Evaluate(float t)
        {
            return new Vector3(curves[0].Evaluate(t), curves[1].Evaluate(t), curves[2].Evaluate(t));
        }
    }
}
